using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using SurvivorFramework.Effects;
using UnityEngine;
using UnityEngine.Networking;

namespace SurvivorFramework.Defense
{
    /// <summary>
    /// Substitution: once armed, the next hit is negated and the body swaps with a log, reappearing
    /// between minDistance and maxDistance away, invulnerable for invulnSeconds. The cooldown of
    /// cooldownSkill is held while armed and starts at the swap.
    /// </summary>
    [DisallowMultipleComponent]
    public class SubstitutionController : MonoBehaviour
    {
        public float minDistance = 8f;
        public float maxDistance = 18f;
        public float invulnSeconds = 0.5f;
        public bool negateDamageOverTime = true;

        // set by the owner; its cooldown restarts at the swap
        [System.NonSerialized] public GenericSkill cooldownSkill;

        CharacterBody body;
        bool armed;

        void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        public void Arm()
        {
            armed = true;
        }

        void FixedUpdate()
        {
            // arming time does not count toward the cooldown
            if (armed && cooldownSkill)
            {
                cooldownSkill.rechargeStopwatch = 0f;
            }
        }

        internal static void InstallHooks()
        {
            On.RoR2.HealthComponent.TakeDamage += (orig, self, damageInfo) =>
            {
                SubstitutionController sub = NetworkServer.active && self && damageInfo != null ? self.GetComponent<SubstitutionController>() : null;
                if (sub && sub.armed && sub.body && (sub.negateDamageOverTime || damageInfo.dotIndex == DotController.DotIndex.None))
                {
                    sub.SwapServer();
                    return;
                }
                orig(self, damageInfo);
            };
        }

        void SwapServer()
        {
            armed = false;
            Vector3 from = body.footPosition;
            Vector3 to = Destination();
            if (invulnSeconds > 0f)
            {
                body.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, invulnSeconds);
            }
            GameObject smoke = Smoke();
            VanillaEffects.Spawn(smoke, from + Vector3.up * 0.6f, 1.5f, true);
            VanillaEffects.Spawn(smoke, to + Vector3.up * 0.6f, 1.2f, true);
            new SubstitutionMessage(body.netId, to).Send(NetworkDestination.Clients);
        }

        // A random ground point between min and max distance with no wall in between; the feet
        // when every try is blocked.
        Vector3 Destination()
        {
            Vector3 foot = body.footPosition;
            Vector3 open = foot;
            for (int i = 0; i < 12; i++)
            {
                float angle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
                float distance = Random.Range(minDistance, Mathf.Max(minDistance, maxDistance));
                Vector3 want = foot + new Vector3(Mathf.Sin(angle), 0f, Mathf.Cos(angle)) * distance;
                if (Physics.Linecast(foot + Vector3.up, want + Vector3.up, LayerIndex.world.mask))
                {
                    continue;
                }
                RaycastHit hit;
                if (Physics.Raycast(want + Vector3.up * 3f, Vector3.down, out hit, 12f, LayerIndex.world.mask))
                {
                    return hit.point;
                }
                if (open == foot)
                {
                    open = want;
                }
            }
            return open;
        }

        static GameObject Smoke()
        {
            return VanillaEffects.Find("Substitution smoke",
                "Prefabs/Effects/ImpactEffects/Bandit2SmokeBomb",
                "Prefabs/Effects/SmokescreenEffect",
                "Prefabs/Effects/ImpactEffects/CharacterLandImpact");
        }

        // every peer disarms; the owner moves the body and starts the cooldown
        internal void OnSwapped(Vector3 destination)
        {
            armed = false;
            if (body)
            {
                // The log left where the body stood: a plain capsule lying on its side, gone after two seconds.
                GameObject log = GameObject.CreatePrimitive(PrimitiveType.Capsule);
                log.name = "SubstitutionLog";
                Destroy(log.GetComponent<Collider>());
                log.transform.SetPositionAndRotation(body.footPosition + Vector3.up * 0.3f, Quaternion.Euler(0f, 0f, 90f));
                Destroy(log, 2f);
            }
            if (!body || !body.hasEffectiveAuthority)
            {
                return;
            }
            TeleportHelper.TeleportBody(body, destination);
            if (cooldownSkill)
            {
                cooldownSkill.rechargeStopwatch = 0f;
            }
        }
    }
}
