// Stand-in for Risk of Rain 2 (LegacyResourcesAPI: the game's assets by path, as templates or blank placeholders), written for this project from its callers.
using System;
using System.Collections.Generic;
using EntityStates;
using RoR2.CharacterAI;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static partial class LegacyResourcesAPI
    {
        static readonly Dictionary<string, UnityEngine.Object> cache = new Dictionary<string, UnityEngine.Object>();

        public static T Load<T>(string path) where T : UnityEngine.Object => (T)Load(path, typeof(T));

        /// <summary>
        /// The game returns its own asset stored at the path; here an object is built from keywords
        /// in the path and then cached. For example, "Prefabs/CharacterBodies/CommandoBody" asked
        /// for as a GameObject gives the name "CommandoBody" and a body template whose name token
        /// is "COMMANDO_BODY_NAME". A path containing "Effect" that matches no other rule gives a
        /// bare prefab with EffectComponent and VFXAttributes. A Component type loads the
        /// GameObject at the same path and takes that component from it, so the result can be null.
        /// </summary>
        public static UnityEngine.Object Load(string path, Type type)
        {
            if (string.IsNullOrEmpty(path)) return null;
            string key = type.FullName + "|" + path;
            if (cache.TryGetValue(key, out var found) && found) return found;
            string last = path.Substring(path.LastIndexOf('/') + 1);
            int dot = last.LastIndexOf('.');
            if (dot > 0) last = last.Substring(0, dot);
            UnityEngine.Object o;
            if (type == typeof(GameObject))
            {
                if (path.Contains("CharacterBodies") || last.EndsWith("Body")) o = BodyTemplate(last);
                else if (path.Contains("CharacterMasters") || last.EndsWith("Master")) o = MasterTemplate(last);
                else if (path.Contains("Projectiles") || last.Contains("Projectile")) o = ProjectileTemplate(last);
                else
                {
                    var go = Prefab(last);
                    if (path.Contains("Effect")) { go.AddComponent<EffectComponent>(); go.AddComponent<VFXAttributes>(); }
                    o = go;
                }
            }
            else if (type == typeof(BuffDef)) o = RoR2Content.Buffs.StandInFind(last) ?? StandInHost.Placeholder(type, last);
            else if (typeof(Component).IsAssignableFrom(type)) o = Load(path, typeof(GameObject)) is GameObject g ? g.GetComponent(type) : null;
            else o = StandInHost.Placeholder(type, last);
            cache[key] = o;
            return o;
        }

        static GameObject Prefab(string name)
        {
            var go = new GameObject(name);
            StandInHost.MarkPrefab(go);
            return go;
        }

        static GameObject Child(GameObject parent, string name, Vector3 localPos)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPos;
            return go;
        }

        static EntityStateMachine Machine(GameObject go, string name, Type initial, Type main)
        {
            var m = go.AddComponent<EntityStateMachine>();
            m.customName = name;
            m.initialStateType = new SerializableEntityStateType(initial);
            m.mainStateType = new SerializableEntityStateType(main);
            return m;
        }

        static GameObject BodyTemplate(string name)
        {
            var go = Prefab(name);
            go.layer = LayerIndex.body.intVal;
            go.AddComponent<NetworkIdentity>();
            var cap = go.AddComponent<CapsuleCollider>();
            cap.radius = 0.5f; cap.height = 1.8f;
            var rb = go.AddComponent<Rigidbody>();
            rb.isKinematic = true; rb.useGravity = false;
            var kcm = go.AddComponent<KinematicCharacterController.KinematicCharacterMotor>();
            kcm.Capsule = cap;
            var body = go.AddComponent<CharacterBody>();
            string token = name.EndsWith("Body") ? name.Substring(0, name.Length - 4).ToUpperInvariant() : name.ToUpperInvariant();
            body.baseNameToken = token + "_BODY_NAME";
            body.subtitleNameToken = token + "_BODY_SUBTITLE";
            body.preferredInitialStateType = new SerializableEntityStateType(typeof(SpawnTeleporterState));
            body.defaultCrosshairPrefab = Load<GameObject>("Prefabs/Crosshair/StandardCrosshair");
            body.portraitIcon = StandInHost.Placeholder<Texture>("tex" + name + "Icon");
            go.AddComponent<HealthComponent>();
            var motor = go.AddComponent<CharacterMotor>();
            motor.Motor = kcm;
            go.AddComponent<InputBankTest>();
            go.AddComponent<TeamComponent>().teamIndex = TeamIndex.Monster;
            var sl = go.AddComponent<SkillLocator>();
            sl.primary = go.AddComponent<GenericSkill>();
            sl.secondary = go.AddComponent<GenericSkill>();
            sl.utility = go.AddComponent<GenericSkill>();
            sl.special = go.AddComponent<GenericSkill>();
            var bodyMachine = Machine(go, "Body", typeof(SpawnTeleporterState), typeof(GenericCharacterMain));
            var weapon = Machine(go, "Weapon", typeof(Idle), typeof(Idle));
            go.AddComponent<NetworkStateMachine>().stateMachines = new[] { bodyMachine, weapon };

            var modelBase = Child(go, "ModelBase", new Vector3(0f, -0.9f, 0f));
            var cameraPivot = Child(go, "CameraPivot", new Vector3(0f, 0.8f, 0f));
            var aimOrigin = Child(go, "AimOrigin", new Vector3(0f, 0.5f, 0f));
            body.aimOriginTransform = aimOrigin.transform;
            var model = Child(modelBase, "mdl" + (name.EndsWith("Body") ? name.Substring(0, name.Length - 4) : name), Vector3.zero);
            var animator = model.AddComponent<Animator>();
            var cm = model.AddComponent<CharacterModel>();
            cm.body = body;
            model.AddComponent<ChildLocator>();
            var hbg = model.AddComponent<HurtBoxGroup>();
            var aa = model.AddComponent<AimAnimator>();
            aa.inputBank = go.GetComponent<InputBankTest>();
            model.AddComponent<FootstepHandler>();
            model.AddComponent<AnimationEvents>();
            var hbObj = Child(model, "HurtBox", new Vector3(0f, 0.9f, 0f));
            hbObj.layer = LayerIndex.entityPrecise.intVal;
            var hbCol = hbObj.AddComponent<CapsuleCollider>();
            hbCol.radius = 0.5f; hbCol.height = 1.8f;
            var hb = hbObj.AddComponent<HurtBox>();
            hb.healthComponent = go.GetComponent<HealthComponent>();
            hb.hurtBoxGroup = hbg;
            hb.isBullseye = true;
            hb.indexInGroup = 0;
            hbg.hurtBoxes = new[] { hb };
            hbg.mainHurtBox = hb;
            hbg.bullseyeCount = 1;

            var dir = go.AddComponent<CharacterDirection>();
            dir.targetTransform = modelBase.transform;
            dir.modelAnimator = animator;
            var ml = go.AddComponent<ModelLocator>();
            ml.modelTransform = model.transform;
            ml.modelBaseTransform = modelBase.transform;
            var cdb = go.AddComponent<CharacterDeathBehavior>();
            cdb.deathStateMachine = bodyMachine;
            cdb.deathState = new SerializableEntityStateType(typeof(GenericCharacterDeath));
            cdb.idleStateMachine = new[] { weapon };
            var ctp = go.AddComponent<CameraTargetParams>();
            ctp.cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            ctp.cameraParams.name = "ccpStandard";
            ctp.cameraPivotTransform = cameraPivot.transform;
            var soh = go.AddComponent<SetStateOnHurt>();
            soh.targetStateMachine = bodyMachine;
            soh.idleStateMachine = new[] { weapon };
            go.AddComponent<Interactor>();
            go.AddComponent<InteractionDriver>();
            go.AddComponent<SfxLocator>();
            go.AddComponent<EquipmentSlot>();
            BodyCatalog.StandInRegister(go);
            return go;
        }

        static GameObject MasterTemplate(string name)
        {
            var go = Prefab(name);
            go.AddComponent<NetworkIdentity>();
            var m = go.AddComponent<CharacterMaster>();
            m.teamIndex = TeamIndex.Monster;
            m.destroyOnBodyDeath = true;
            // The game's master prefabs carry their own body reference; here the body is found
            // from the master's name. For example, "GolemMonsterMaster" becomes "GolemBody", which
            // is then built as a body template and registered if it has not been loaded before.
            string bodyName = name.Replace("MonsterMaster", "").Replace("Master", "") + "Body";
            m.bodyPrefab = Load<GameObject>("Prefabs/CharacterBodies/" + bodyName);
            go.AddComponent<Inventory>();
            go.AddComponent<MinionOwnership>();
            go.AddComponent<BaseAI>();
            MasterCatalog.StandInRegister(go);
            return go;
        }

        static GameObject ProjectileTemplate(string name)
        {
            var go = Prefab(name);
            go.layer = LayerIndex.projectile.intVal;
            go.AddComponent<NetworkIdentity>();
            go.AddComponent<TeamFilter>();
            var rb = go.AddComponent<Rigidbody>();
            rb.useGravity = true;
            go.AddComponent<SphereCollider>().radius = 0.3f;
            var pc = go.AddComponent<ProjectileController>();
            pc.teamFilter = go.GetComponent<TeamFilter>();
            go.AddComponent<ProjectileDamage>();
            var ps = go.AddComponent<ProjectileSimple>();
            // Every projectile built here gets the same speed, lifetime and blast radius, whereas
            // the game's projectile prefabs each carry their own values.
            ps.desiredForwardSpeed = 40f;
            ps.lifetime = 5f;
            var pie = go.AddComponent<ProjectileImpactExplosion>();
            pie.blastRadius = 8f;
            pie.lifetime = 5f;
            pie.destroyOnWorld = true;
            go.AddComponent<ApplyTorqueOnStart>();
            return go;
        }
    }
}
