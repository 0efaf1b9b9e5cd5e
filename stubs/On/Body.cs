// Stand-in for MMHOOK (On.RoR2 hook events for bodies, masters, motors and models), written for this project from its callers.
using System.Collections.Generic;
using UnityEngine;

namespace On.RoR2
{
    public static partial class HealthComponent
    {
        public delegate void orig_TakeDamage(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamage(orig_TakeDamage orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        static readonly List<hook_TakeDamage> hooks = new List<hook_TakeDamage>();
        public static event hook_TakeDamage TakeDamage { add => hooks.Add(value); remove => hooks.Remove(value); }

        /// <summary>
        /// Hooks run only when this method is called. In MMHOOK, adding to the event detours the
        /// game method itself, so every call to it passes through the hooks.
        /// </summary>
        internal static void Call_TakeDamage(orig_TakeDamage body, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo)
        {
            orig_TakeDamage f = body;
            foreach (var h in hooks.ToArray()) { var inner = f; f = (s, d) => h(inner, s, d); }
            f(self, damageInfo);
        }
    }

    public static partial class CharacterMaster
    {
        public delegate bool orig_TryReviveOnBodyDeath(global::RoR2.CharacterMaster self, global::RoR2.CharacterBody body);
        public delegate bool hook_TryReviveOnBodyDeath(orig_TryReviveOnBodyDeath orig, global::RoR2.CharacterMaster self, global::RoR2.CharacterBody body);
        static readonly List<hook_TryReviveOnBodyDeath> hooks = new List<hook_TryReviveOnBodyDeath>();
        public static event hook_TryReviveOnBodyDeath TryReviveOnBodyDeath { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static bool Call_TryReviveOnBodyDeath(orig_TryReviveOnBodyDeath body, global::RoR2.CharacterMaster self, global::RoR2.CharacterBody b)
        {
            orig_TryReviveOnBodyDeath f = body;
            foreach (var h in hooks.ToArray()) { var inner = f; f = (s, x) => h(inner, s, x); }
            return f(self, b);
        }
    }

    public static partial class CharacterMotor
    {
        public delegate void orig_UpdateVelocity(global::RoR2.CharacterMotor self, ref Vector3 currentVelocity, float deltaTime);
        public delegate void hook_UpdateVelocity(orig_UpdateVelocity orig, global::RoR2.CharacterMotor self, ref Vector3 currentVelocity, float deltaTime);
        static readonly List<hook_UpdateVelocity> hooks = new List<hook_UpdateVelocity>();
        public static event hook_UpdateVelocity UpdateVelocity { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void Call_UpdateVelocity(orig_UpdateVelocity body, global::RoR2.CharacterMotor self, ref Vector3 currentVelocity, float deltaTime)
        {
            orig_UpdateVelocity f = body;
            foreach (var h in hooks.ToArray())
            {
                var inner = f;
                f = (global::RoR2.CharacterMotor s, ref Vector3 v, float dt) => h(inner, s, ref v, dt);
            }
            f(self, ref currentVelocity, deltaTime);
        }
    }

    public static partial class ModelLocator
    {
        public delegate void orig_UpdateModelTransform(global::RoR2.ModelLocator self, float deltaTime);
        public delegate void hook_UpdateModelTransform(orig_UpdateModelTransform orig, global::RoR2.ModelLocator self, float deltaTime);
        static readonly List<hook_UpdateModelTransform> hooks = new List<hook_UpdateModelTransform>();
        public static event hook_UpdateModelTransform UpdateModelTransform { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void Call_UpdateModelTransform(orig_UpdateModelTransform body, global::RoR2.ModelLocator self, float deltaTime)
        {
            orig_UpdateModelTransform f = body;
            foreach (var h in hooks.ToArray()) { var inner = f; f = (s, dt) => h(inner, s, dt); }
            f(self, deltaTime);
        }
    }

    public static partial class PlayerCharacterMasterController
    {
        public delegate void orig_FixedUpdate(global::RoR2.PlayerCharacterMasterController self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, global::RoR2.PlayerCharacterMasterController self);
        static readonly List<hook_FixedUpdate> hooks = new List<hook_FixedUpdate>();
        public static event hook_FixedUpdate FixedUpdate { add => hooks.Add(value); remove => hooks.Remove(value); }

        internal static void Call_FixedUpdate(orig_FixedUpdate body, global::RoR2.PlayerCharacterMasterController self)
        {
            orig_FixedUpdate f = body;
            foreach (var h in hooks.ToArray()) { var inner = f; f = s => h(inner, s); }
            f(self);
        }
    }
}
