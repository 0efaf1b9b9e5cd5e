// The test host: does the game's part through the example's own host pieces. The plug-in loads once
// per run; every test gets a fresh scene (floor, wall), a fresh player Naruto and a clean input state.
using System;
using System.IO;
using BepInEx;
using Example;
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

        /// <summary>A new scene and a new player Naruto at the origin, facing +z, after one frame.</summary>
        public static CharacterBody Start()
        {
            if (!Plugin)
            {
                Plugin = Program.LoadPlugin(Path.Combine(Path.GetTempPath(), "naruto-tests-" + Environment.ProcessId, "config"));
                RoR2.ContentManagement.ContentManager.StandInLoadAll();
            }
            StandInHost.Reset();
            Input.StandInReset();
            Chat.StandInMessages.Clear();
            Program.Box("Floor", new Vector3(10f, -0.5f, 0f), new Vector3(60f, 1f, 60f), LayerIndex.world.intVal);
            Program.Box("Wall", new Vector3(8f, 5f, 0f), new Vector3(1f, 10f, 30f), LayerIndex.world.intVal);
            new GameObject("Run").AddComponent<Run>();
            new GameObject("Stage").AddComponent<Stage>();
            Hud = Program.SpawnPlayer();
            Player = Program.player;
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
        public static CharacterBody Enemy(Vector3 foot, float hp = 500f) => Program.Enemy(foot, hp);

        public static EntityStateMachine Machine(CharacterBody body, string name) => EntityStateMachine.FindByCustomName(body.gameObject, name);

        /// <summary>Sets a config value as the in-game options would.</summary>
        public static void Set(string section, string key, string value) => Plugin.Config[section, key].SetSerializedValue(value);
    }
}
