// The test host: does the game's part as the example does. The plug-in loads once per run; every test
// gets a fresh scene (floor, wall, water), a fresh player Naruto and a clean input state.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using RoR2;
using RoR2.UI;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NarutoMod.Tests
{
    public static class Host
    {
        public const float Frame = 1f / 60f;
        public static BaseUnityPlugin Plugin;
        public static CharacterMaster Player;
        public static HUD Hud;

        static void Load()
        {
            if (Plugin) return;
            Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "naruto-tests-" + Environment.ProcessId, "config");
            Type type = typeof(NarutoMod.Survivors.Naruto.NarutoSurvivor).Assembly.GetTypes()
                .First(x => x.IsSubclassOf(typeof(BaseUnityPlugin)) && !x.IsAbstract && x.IsDefined(typeof(BepInPlugin), false));
            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            Plugin = (BaseUnityPlugin)manager.AddComponent(type);
            RoR2.ContentManagement.ContentManager.StandInLoadAll();
        }

        /// <summary>A new scene and a new player Naruto at the origin, facing +z, after one frame.</summary>
        public static CharacterBody Start()
        {
            Load();
            StandInHost.Reset();
            Input.StandInReset();
            Chat.StandInMessages.Clear();
            Box("Floor", new Vector3(10f, -0.5f, 0f), new Vector3(60f, 1f, 60f), LayerIndex.world.intVal);
            Box("Wall", new Vector3(8f, 5f, 0f), new Vector3(1f, 10f, 30f), LayerIndex.world.intVal);
            new GameObject("Run").AddComponent<Run>();
            new GameObject("Stage").AddComponent<Stage>();
            var masterObject = new GameObject("PlayerMaster");
            Player = masterObject.AddComponent<CharacterMaster>();
            masterObject.AddComponent<Inventory>();
            var pcmc = masterObject.AddComponent<PlayerCharacterMasterController>();
            Player.bodyPrefab = BodyCatalog.FindBodyPrefab("NarutoBody");
            Player.teamIndex = TeamIndex.Player;
            var user = new LocalUser { cachedMasterController = pcmc };
            var networkUser = new GameObject("NetworkUser").AddComponent<NetworkUser>();
            networkUser.localUser = user;
            pcmc.networkUser = user.currentNetworkUser = networkUser;
            LocalUserManager.StandInSetFirst(user);
            CameraRigController.StandInAimDirection = Vector3.forward;
            Player.Respawn(Vector3.zero, Quaternion.identity);
            Hud = new GameObject("HUD").AddComponent<HUD>();
            Hud.localUserViewer = user;
            Step(Frame);
            return Player.GetBody();
        }

        /// <summary>Start, then wait out the spawn until the body is in its main state.</summary>
        public static CharacterBody Ready()
        {
            var body = Start();
            Assert.True(Until(() => Machine(body, "Body").state is NarutoMod.Survivors.Naruto.SkillStates.NarutoMain, 3f));
            return body;
        }

        public static GameObject Box(string name, Vector3 center, Vector3 size, int layer)
        {
            var go = new GameObject(name) { layer = layer };
            go.transform.position = center;
            go.AddComponent<BoxCollider>().size = size;
            return go;
        }

        public static void Step(float seconds)
        {
            for (int i = Math.Max(1, (int)Math.Round(seconds / Frame)); i > 0; i--) StandInHost.Step(Frame);
        }

        public static void Hold(KeyCode k) => Input.StandInSetKey(k, true);
        public static void Release(KeyCode k) => Input.StandInSetKey(k, false);
        public static void Tap(KeyCode k) { Hold(k); Step(Frame); Release(k); }

        /// <summary>Steps until the condition holds or the time runs out; true when it held.</summary>
        public static bool Until(Func<bool> cond, float seconds)
        {
            for (float t = 0f; t < seconds; t += Frame) { if (cond()) return true; StandInHost.Step(Frame); }
            return cond();
        }

        /// <summary>A plain monster-team body with one bullseye hurt box, standing at foot.</summary>
        public static CharacterBody Enemy(Vector3 foot, float hp = 500f)
        {
            var go = new GameObject("Enemy") { layer = LayerIndex.enemyBody.intVal };
            go.SetActive(false);
            go.transform.position = foot + Vector3.up;
            go.AddComponent<CapsuleCollider>();
            var body = go.AddComponent<CharacterBody>();
            body.baseMaxHealth = hp;
            body.levelMaxHealth = body.baseRegen = body.levelRegen = 0f;
            var health = go.AddComponent<HealthComponent>();
            go.AddComponent<TeamComponent>().teamIndex = TeamIndex.Monster;
            go.AddComponent<CharacterMotor>();
            var model = new GameObject("mdlEnemy");
            model.transform.SetParent(go.transform, false);
            var group = model.AddComponent<HurtBoxGroup>();
            var box = new GameObject("HurtBox") { layer = LayerIndex.entityPrecise.intVal };
            box.transform.SetParent(model.transform, false);
            box.AddComponent<CapsuleCollider>();
            var hurtBox = box.AddComponent<HurtBox>();
            hurtBox.healthComponent = health;
            hurtBox.hurtBoxGroup = group;
            hurtBox.isBullseye = true;
            group.hurtBoxes = new[] { hurtBox };
            group.mainHurtBox = hurtBox;
            group.bullseyeCount = 1;
            go.AddComponent<ModelLocator>().modelTransform = model.transform;
            go.SetActive(true);
            return body;
        }

        public static EntityStateMachine Machine(CharacterBody body, string name) => EntityStateMachine.FindByCustomName(body.gameObject, name);

        /// <summary>Sets a config value as the in-game options would.</summary>
        public static void Set(string section, string key, string value) => Plugin.Config[section, key].SetSerializedValue(value);
    }
}
