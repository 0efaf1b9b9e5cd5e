// Stand-in for Risk of Rain 2 (RoR2.Projectile: firing, flight, impacts, explosions, ghosts), written for this project from its callers.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public partial class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public partial class ApplyTorqueOnStart : MonoBehaviour
    {
        public Vector3 localTorque;
        public bool randomize;

        void Start()
        {
            Rigidbody rb = GetComponent<Rigidbody>();
            if (!rb) return;
            Vector3 t = randomize ? new Vector3(Random.Range(-1f, 1f) * localTorque.x, Random.Range(-1f, 1f) * localTorque.y, Random.Range(-1f, 1f) * localTorque.z) : localTorque;
            rb.angularVelocity = transform.TransformDirection(t);
        }
    }
}

namespace RoR2.Orbs
{
    public partial class OrbManager
    {
    }
}

namespace RoR2.Projectile
{
    public partial struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public DamageTypeCombo? damageTypeOverride;
        float _speedOverride;
        float _fuseOverride;
        public bool useSpeedOverride { get; private set; }
        public bool useFuseOverride { get; private set; }
        public float speedOverride { get => _speedOverride; set { useSpeedOverride = true; _speedOverride = value; } }
        public float fuseOverride { get => _fuseOverride; set { useFuseOverride = true; _fuseOverride = value; } }
    }

    public partial class ProjectileManager
    {
        /// <summary>
        /// A plain object created on first use in this stub, whereas the game's ProjectileManager
        /// is a scene component.
        /// </summary>
        public static ProjectileManager instance { get; } = new ProjectileManager();

        /// <summary>
        /// The prefab is instantiated locally on any machine and the info is applied at once,
        /// whereas the game routes a client's firing through the server and spawns the projectile
        /// over the network.
        /// </summary>
        public GameObject FireProjectile(FireProjectileInfo info)
        {
            if (!info.projectilePrefab) return null;
            GameObject go = Object.Instantiate(info.projectilePrefab, info.position, info.rotation);
            ProjectileController pc = go.GetComponent<ProjectileController>();
            if (pc)
            {
                pc.owner = info.owner;
                pc.procChainMask = info.procChainMask;
                pc.teamFilter.teamIndex = CombatUtil.TeamOf(info.owner);
            }
            ProjectileDamage pd = go.GetComponent<ProjectileDamage>();
            if (pd)
            {
                pd.damage = info.damage;
                pd.force = info.force;
                pd.crit = info.crit;
                pd.damageColorIndex = info.damageColorIndex;
                if (info.damageTypeOverride.HasValue) pd.damageType = info.damageTypeOverride.Value;
            }
            if (info.useSpeedOverride)
                foreach (ProjectileSimple ps in go.GetComponents<ProjectileSimple>()) ps.desiredForwardSpeed = info.speedOverride;
            if (info.useFuseOverride)
                foreach (ProjectileImpactExplosion pie in go.GetComponents<ProjectileImpactExplosion>()) pie.lifetime = info.fuseOverride;
            return go;
        }
    }

    public partial struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact;
        public Vector3 estimatedImpactNormal;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    public partial class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
        public GameObject ghostPrefab;
        public ProjectileGhostController ghost;
        public string startSound;
        public float procCoefficient = 1f;
        public ProcChainMask procChainMask;
        public bool isPrediction;
        public TeamFilter teamFilter;
        Vector3 lastPosition;
        HashSet<Collider> impacted;

        void Awake()
        {
            teamFilter = GetComponent<TeamFilter>();
            if (!teamFilter) teamFilter = gameObject.AddComponent<TeamFilter>();
            impacted = new HashSet<Collider>();
        }

        void Start()
        {
            lastPosition = transform.position;
            if (!string.IsNullOrEmpty(startSound)) Util.PlaySound(startSound, gameObject);
            if (!ghostPrefab) return;
            GameObject g = Object.Instantiate(ghostPrefab, transform.position, transform.rotation);
            ghost = g.GetComponent<ProjectileGhostController>();
            if (!ghost) ghost = g.AddComponent<ProjectileGhostController>();
            ghost.authorityTransform = transform;
        }

        /// <summary>
        /// Impacts come from a sphere sweep along the path travelled since the last step, not from
        /// physics collision callbacks as in the game, and only the first accepted hit in each step
        /// is reported.
        /// </summary>
        void FixedUpdate()
        {
            Vector3 pos = transform.position;
            Rigidbody rb = GetComponent<Rigidbody>();
            Vector3 vel = rb ? rb.velocity : Vector3.zero;
            Vector3 delta = pos - lastPosition;
            Vector3 dir = delta.sqrMagnitude > 1e-8f ? delta.normalized : vel.sqrMagnitude > 1e-8f ? vel.normalized : transform.forward;
            float dist = Mathf.Max(delta.magnitude, vel.magnitude * Time.fixedDeltaTime);
            Vector3 from = lastPosition;
            lastPosition = pos;
            if (dist <= 0f) return;
            SphereCollider sc = GetComponent<SphereCollider>();
            float radius = sc ? sc.radius * Mathf.Max(transform.lossyScale.x, 0.01f) : 0.1f;
            foreach (RaycastHit hit in Physics.SphereCastAll(from, radius, dir, dist, LayerIndex.world.mask | LayerIndex.entityPrecise.mask).OrderBy(h => h.distance))
            {
                Collider c = hit.collider;
                if (!c || impacted.Contains(c) || c.transform.IsChildOf(transform)) continue;
                HurtBox hb = CombatUtil.HurtBoxOf(c);
                if (hb)
                {
                    if (!CombatUtil.ShouldHit(hb.healthComponent, owner, teamFilter.teamIndex, AttackerFiltering.NeverHitSelf)) continue;
                }
                else if (c.isTrigger || c.GetComponentInParent<CharacterBody>() || c.GetComponentInParent<ProjectileController>()) continue;
                impacted.Add(c);
                Vector3 point = hit.distance > 0f ? hit.point : from;
                transform.position = from + dir * hit.distance;
                ProjectileImpactInfo info = new ProjectileImpactInfo { collider = c, estimatedPointOfImpact = point, estimatedImpactNormal = hit.normal };
                foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
                    if (mb is IProjectileImpactBehavior ib && mb.enabled) ib.OnProjectileImpact(info);
                return;
            }
        }
    }

    public partial class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    public partial class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed;
        public float lifetime = 5f;
        public bool updateAfterFiring;
        float stopwatch;

        void Start()
        {
            stopwatch = 0f;
            SetForwardSpeed();
        }

        void FixedUpdate()
        {
            if (updateAfterFiring) SetForwardSpeed();
            Rigidbody rb = GetComponent<Rigidbody>();
            if (!rb || rb.isKinematic) transform.position += transform.forward * desiredForwardSpeed * Time.fixedDeltaTime;
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch > lifetime) Destroy(gameObject);
        }

        void SetForwardSpeed()
        {
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb && !rb.isKinematic) rb.velocity = transform.forward * desiredForwardSpeed;
        }
    }

    public partial class ProjectileExplosion : MonoBehaviour
    {
        public float blastRadius;
        public float blastDamageCoefficient = 1f;
        public float blastProcCoefficient = 1f;
        public AttackerFiltering blastAttackerFiltering = AttackerFiltering.NeverHitSelf;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public Vector3 bonusBlastForce;
        public GameObject explosionEffect;
        public bool alive = true;

        public void Detonate()
        {
            alive = false;
            ProjectileController pc = GetComponent<ProjectileController>();
            ProjectileDamage pd = GetComponent<ProjectileDamage>();
            Vector3 pos = transform.position;
            if (explosionEffect) EffectManager.SpawnEffect(explosionEffect, new EffectData { origin = pos, scale = blastRadius }, true);
            OnDetonate(pos);
            if (NetworkServer.active && blastRadius > 0f)
            {
                new BlastAttack
                {
                    attacker = pc ? pc.owner : null,
                    inflictor = gameObject,
                    teamIndex = pc ? pc.teamFilter.teamIndex : TeamIndex.None,
                    position = pos,
                    radius = blastRadius,
                    baseDamage = (pd ? pd.damage : 0f) * blastDamageCoefficient,
                    baseForce = pd ? pd.force : 0f,
                    bonusForce = bonusBlastForce,
                    crit = pd && pd.crit,
                    damageType = pd ? pd.damageType : default(DamageTypeCombo),
                    damageColorIndex = pd ? pd.damageColorIndex : default(DamageColorIndex),
                    procCoefficient = blastProcCoefficient * (pc ? pc.procCoefficient : 1f),
                    procChainMask = pc ? pc.procChainMask : default(ProcChainMask),
                    falloffModel = falloffModel,
                    attackerFiltering = blastAttackerFiltering
                }.Fire();
            }
            Destroy(gameObject);
        }

        protected virtual void OnDetonate(Vector3 position) { }
    }

    public partial class ProjectileImpactExplosion : ProjectileExplosion, IProjectileImpactBehavior
    {
        public GameObject impactEffect;
        public NetworkSoundEventDef lifetimeExpiredSound;
        public bool destroyOnEnemy = true;
        public bool destroyOnWorld;
        public bool timerAfterImpact;
        public float lifetime;
        public float lifetimeAfterImpact;
        float stopwatch;
        float stopwatchAfterImpact;
        bool hasImpact;

        void FixedUpdate()
        {
            if (!alive) return;
            stopwatch += Time.fixedDeltaTime;
            if (hasImpact) stopwatchAfterImpact += Time.fixedDeltaTime;
            bool expired = lifetime > 0f && stopwatch >= lifetime;
            if (expired && lifetimeExpiredSound) Util.PlaySound(lifetimeExpiredSound.eventName, gameObject);
            if (expired || (timerAfterImpact && hasImpact && stopwatchAfterImpact >= lifetimeAfterImpact)) Detonate();
        }

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (!alive) return;
            bool enemy = CombatUtil.HurtBoxOf(impactInfo.collider);
            hasImpact = true;
            if ((enemy && destroyOnEnemy) || (!enemy && destroyOnWorld))
            {
                transform.position = impactInfo.estimatedPointOfImpact;
                Detonate();
            }
        }

        protected override void OnDetonate(Vector3 position)
        {
            if (impactEffect) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = position, scale = blastRadius }, true);
        }
    }

    public partial class ProjectileSingleTargetImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        public GameObject impactEffect;
        public bool destroyOnWorld;
        public bool destroyWhenNotAlive = true;
        bool alive = true;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (!alive) return;
            HurtBox hb = CombatUtil.HurtBoxOf(impactInfo.collider);
            if (!hb && !destroyOnWorld) return;
            if (hb)
            {
                ProjectileController pc = GetComponent<ProjectileController>();
                ProjectileDamage pd = GetComponent<ProjectileDamage>();
                if (pd && NetworkServer.active)
                    hb.healthComponent.TakeDamage(new DamageInfo
                    {
                        attacker = pc ? pc.owner : null,
                        inflictor = gameObject,
                        damage = pd.damage,
                        crit = pd.crit,
                        force = transform.forward * pd.force,
                        position = impactInfo.estimatedPointOfImpact,
                        procCoefficient = pc ? pc.procCoefficient : 1f,
                        procChainMask = pc ? pc.procChainMask : default(ProcChainMask),
                        damageType = pd.damageType,
                        damageColorIndex = pd.damageColorIndex
                    });
            }
            alive = false;
            if (impactEffect) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = impactInfo.estimatedPointOfImpact, scale = 1f }, true);
            if (destroyWhenNotAlive || hb) Destroy(gameObject);
        }
    }

    public partial class ProjectileGhostController : MonoBehaviour
    {
        public Transform authorityTransform;
        public Transform predictionTransform;
        public bool inheritScaleFromProjectile;

        void LateUpdate()
        {
            Transform t = authorityTransform ? authorityTransform : predictionTransform;
            if (!t)
            {
                Destroy(gameObject);
                return;
            }
            transform.SetPositionAndRotation(t.position, t.rotation);
            if (inheritScaleFromProjectile) transform.localScale = t.localScale;
        }
    }
}
