// Stand-in for Risk of Rain 2 (hitboxes, OverlapAttack, BlastAttack, BullseyeSearch), written for this project from its callers.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public enum AttackerFiltering { Default, AlwaysHit, AlwaysHitSelf, NeverHitSelf }

    public partial class HitBox : MonoBehaviour
    {
    }

    public partial class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }

    internal static class CombatUtil
    {
        public static TeamIndex TeamOf(HealthComponent hc)
        {
            CharacterBody b = hc ? hc.body : null;
            return b && b.teamComponent ? b.teamComponent.teamIndex : TeamIndex.None;
        }

        public static TeamIndex TeamOf(GameObject go)
        {
            TeamComponent t = go ? go.GetComponent<TeamComponent>() : null;
            return t ? t.teamIndex : TeamIndex.None;
        }

        public static bool ShouldHit(HealthComponent victim, GameObject attacker, TeamIndex attackerTeam, AttackerFiltering filtering)
        {
            if (!victim || !victim.alive) return false;
            if (attacker && victim.gameObject == attacker)
                return filtering == AttackerFiltering.AlwaysHit || filtering == AttackerFiltering.AlwaysHitSelf;
            return attackerTeam == TeamIndex.None || TeamOf(victim) != attackerTeam;
        }

        public static HurtBox HurtBoxOf(Collider c)
        {
            HurtBox hb = c ? c.GetComponent<HurtBox>() : null;
            return hb && hb.healthComponent ? hb : null;
        }

        public static Vector3 PositionOf(HurtBox hb)
        {
            Collider c = hb.GetComponent<Collider>();
            return c ? c.bounds.center : hb.transform.position;
        }
    }

    public partial class OverlapAttack
    {
        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public AttackerFiltering attackerFiltering = AttackerFiltering.NeverHitSelf;
        public float damage = 1f;
        public float procCoefficient = 1f;
        public Vector3 forceVector;
        public float pushAwayForce;
        public HitBoxGroup hitBoxGroup;
        public bool isCrit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public GameObject hitEffectPrefab;
        public NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;
        public readonly List<HealthComponent> ignoredHealthComponentList = new List<HealthComponent>();

        /// <summary>
        /// Damage is applied directly on whichever machine calls this, whereas the game's
        /// OverlapAttack sends a client's hits to the server to be applied.
        /// </summary>
        public bool Fire(List<HurtBox> hitResults = null)
        {
            if (!hitBoxGroup) return false;
            List<HurtBox> hits = new List<HurtBox>();
            foreach (HitBox box in hitBoxGroup.hitBoxes)
            {
                if (!box || !box.gameObject.activeInHierarchy) continue;
                Transform t = box.transform;
                foreach (Collider c in Physics.OverlapBox(t.position, t.lossyScale * 0.5f, t.rotation, LayerIndex.entityPrecise.mask))
                {
                    HurtBox hb = CombatUtil.HurtBoxOf(c);
                    if (!hb || ignoredHealthComponentList.Contains(hb.healthComponent)) continue;
                    if (!CombatUtil.ShouldHit(hb.healthComponent, attacker, teamIndex, attackerFiltering)) continue;
                    ignoredHealthComponentList.Add(hb.healthComponent);
                    hits.Add(hb);
                }
            }
            Vector3 from = attacker ? attacker.transform.position : Vector3.zero;
            foreach (HurtBox hb in hits)
            {
                Vector3 at = CombatUtil.PositionOf(hb);
                Vector3 away = at - from;
                away.y = 0f;
                hb.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = damage,
                    crit = isCrit,
                    position = at,
                    force = forceVector + pushAwayForce * (away.sqrMagnitude > 1e-6f ? away.normalized : Vector3.zero),
                    procCoefficient = procCoefficient,
                    procChainMask = procChainMask,
                    damageType = damageType,
                    damageColorIndex = damageColorIndex
                });
                if (hitEffectPrefab) EffectManager.SimpleImpactEffect(hitEffectPrefab, at, -away.normalized, true);
                NetworkSoundEventDef sound = NetworkSoundEventCatalog.GetNetworkSoundEventDef(impactSound);
                if (sound) Util.PlaySound(sound.eventName, hb.gameObject);
            }
            hitResults?.AddRange(hits);
            return hits.Count > 0;
        }

        public void ResetIgnoredHealthComponents() => ignoredHealthComponentList.Clear();
    }

    public partial class BlastAttack
    {
        public enum FalloffModel { None, Linear, SweetSpot }

        public struct HitPoint
        {
            public HurtBox hurtBox;
            public Vector3 hitPosition;
            public Vector3 hitNormal;
            public float distanceSqr;
        }

        public struct Result
        {
            public int hitCount;
            public HitPoint[] hitPoints;
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public AttackerFiltering attackerFiltering;
        public Vector3 position;
        public float radius;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public bool crit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public float procCoefficient = 1f;
        public ProcChainMask procChainMask;

        public Result Fire()
        {
            Dictionary<HealthComponent, HitPoint> nearest = new Dictionary<HealthComponent, HitPoint>();
            foreach (Collider c in Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask))
            {
                HurtBox hb = CombatUtil.HurtBoxOf(c);
                if (!hb || !CombatUtil.ShouldHit(hb.healthComponent, attacker, teamIndex, attackerFiltering)) continue;
                Vector3 at = CombatUtil.PositionOf(hb);
                float d2 = (at - position).sqrMagnitude;
                if (nearest.TryGetValue(hb.healthComponent, out HitPoint prev) && prev.distanceSqr <= d2) continue;
                Vector3 n = at - position;
                nearest[hb.healthComponent] = new HitPoint { hurtBox = hb, hitPosition = at, hitNormal = n.sqrMagnitude > 1e-6f ? n.normalized : Vector3.up, distanceSqr = d2 };
            }
            HitPoint[] points = nearest.Values.OrderBy(p => p.distanceSqr).ToArray();
            foreach (HitPoint p in points)
            {
                float falloff = Falloff(Mathf.Sqrt(p.distanceSqr));
                p.hurtBox.healthComponent.TakeDamage(new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage * falloff,
                    crit = crit,
                    position = p.hitPosition,
                    force = (p.hitNormal * baseForce + bonusForce) * falloff,
                    procCoefficient = procCoefficient,
                    procChainMask = procChainMask,
                    damageType = damageType,
                    damageColorIndex = damageColorIndex
                });
            }
            return new Result { hitCount = points.Length, hitPoints = points };
        }

        float Falloff(float distance)
        {
            switch (falloffModel)
            {
                case FalloffModel.Linear: return 1f - Mathf.Clamp01(distance / Mathf.Max(radius, 0.0001f));
                case FalloffModel.SweetSpot: return distance > radius * 0.5f ? 0.25f : 1f;
                default: return 1f;
            }
        }
    }

    public partial class BulletAttack
    {
        public GameObject owner;
        public GameObject weapon;
        public Vector3 origin;
        public Vector3 aimVector;
        public float maxDistance = 200f;
        public float radius;
        public uint bulletCount = 1;
        public float damage = 1f;
        public float procCoefficient = 1f;
        public float force;
        public bool isCrit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public GameObject hitEffectPrefab;

        public void Fire()
        {
            TeamIndex team = CombatUtil.TeamOf(owner);
            Vector3 dir = aimVector.sqrMagnitude > 1e-8f ? aimVector.normalized : Vector3.forward;
            // Every bullet follows aimVector exactly and deals full damage at any range, whereas
            // the game's BulletAttack scatters bullets by its spread settings and can reduce
            // damage with distance.
            for (uint i = 0; i < bulletCount; i++)
            {
                RaycastHit[] hits = radius > 0f
                    ? Physics.SphereCastAll(origin, radius, dir, maxDistance, LayerIndex.world.mask | LayerIndex.entityPrecise.mask)
                    : Physics.RaycastAll(new Ray(origin, dir), maxDistance, LayerIndex.world.mask | LayerIndex.entityPrecise.mask);
                foreach (RaycastHit hit in hits.OrderBy(h => h.distance))
                {
                    Collider c = hit.collider;
                    HurtBox hb = CombatUtil.HurtBoxOf(c);
                    if (hb)
                    {
                        if (!CombatUtil.ShouldHit(hb.healthComponent, owner, team, AttackerFiltering.NeverHitSelf)) continue;
                        hb.healthComponent.TakeDamage(new DamageInfo
                        {
                            attacker = owner,
                            inflictor = weapon,
                            damage = damage,
                            crit = isCrit,
                            position = hit.point,
                            force = dir * force,
                            procCoefficient = procCoefficient,
                            procChainMask = procChainMask,
                            damageType = damageType,
                            damageColorIndex = damageColorIndex
                        });
                    }
                    else if (c.isTrigger || c.GetComponentInParent<CharacterBody>()) continue;
                    if (hitEffectPrefab) EffectManager.SimpleImpactEffect(hitEffectPrefab, hit.point, hit.normal, true);
                    break;
                }
            }
        }
    }

    public partial class BullseyeSearch
    {
        public enum SortMode { None, Distance, Angle, DistanceAndAngle }

        struct Candidate
        {
            public HurtBox hurtBox;
            public Vector3 position;
            public float distanceSqr;
            public float dot;
        }

        public TeamMask teamMaskFilter = TeamMask.allButNeutral;
        public bool filterByLoS = true;
        public bool filterByDistinctEntity;
        public Vector3 searchOrigin;
        public Vector3 searchDirection;
        public float minDistanceFilter;
        public float maxDistanceFilter = float.PositiveInfinity;
        public float maxAngleFilter = 180f;
        public SortMode sortMode = SortMode.Distance;
        List<Candidate> candidates = new List<Candidate>();

        public void RefreshCandidates()
        {
            candidates = new List<Candidate>();
            Vector3 dir = searchDirection.sqrMagnitude > 1e-8f ? searchDirection.normalized : Vector3.zero;
            float minDot = Mathf.Cos(Mathf.Clamp(maxAngleFilter, 0f, 180f) * Mathf.Deg2Rad);
            float minSqr = minDistanceFilter * minDistanceFilter;
            float maxSqr = maxDistanceFilter * maxDistanceFilter;
            foreach (HurtBox hb in Object.FindObjectsOfType<HurtBox>())
            {
                if (!hb.isBullseye || !hb.healthComponent || !hb.healthComponent.alive) continue;
                if (!teamMaskFilter.HasTeam(CombatUtil.TeamOf(hb.healthComponent))) continue;
                Vector3 p = CombatUtil.PositionOf(hb);
                Vector3 to = p - searchOrigin;
                float d2 = to.sqrMagnitude;
                if (d2 < minSqr || d2 > maxSqr) continue;
                float dot = dir == Vector3.zero || d2 < 1e-8f ? 1f : Vector3.Dot(dir, to / Mathf.Sqrt(d2));
                if (dot < minDot) continue;
                candidates.Add(new Candidate { hurtBox = hb, position = p, distanceSqr = d2, dot = dot });
            }
            if (filterByDistinctEntity)
                candidates = candidates.GroupBy(c => c.hurtBox.healthComponent).Select(g => g.OrderBy(c => c.distanceSqr).First()).ToList();
            switch (sortMode)
            {
                case SortMode.Distance: candidates = candidates.OrderBy(c => c.distanceSqr).ToList(); break;
                case SortMode.Angle: candidates = candidates.OrderByDescending(c => c.dot).ToList(); break;
                case SortMode.DistanceAndAngle: candidates = candidates.OrderBy(c => Mathf.Sqrt(c.distanceSqr) * (2f - c.dot)).ToList(); break;
            }
        }

        public void FilterOutGameObject(GameObject gameObject)
        {
            candidates.RemoveAll(c => c.hurtBox.healthComponent.gameObject == gameObject);
        }

        public IEnumerable<HurtBox> GetResults()
        {
            foreach (Candidate c in candidates)
            {
                if (!c.hurtBox) continue;
                if (filterByLoS && Physics.Linecast(searchOrigin, c.position, LayerIndex.world.mask)) continue;
                yield return c.hurtBox;
            }
        }
    }
}
