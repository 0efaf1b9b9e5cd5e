/*
 * Form-technique visuals and prefabs, built once from the asset bundle: the tailed-beast orb and
 * the Nine-Tails orb with their chakra leak, the Tailed Beast Ball projectile and ghost (its blast
 * radius runs from TbbRadius to TbbRadiusMax by the charge fraction its force carries), eight
 * beast-tinted Rasenshuriken projectiles, the shadow-clone smoke, visual-only puppet copies of the
 * caster, and the local flashes, speed lines, bursts and the dodge vanish.
 */
using NarutoMod.Modules;
using NarutoMod.Survivors.Naruto.Clones;
using NarutoMod.Survivors.Naruto.Components;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using Object = UnityEngine.Object;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    /// <summary>
    /// Init must run once, with the bundle, before any caller reads the static prefabs. Its order
    /// matters: effects load before BuildTbb because the projectile's impact effect is
    /// tbbExplosion, and the tinted barrage reuses the Rasenshuriken prefabs, which must already
    /// exist. A missing bundle or asset leaves the matching field null, and Spawn quietly skips
    /// null effects. The ball projectile is still built, but with an empty ghost. Per-object state
    /// lives in small MonoBehaviours on the spawned objects, and the transmit flag passed to
    /// EffectManager decides whether other peers also see an effect.
    /// </summary>
    internal static class FormFx
    {
        /// <summary>
        /// These stay null until Init has run; smokeEffect and tbbExplosion also stay null when the
        /// bundle lacks their assets.
        /// </summary>
        public static GameObject smokeEffect, tbbProjectile, tbbGhost, tbbExplosion;
        // One tinted Rasenshuriken per tailed beast, for the barrage clones.
        public static readonly GameObject[] beastProjectiles = new GameObject[8];
        /// <summary>
        /// Tinted reads BeastTints[i] for beastProjectiles[i], so both arrays need the same length
        /// of 8.
        /// </summary>
        public static readonly Color[] BeastTints =
        {
            new Color(0.85f, 0.72f, 0.45f), new Color(0.35f, 0.55f, 1.00f), new Color(0.45f, 0.85f, 0.80f), new Color(1.00f, 0.35f, 0.15f),
            new Color(0.95f, 0.95f, 0.95f), new Color(0.70f, 0.95f, 0.45f), new Color(0.50f, 0.90f, 0.30f), new Color(0.60f, 0.35f, 0.75f),
        };
        public static readonly Color FlashYellow = new Color(1f, 0.92f, 0.35f);
        /// <summary>
        /// NineTailsOrb, the leak particles and RedBurst all share this colour.
        /// </summary>
        static readonly Color NineTailsRed = new Color(1f, 0.25f, 0.1f);
        // The orb mesh is this wide at scale 1.
        const float OrbUnit = 0.9f;
        static GameObject orbModel, flashEffect, burstEffect, linesEffect;

        public static void Init(AssetBundle bundle)
        {
            orbModel = bundle ? bundle.LoadAsset<GameObject>("NarutoTailedBeastBall") : null;
            // Each Effect call returns null when the asset is missing, and every later Spawn with
            // that field then does nothing.
            smokeEffect = Effect(bundle, "NarutoCloneSmoke");
            flashEffect = Effect(bundle, "NarutoFlash");
            burstEffect = Effect(bundle, "NarutoChakraBurst");
            linesEffect = Effect(bundle, "NarutoSpeedLines");
            // This must load before BuildTbb, which copies the field into the blast's
            // impactEffect; loading it afterwards would leave the explosion without a visual.
            tbbExplosion = Effect(bundle, "NarutoTbbExplosion");
            // This follows the orbModel load because the ghost is cloned from orbModel.
            BuildTbb();
            // A slot stays null when the Rasenshuriken prefabs were not built before this call.
            for (int i = 0; i < beastProjectiles.Length; i++) beastProjectiles[i] = Tinted(i);
            // The Kurama avatar's art, and its projectiles once the base ones above exist.
            NarutoKuramaAvatar.prefab = bundle ? bundle.LoadAsset<GameObject>("mdlKuramaAvatar") : null;
            NarutoKuramaAvatar.spBodyMaterial = bundle ? bundle.LoadAsset<Material>("matKuramaAvatarSixPaths") : null;
            KuramaHeadFx.prefab = bundle ? bundle.LoadAsset<GameObject>("KuramaHead") : null;
            AvatarProjectiles.Init();
        }

        // An effect prefab from the bundle, scaled by EffectData.scale and registered; null when absent.
        static GameObject Effect(AssetBundle bundle, string name)
        {
            var src = bundle ? bundle.LoadAsset<GameObject>(name) : null;
            if (!src) return null;
            // The clone is not registered as a network object; it reaches peers only through
            // EffectManager.
            var fx = PrefabAPI.InstantiateClone(src, name, false);
            (fx.GetComponent<EffectComponent>() ?? fx.AddComponent<EffectComponent>()).applyScale = true;
            if (!fx.GetComponent<VFXAttributes>()) fx.AddComponent<VFXAttributes>();
            // Each spawned instance removes itself after 2 s.
            fx.AddComponent<DestroyOnTimer>().duration = 2f;
            Content.CreateAndAddEffectDef(fx);
            return fx;
        }

        static void BuildTbb()
        {
            // Without the bundle's orb, the ghost is an empty object, so the ball flies unseen but
            // still explodes.
            tbbGhost = PrefabAPI.InstantiateClone(orbModel ? orbModel : new GameObject("TbbBall"), "NarutoTbbGhost", false);
            tbbGhost.AddComponent<ProjectileGhostController>();
            tbbGhost.AddComponent<TbbGhostSize>();
            tbbProjectile = Asset.CloneProjectilePrefab("CommandoGrenadeProjectile", "NarutoTbbProjectile");
            var rb = tbbProjectile.GetComponent<Rigidbody>();
            // With gravity off and the torque component removed, the ball flies straight without
            // tumbling.
            if (rb) rb.useGravity = false;
            var torque = tbbProjectile.GetComponent<ApplyTorqueOnStart>();
            if (torque) Object.DestroyImmediate(torque);
            var blast = tbbProjectile.GetComponent<ProjectileImpactExplosion>() ?? tbbProjectile.AddComponent<ProjectileImpactExplosion>();
            // With coefficient 1 and no falloff, every target inside the radius takes the full
            // damage regardless of distance.
            blast.blastDamageCoefficient = 1f;
            blast.falloffModel = BlastAttack.FalloffModel.None;
            // The ball bursts on its first enemy or world contact; a miss bursts when its 6 s
            // lifetime ends.
            blast.destroyOnEnemy = true;
            blast.destroyOnWorld = true;
            blast.lifetime = 6f;
            blast.timerAfterImpact = false;
            blast.impactEffect = tbbExplosion;
            var controller = tbbProjectile.GetComponent<ProjectileController>();
            controller.ghostPrefab = tbbGhost;
            controller.startSound = "";
            NarutoAssets.ClearGhostAddress(controller);
            // The radius is set by TbbProjectile on Start, not here, because it depends on the
            // charge each shot carries.
            tbbProjectile.AddComponent<TbbProjectile>();
            Content.AddProjectilePrefab(tbbProjectile);
        }

        static GameObject Tinted(int i)
        {
            // This returns null, leaving that beast's slot empty, when either Rasenshuriken prefab
            // is missing.
            if (!RasenshurikenVisuals.projectilePrefab || !RasenshurikenVisuals.ghostPrefab) return null;
            var ghost = PrefabAPI.InstantiateClone(RasenshurikenVisuals.ghostPrefab, "NarutoBeastRasenshurikenGhost" + i, false);
            // The true argument includes inactive children, so every spinning piece takes the
            // beast's tint.
            foreach (var spin in ghost.GetComponentsInChildren<ChakraModelSpin>(true)) spin.tint = BeastTints[i];
            // The projectile clone is network-registered, unlike the ghost, which exists only on
            // each client.
            var p = PrefabAPI.InstantiateClone(RasenshurikenVisuals.projectilePrefab, "NarutoBeastRasenshuriken" + i, true);
            var controller = p.GetComponent<ProjectileController>();
            // Only the clone's controller points at the tinted ghost; the base Rasenshuriken keeps
            // its own.
            if (controller) controller.ghostPrefab = ghost;
            Content.AddProjectilePrefab(p);
            return p;
        }

        /// <summary>
        /// The tailed-beast ball in a wrapper: the ball is child 0 (0.9 m across at scale 1), then the
        /// Halo, GatherWhite and GatherBlack particles (gathering only while charging) and a light.
        /// </summary>
        public static GameObject TailedBeastOrb(Transform parent, bool gathering)
        {
            var wrapper = new GameObject("TailedBeastOrb");
            // SetParent with false puts the wrapper at the parent's origin.
            if (parent) wrapper.transform.SetParent(parent, false);
            var ball = orbModel ? Object.Instantiate(orbModel, wrapper.transform, false) : new GameObject("Ball");
            // This re-parent matters for the fallback "Ball", which was created at the scene root;
            // for the instantiated model it changes nothing.
            ball.transform.SetParent(wrapper.transform, false);
            ball.AddComponent<ChakraModelSpin>().tint = new Color(0.25f, 0.15f, 0.35f);
            Particles(wrapper.transform, "Halo", new Color(0.6f, 0.4f, 1f), 30f);
            var white = Particles(wrapper.transform, "GatherWhite", Color.white, 60f);
            var black = Particles(wrapper.transform, "GatherBlack", new Color(0.1f, 0.05f, 0.15f), 60f);
            // The two gather particle systems stay in the hierarchy, only inactive, when not
            // charging.
            if (!gathering) { white.gameObject.SetActive(false); black.gameObject.SetActive(false); }
            var light = new GameObject("Light").AddComponent<Light>();
            light.transform.SetParent(wrapper.transform, false);
            light.color = new Color(0.6f, 0.4f, 1f);
            light.range = 6f;
            light.intensity = 2f;
            return wrapper;
        }

        /// <summary>A red Rasengan in the hand, the same wrapper as RasenganVisuals.SpawnOrb, with a chakra leak.</summary>
        public static GameObject NineTailsOrb(Transform hand)
        {
            var orb = RasenganVisuals.SpawnOrb(hand);
            if (!orb) return null;
            foreach (var spin in orb.GetComponentsInChildren<ChakraModelSpin>(true)) spin.tint = NineTailsRed;
            // A strength of 0.35 gives 40 × 0.35 = 14 leak particles per second.
            LeakFx.SetOn(orb, 0.35f);
            return orb;
        }

        static ParticleSystem Particles(Transform parent, string name, Color color, float rate)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            var ps = go.AddComponent<ParticleSystem>();
            var main = ps.main;
            main.startColor = color;
            // Local simulation keeps the particles moving with the orb instead of trailing behind
            // in world space.
            main.simulationSpace = ParticleSystemSimulationSpace.Local;
            var emission = ps.emission;
            emission.rateOverTime = rate;
            ps.Play();
            return ps;
        }

        /// <summary>Chakra leaking off an orb; SetOn is called every tick with the current strength.</summary>
        public class LeakFx : MonoBehaviour
        {
            ParticleSystem leak;
            public float strength;

            public static void SetOn(GameObject orb, float strength)
            {
                if (!orb) return;
                // Repeat calls reuse the same component and particle system, so calling SetOn
                // every tick only changes the rate.
                var fx = orb.GetComponent<LeakFx>() ?? orb.AddComponent<LeakFx>();
                fx.strength = strength;
                if (!fx.leak) fx.leak = Particles(orb.transform, "Leak", NineTailsRed, 0f);
                var emission = fx.leak.emission;
                // The rate is 40 × strength; for example, 0.5 gives 20 per second, and 0 stops new
                // particles.
                emission.rateOverTime = 40f * strength;
            }
        }

        static void Spawn(GameObject effect, Vector3 at, Quaternion rotation, float scale, Color color, bool transmit)
        {
            // transmit=true also sends the effect to other peers; false plays it on this machine
            // only.
            if (effect) EffectManager.SpawnEffect(effect, new EffectData { origin = at, rotation = rotation, scale = scale, color = color }, transmit);
        }

        /// <summary>
        /// The burst's scale equals the radius, and unlike ChakraBurst it is sent to every peer.
        /// </summary>
        public static void RedBurst(Vector3 pos, float radius) => Spawn(burstEffect, pos, Quaternion.identity, radius, NineTailsRed, true);

        // Local: every peer plays its own.
        public static void ChakraBurst(CharacterBody body, Color color)
        {
            // A body radius of 1 gives a burst of scale 3.
            if (body) Spawn(burstEffect, body.corePosition, Quaternion.identity, body.radius * 3f, color, false);
        }

        public static void Flash(Vector3 at, Color color, float scale, bool transmit, Vector3? from)
        {
            Spawn(flashEffect, at, Quaternion.identity, scale, color, transmit);
            // Given a start point, speed lines are also drawn from there to the flash.
            if (from.HasValue) SpeedLines(from.Value, at, at - from.Value);
        }

        public static void SpeedLines(Vector3 from, Vector3 to, Vector3 dir)
            => Spawn(linesEffect, (from + to) * 0.5f, Util.QuaternionSafeLookRotation(dir), Vector3.Distance(from, to), Color.white, false);

        /// <summary>Hides a body's model for a while, after a delay (local).</summary>
        public class Vanish : MonoBehaviour
        {
            CharacterModel model;
            float start, end;
            bool hidden;

            public static void For(CharacterBody body, float delay, float duration)
            {
                var model = body && body.modelLocator && body.modelLocator.modelTransform ? body.modelLocator.modelTransform.GetComponent<CharacterModel>() : null;
                if (!model) return;
                // A second call on the same model reuses the component and replaces its window
                // instead of stacking. For example, delay 0.2 and duration 1 at time 10 hide the
                // model from 10.2 to 11.2.
                var v = model.GetComponent<Vanish>() ?? model.gameObject.AddComponent<Vanish>();
                v.model = model;
                v.start = Time.time + delay;
                v.end = v.start + duration;
            }

            void Update()
            {
                bool want = Time.time >= start && Time.time < end;
                // invisibilityCount changes only when the wanted state flips, so one Vanish adds
                // at most 1 to it.
                if (want != hidden) { hidden = want; model.invisibilityCount += want ? 1 : -1; }
                if (Time.time >= end) Destroy(this);
            }

            /// <summary>
            /// If the component goes away mid-hide, the count it added is given back.
            /// </summary>
            void OnDestroy() { if (hidden && model) model.invisibilityCount--; }
        }

        /// <summary>A visual-only copy of the caster's model, posed by the technique states.</summary>
        public class Puppet : MonoBehaviour
        {
            // When set, the puppet copies this animator's pose every frame.
            public Animator mirror;
            Animator animator;
            ChildLocator locator;

            public void Pose(string layer, string state, float fade)
            {
                int i = animator ? animator.GetLayerIndex(layer) : -1;
                // An unknown layer name gives -1, and then nothing plays; fade is in seconds.
                if (i >= 0) animator.CrossFadeInFixedTime(state, fade, i);
            }

            public Transform Child(string name) => locator ? locator.FindChild(name) : null;

            public void Dispel()
            {
                Smoke(transform.position);
                Destroy(gameObject);
            }

            /// <summary>
            /// While mirror is set, this per-frame copy of each layer's current state and time
            /// overrides any Pose call.
            /// </summary>
            void LateUpdate()
            {
                if (!mirror || !animator) return;
                for (int l = 0; l < mirror.layerCount; l++)
                {
                    var s = mirror.GetCurrentAnimatorStateInfo(l);
                    animator.Play(s.fullPathHash, l, s.normalizedTime);
                }
            }

            /// <summary>
            /// SpawnPuppet calls this right after adding the component; without it, Pose and Child
            /// find nothing.
            /// </summary>
            internal void Setup() { animator = GetComponentInChildren<Animator>(); locator = GetComponentInChildren<ChildLocator>(); }
        }

        static void Smoke(Vector3 at) => SurvivorFramework.Effects.VanillaEffects.Spawn(NarutoClones.Smoke(), at + Vector3.up * 0.6f, 1f, false);

        /// <summary>A puppet of the owner's model at pos facing forward; grounded unless airborne.</summary>
        public static Puppet SpawnPuppet(CharacterBody owner, Vector3 pos, Vector3 forward, bool airborne)
        {
            var src = owner && owner.modelLocator ? owner.modelLocator.modelTransform : null;
            if (!src) return null;
            // The ray starts 2 m above pos and runs 6 m down through world geometry only. Ground
            // up to 4 m below pos therefore snaps the puppet onto it, while anything lower leaves
            // pos unchanged.
            if (!airborne && Physics.Raycast(pos + Vector3.up * 2f, Vector3.down, out RaycastHit hit, 6f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                pos = hit.point;
            // Flattening forward keeps the copy upright.
            forward.y = 0f;
            var copy = Object.Instantiate(src.gameObject, pos, Util.QuaternionSafeLookRotation(forward));
            NarutoDisguise.StripCopy(copy);
            var puppet = copy.AddComponent<Puppet>();
            puppet.Setup();
            Smoke(pos);
            return puppet;
        }

        // On the Tailed Beast Ball: the blast radius from the charge fraction in ProjectileDamage.force.
        public class TbbProjectile : MonoBehaviour
        {
            public float sizeMult = 1f;

            void Start()
            {
                var damage = GetComponent<ProjectileDamage>();
                var blast = GetComponent<ProjectileImpactExplosion>();
                // The force field carries the charge, clamped to 0–1; a missing ProjectileDamage
                // gives the minimum radius. For example, with settings of 8 and 16, a force of 0.5
                // gives 12 × sizeMult. sizeMult must be set before Start runs.
                float frac = damage ? Mathf.Clamp01(damage.force) : 0f;
                if (blast) blast.blastRadius = Mathf.Lerp(NarutoTuning.TbbRadius.Value, NarutoTuning.TbbRadiusMax.Value, frac) * sizeMult;
            }
        }

        // On the ball's ghost: full-charge diameter times sizeMult.
        public class TbbGhostSize : MonoBehaviour
        {
            public float sizeMult = 1f;

            /// <summary>
            /// The scale ignores charge; for example, a diameter setting of 4.5 gives 4.5 / 0.9 =
            /// 5× scale when sizeMult is 1.
            /// </summary>
            void Start() { transform.localScale = Vector3.one * (NarutoTuning.TbbDiameter.Value / OrbUnit * sizeMult); }
        }
    }
}
