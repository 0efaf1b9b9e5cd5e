/*
 * The base of a survivor. Initialize loads the survivor's asset bundle and builds the character:
 * the body is a clone of the vanilla Commando body with the survivor's tokens, look and stats, its
 * model swapped for the bundle's model (with a CharacterModel rendering the listed children, a
 * main hurtbox and the item displays), the lobby display from the bundle, and a SurvivorDef; body
 * and survivor go into the content pack. State machines, skills, skins and the AI master are the
 * subclass's to build: it calls its Initialize* methods itself, after base.InitializeCharacter.
 */
using System.Collections.Generic;
using System.Linq;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;

namespace NarutoMod.Modules.Characters
{
    /// <summary>
    /// Subclasses supply names and data through the abstract getters; the abstract properties with
    /// protected setters hold the results, which Initialize and InitializeCharacter write, so code
    /// that reads them must run after those.
    /// </summary>
    public abstract class SurvivorBase<T> where T : SurvivorBase<T>
    {
        public abstract string assetBundleName { get; }
        public abstract string bodyName { get; }
        public abstract string masterName { get; }
        public abstract string modelPrefabName { get; }
        public abstract string displayPrefabName { get; }
        /// <summary>
        /// Joined directly to DESCRIPTION, OUTRO_FLAVOR and OUTRO_FAILURE in RegisterSurvivor with
        /// nothing between: a prefix "ABC_" gives "ABC_DESCRIPTION", so the separator must be part
        /// of the prefix.
        /// </summary>
        public abstract string survivorTokenPrefix { get; }

        public abstract BodyInfo bodyInfo { get; }
        public abstract CustomRendererInfo[] customRendererInfos { get; }
        public abstract UnlockableDef characterUnlockableDef { get; }
        /// <summary>
        /// Read once in InitializeCharacter, after the CharacterModel exists, to fill that model's
        /// item display rules.
        /// </summary>
        public abstract ItemDisplaysBase itemDisplays { get; }

        public abstract AssetBundle assetBundle { get; protected set; }
        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }
        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }
        public abstract GameObject displayPrefab { get; protected set; }

        public abstract void InitializeEntityStateMachines();
        public abstract void InitializeSkills();
        public abstract void InitializeSkins();
        public abstract void InitializeCharacterMaster();

        /// <summary>
        /// The bundle loads first because InitializeCharacter takes both the model and the lobby
        /// display from it; an override that skips this leaves assetBundle unset for those loads.
        /// </summary>
        public virtual void Initialize()
        {
            assetBundle = Asset.LoadAssetBundle(assetBundleName);
            InitializeCharacter();
        }

        public virtual void InitializeCharacter()
        {
            // the getters build new objects on every read
            BodyInfo info = bodyInfo;
            CustomRendererInfo[] rendererInfos = customRendererInfos;

            // The Commando body is cloned, not edited, so the vanilla survivor keeps its own
            // prefab; the true argument has PrefabAPI register the clone for networking, and
            // components not replaced below carry over from Commando.
            bodyPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), bodyName, true);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();
            // Runs only after prefabCharacterBody is set, since SetupBody writes through that
            // field.
            SetupBody(info);

            characterModelObject = SetupModel();
            prefabCharacterModel = characterModelObject.GetComponent<CharacterModel>();
            // The bundle's model may already carry a CharacterModel; one is added only when it has
            // none.
            if (!prefabCharacterModel) prefabCharacterModel = characterModelObject.AddComponent<CharacterModel>();
            prefabCharacterModel.body = prefabCharacterBody;
            // Renderers are looked up in the new model, since SetupModel has destroyed the
            // template's.
            prefabCharacterModel.baseRendererInfos = RendererInfos(characterModelObject, rendererInfos);
            itemDisplays.SetItemDisplays(prefabCharacterModel);
            // Must follow SetupModel: the hurtbox is parented to characterModelObject.
            SetupHurtBox();

            displayPrefab = assetBundle.LoadAsset<GameObject>(displayPrefabName);
            // GetComponentInChildren also checks the display's root; when no CharacterModel is
            // found one is added to the root, and renderers are then looked up from the root down.
            CharacterModel displayModel = displayPrefab.GetComponentInChildren<CharacterModel>();
            if (!displayModel) displayModel = displayPrefab.AddComponent<CharacterModel>();
            displayModel.baseRendererInfos = RendererInfos(displayModel.gameObject, rendererInfos);

            Content.AddCharacterBodyPrefab(bodyPrefab);
            // Must come after displayPrefab is loaded, because the SurvivorDef takes it as its
            // lobby display.
            RegisterSurvivor(info);
        }

        private void SetupBody(BodyInfo info)
        {
            CharacterBody body = prefabCharacterBody;
            body.baseNameToken = info.bodyNameToken;
            body.subtitleNameToken = info.subtitleNameToken;
            body.portraitIcon = info.characterPortrait;
            body.bodyColor = info.bodyColor;
            body.defaultCrosshairPrefab = info.crosshair;
            body.preferredPodPrefab = info.podPrefab;

            body.baseMaxHealth = info.maxHealth;
            body.baseRegen = info.healthRegen;
            body.baseDamage = info.damage;
            body.baseMoveSpeed = info.moveSpeed;
            body.baseArmor = info.armor;
            body.baseJumpCount = info.jumpCount;
            // Only health, regen and damage growth come from BodyInfo; other per-level values,
            // such as armor and move speed growth, are not touched and keep the cloned Commando
            // values.
            body.levelMaxHealth = info.healthGrowth;
            body.levelRegen = info.regenGrowth;
            body.levelDamage = info.damageGrowth;
            body.autoCalculateLevelStats = info.autoCalculateLevelStats;
        }

        // the bundle's model takes the place of the template's
        private GameObject SetupModel()
        {
            ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            Transform templateModel = modelLocator.modelTransform;
            // Placed under the template model's parent with worldPositionStays false, so the
            // bundle prefab's local position, rotation and scale apply relative to that parent.
            GameObject model = Object.Instantiate(assetBundle.LoadAsset<GameObject>(modelPrefabName), templateModel.parent, false);
            // Drops the "(Clone)" suffix Unity gives instances.
            model.name = modelPrefabName;
            // DestroyImmediate removes the template at once rather than at the end of the frame,
            // so nothing built after this finds its parts on the body.
            Object.DestroyImmediate(templateModel.gameObject);
            modelLocator.modelTransform = model.transform;
            // The old reference pointed into the destroyed template, so the body's direction now
            // drives the new model's Animator.
            bodyPrefab.GetComponent<CharacterDirection>().modelAnimator = model.GetComponent<Animator>();
            return model;
        }

        // one capsule the size of the body's own, at its centre: what attacks hit
        private void SetupHurtBox()
        {
            CapsuleCollider bodyCapsule = bodyPrefab.GetComponent<CapsuleCollider>();
            GameObject hurtBoxObject = new GameObject("MainHurtbox");
            hurtBoxObject.transform.SetParent(characterModelObject.transform, false);
            // Set in world space after parenting: TransformPoint turns the body capsule's local
            // centre into a world position, e.g. a centre of (0, 0.5, 0) on a body at the origin
            // puts the hurtbox 0.5 up.
            hurtBoxObject.transform.position = bodyPrefab.transform.TransformPoint(bodyCapsule.center);
            hurtBoxObject.layer = LayerIndex.entityPrecise.intVal;

            CapsuleCollider capsule = hurtBoxObject.AddComponent<CapsuleCollider>();
            capsule.radius = bodyCapsule.radius;
            capsule.height = bodyCapsule.height;

            HurtBoxGroup hurtBoxGroup = characterModelObject.AddComponent<HurtBoxGroup>();
            HurtBox hurtBox = hurtBoxObject.AddComponent<HurtBox>();
            hurtBox.healthComponent = bodyPrefab.GetComponent<HealthComponent>();
            hurtBox.hurtBoxGroup = hurtBoxGroup;
            // The one hurtbox is the main hurtbox, the only bullseye and index 0, matching
            // bullseyeCount 1 and the one-element array.
            hurtBox.isBullseye = true;
            hurtBox.indexInGroup = 0;
            hurtBoxGroup.hurtBoxes = new HurtBox[] { hurtBox };
            hurtBoxGroup.mainHurtBox = hurtBox;
            hurtBoxGroup.bullseyeCount = 1;
        }

        // children are found through the model's ChildLocator, else by name; a child without a renderer is skipped
        private static CharacterModel.RendererInfo[] RendererInfos(GameObject model, CustomRendererInfo[] customInfos)
        {
            ChildLocator childLocator = model.GetComponentInChildren<ChildLocator>();
            Transform[] children = model.GetComponentsInChildren<Transform>(true);
            List<CharacterModel.RendererInfo> rendererInfos = new List<CharacterModel.RendererInfo>();
            foreach (CustomRendererInfo customInfo in customInfos)
            {
                Transform child = childLocator ? childLocator.FindChild(customInfo.childName) : null;
                // When several children share the name, the first in hierarchy order wins; the
                // search includes inactive children.
                if (!child) child = children.FirstOrDefault(t => t.name == customInfo.childName);
                Renderer renderer = child ? child.GetComponent<Renderer>() : null;
                // A missing child or renderer is passed over silently, so the result can be
                // shorter than customInfos.
                if (!renderer) continue;
                rendererInfos.Add(new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = customInfo.material ? customInfo.material : renderer.sharedMaterial,
                    defaultShadowCastingMode = ShadowCastingMode.On
                });
            }
            return rendererInfos.ToArray();
        }

        private void RegisterSurvivor(BodyInfo info)
        {
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            // The display name reuses the body's name token, so lobby and body show the same name.
            survivorDef.cachedName = bodyName;
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = info.bodyColor;
            survivorDef.displayNameToken = info.bodyNameToken;
            survivorDef.descriptionToken = survivorTokenPrefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = survivorTokenPrefix + "OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = survivorTokenPrefix + "OUTRO_FAILURE";
            survivorDef.desiredSortPosition = info.sortPosition;
            survivorDef.unlockableDef = characterUnlockableDef;
            Content.AddSurvivorDef(survivorDef);
        }
    }
}
