using NarutoMod.Survivors.Naruto.SkillStates;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using System.Collections;
using SurvivorFramework.Effects;
using SurvivorFramework.Forms;
using SurvivorFramework.Resources;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoMod.Survivors.Naruto.Components
{
    // Nine-Tails cheat death: the first fatal hit per master is cancelled and
    // the body is respawned shortly after, instead of the generic revive.
    public static class NarutoRevive
    {
        // Form index of the Nine-Tails form.
        internal const int NineTailsForm = 1;

        // Catch the fatal hit before the vanilla revive logic runs. The first
        // time per master (unless blocked) we claim the death and start our
        // own respawn; otherwise the vanilla path runs unchanged.
        internal static void InstallHooks()
        {
            On.RoR2.CharacterMaster.TryReviveOnBodyDeath += (orig, self, body) =>
            {
                if (NetworkServer.active && self && body
                    && body.GetComponent<NarutoFormController>()
                    && NarutoTuning.ReviveEnabled.Value)
                {
                    var state = NarutoReviveState.Of(self);
                    if (!state.used && !state.blocked)
                    {
                        state.used = true;
                        self.StartCoroutine(Revive(self, body.footPosition));
                        return true; // we own this death
                    }
                }
                return orig(self, body);
            };
        }

        // Respawn NARUTO near his death position (a safe teleport destination
        // if one is found), grant immunity, set his health, switch him to the
        // Nine-Tails form and play the revive burst.
        private static IEnumerator Revive(CharacterMaster master, Vector3 deathFoot)
        {
            yield return new WaitForSeconds(Mathf.Max(0.5f, NarutoTuning.ReviveDelaySeconds.Value));
            if (!master)
                yield break;

            var prefab = master.bodyPrefab ? master.bodyPrefab.GetComponent<CharacterBody>() : null;
            var target = prefab ? TeleportHelper.FindSafeTeleportDestination(deathFoot, prefab, RoR2Application.rng) : null;
            Vector3 pos = target ?? deathFoot;

            var nb = master.Respawn(pos, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f), true);
            if (!nb)
                yield break;
            foreach (var m in nb.GetComponents<EntityStateMachine>())
                m.initialStateType = m.mainStateType;

            nb.AddTimedBuff(RoR2Content.Buffs.Immune, NarutoTuning.ReviveInvulnSeconds.Value);
            if (nb.healthComponent)
                nb.healthComponent.health = nb.healthComponent.fullHealth * Mathf.Clamp01(NarutoTuning.ReviveHealFraction.Value);
            nb.GetComponent<FormController>()?.ApplyServer(NineTailsForm);

            VanillaEffects.Spawn(VanillaEffects.Find("Nine-Tails revive burst", new[] { "Prefabs/Effects/HippoRezEffect", "Prefabs/Effects/OmniEffect/OmniExplosionVFX" }), nb.corePosition, 2f, true);

            // Give the respawn a moment to settle, then tell the owning client
            // to finish the job (form unlock, resource refill, rise state, chat line).
            yield return new WaitForSeconds(0.4f);
            if (nb)
                new NarutoReviveMessage(nb.netId).Send(NetworkDestination.Clients);
        }

        // Marks the body's master as blocked from the Nine-Tails revive. On a
        // client the request is forwarded to the server.
        public static void TellServerNineTailsUnlocked(CharacterBody body)
        {
            if (!body)
                return;
            if (NetworkServer.active)
            {
                if (body.master)
                    NarutoReviveState.Of(body.master).blocked = true;
            }
            else
                new NineTailsUnlockedMessage(body.netId).Send(NetworkDestination.Server);
        }
    }

    public class NarutoReviveMessage : INetMessage, ISerializableObject
    {
        NetworkInstanceId bodyId;
        public NarutoReviveMessage() { }
        public NarutoReviveMessage(NetworkInstanceId id) { bodyId = id; }
        public void Serialize(NetworkWriter w) => w.Write(bodyId);
        public void Deserialize(NetworkReader r) { bodyId = r.ReadNetworkId(); }
        public void OnReceived()
        {
            // Only the peer with authority over the body applies the top-up.
            var obj = NetworkServer.active ? NetworkServer.FindLocalObject(bodyId) : ClientScene.FindLocalObject(bodyId);
            if (!obj)
                return;
            var body = obj.GetComponent<CharacterBody>();
            if (!body || !body.hasEffectiveAuthority)
                return;
            obj.GetComponent<NarutoFormController>()?.Unlock(NarutoRevive.NineTailsForm);
            var pool = obj.GetComponent<ResourcePool>();
            if (pool)
                pool.Add(pool.max);
            var bodyMachine = EntityStateMachine.FindByCustomName(obj, "Body");
            if (bodyMachine)
                bodyMachine.SetNextState(new NarutoReviveRise());
            Chat.AddMessage("<color=#ff4422>The Nine-Tails' chakra won't let you die.</color>");
        }
    }

    public class NineTailsUnlockedMessage : INetMessage, ISerializableObject
    {
        NetworkInstanceId bodyId;
        public NineTailsUnlockedMessage() { }
        public NineTailsUnlockedMessage(NetworkInstanceId id) { bodyId = id; }
        public void Serialize(NetworkWriter w) => w.Write(bodyId);
        public void Deserialize(NetworkReader r) { bodyId = r.ReadNetworkId(); }
        public void OnReceived()
        {
            if (!NetworkServer.active)
                return;
            var obj = NetworkServer.FindLocalObject(bodyId);
            var body = obj ? obj.GetComponent<CharacterBody>() : null;
            if (body && body.master)
                NarutoReviveState.Of(body.master).blocked = true;
        }
    }
}
