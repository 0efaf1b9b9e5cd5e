/*
 * Builds the chakra-sphere visuals and the thrown-ball skill that uses them. RasenganVisuals loads
 * its prefabs once, from an asset bundle or from vanilla effects as a fallback. It spawns a held
 * orb under a hand, resizes it, spawns impact and whirlwind effects and makes target indicators,
 * and its nested components move the orb every LateUpdate. RasenganWhirlFx animates the whirlwind
 * built in BuildWhirlwind, finding its parts by the child names given there. RasenshurikenCharge
 * grows a held ball while the key is down and fires a projectile whose force field carries the
 * charge fraction, which RasenshurikenProjectile reads back in Burst to size the blast radius.
 */
using System.Collections.Generic;
using R2API;
using RoR2;
using RoR2.Projectile;
using SurvivorFramework.Effects;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    // Chakra-sphere visuals: the held orb (custom model, or a vanilla ghost as fallback),
    // the impact effect and the blast whirlwind.
    internal static class RasenganVisuals
    {
        /// <summary>
        /// Holds either the bundle model or a vanilla ghost prefab, and every SpawnOrb instantiates
        /// from it.
        /// </summary>
        private static GameObject orbPrefab;
        private static GameObject impactPrefab;
        private static GameObject indicatorPrefab;
        /// <summary>
        /// Set before anything is loaded, so Load runs once even if some assets fail to load. If
        /// any entry point calls Load before Init, the bundle is still null and the custom assets
        /// are never picked up.
        /// </summary>
        private static bool loaded;
        /// <summary>
        /// True only when the bundle model was found; SpawnOrb uses it to choose between the
        /// authored scale and offset and the bounds-based fallback.
        /// </summary>
        private static bool customOrb;
        // Every orb is built to this scale.
        public const float BaseOrbScale = 0.32f;

        private static AssetBundle bundle;
        private static GameObject whirlPrefab;

        /// <summary>
        /// Init must run before any other entry point for the bundle to be used, since Load does
        /// nothing after its first call.
        /// </summary>
        public static void Init(AssetBundle b) { bundle = b; Load(); }
        private static void Load()
        {
            if (loaded) return;
            loaded = true;
            orbPrefab = bundle ? bundle.LoadAsset<GameObject>("NarutoRasenganModel") : null;
            customOrb = orbPrefab;
            if (!orbPrefab)
                orbPrefab = VanillaEffects.Find("Rasengan orb", "Prefabs/ProjectileGhosts/MageLightningBombGhost",
                    "Prefabs/ProjectileGhosts/ElectricWormSeekerGhost");
            var impact = VanillaEffects.Find("Rasengan impact",
                "Prefabs/Effects/ImpactEffects/LightningStrikeImpact", "Prefabs/Effects/MageLightningBombExplosion",
                "Prefabs/Effects/ImpactEffects/ExplosionVFX");
            if (impact)
            {
                // The clone, not the shared vanilla prefab, receives the scale and particle
                // changes below.
                impactPrefab = PrefabAPI.InstantiateClone(impact, "NarutoRasenganImpact", false);
                var ec = impactPrefab.GetComponent<EffectComponent>();
                // With applyScale on, the scale in the effect data sizes each spawned instance.
                if (ec) ec.applyScale = true;
                // Particles follow the hierarchy scale so the effect's scale applies to them.
                foreach (var ps in impactPrefab.GetComponentsInChildren<ParticleSystem>(true))
                {
                    var main = ps.main;
                    main.scalingMode = ParticleSystemScalingMode.Hierarchy;
                }
                // Registers the clone as an effect so EffectManager can spawn it by prefab.
                NarutoMod.Modules.Content.CreateAndAddEffectDef(impactPrefab);
            }
            // Built after the impact prefab; Impact prefers the whirlwind whenever it exists and
            // uses the impact prefab only otherwise.
            BuildWhirlwind();
            // May stay null if neither path resolves, and MakeIndicator then returns null.
            indicatorPrefab = VanillaEffects.Find("Rasengan target indicator",
                "Prefabs/HuntressTrackingIndicator", "Prefabs/EngiMissileTrackingIndicator");
        }

        // Orb in a wrapper under the hand: ghost controllers and scale curves removed so
        // nothing moves or shrinks it, lifted off the palm by OffPalm.
        public static GameObject SpawnOrb(Transform hand)
        {
            Load();
            // Returns null rather than throwing when there is nothing to show or nowhere to attach
            // it.
            if (!orbPrefab || !hand) return null;
            // Each part of the orb is moved by a different object. SetSize and the hold components
            // act on the wrapper, while OffPalm moves the model inside it, so these two never
            // fight over one transform.
            var wrapper = new GameObject("RasenganOrb");
            wrapper.transform.SetParent(hand, false);
            var model = Object.Instantiate(orbPrefab, wrapper.transform, false);
            model.transform.localPosition = Vector3.zero;
            foreach (var ghost in model.GetComponentsInChildren<ProjectileGhostController>())
                Object.Destroy(ghost);
            foreach (var curve in model.GetComponentsInChildren<ObjectScaleCurve>())
                Object.Destroy(curve);
            // The custom model keeps 90% of its authored scale. The vanilla fallback is reset to
            // unit scale, and the wrapper then sets the final size.
            model.transform.localScale = customOrb ? orbPrefab.transform.localScale * 0.9f : Vector3.one;
            if (customOrb)
            {
                model.AddComponent<ChakraModelSpin>().brightness = 0.6f;
                // Raised so the orb hangs just above the palm.
                model.transform.localPosition = Vector3.up * 0.486f;
                // The distance equals the lift set on the line above, so OffPalm keeps the orb at
                // the same height above the palm while it changes direction.
                model.AddComponent<OffPalm>().distance = 0.486f;
                SetSize(wrapper, 1f);
                return wrapper;
            }
            // For the fallback model, the smallest mesh half-size found is used as the lift, so
            // the orb rests on the palm instead of sinking into it.
            var half = float.MaxValue;
            foreach (var r in model.GetComponentsInChildren<Renderer>())
            {
                if (!(r is MeshRenderer || r is SkinnedMeshRenderer)) continue;
                // Dividing the bounds' half-diagonal by √3 (1.732) gives the half-edge of a cube.
                // Dividing by the hand's scale turns that into local units; the wrapper is still
                // at unit scale here, because SetSize runs later. Example: extents (0.5, 0.5, 0.5)
                // have magnitude 0.866, giving 0.5, and a hand scaled 2 makes that 0.25.
                var e = r.bounds.extents.magnitude / 1.732f / Mathf.Max(0.0001f, hand.lossyScale.x);
                // Near-zero bounds are skipped so an empty renderer can't pull the lift down to
                // nothing.
                if (e > 0.001f) half = Mathf.Min(half, e);
            }
            // If no usable mesh renderer is found, the lift defaults to 0.5.
            if (half == float.MaxValue) half = 0.5f;
            model.transform.localPosition = Vector3.up * half;
            model.AddComponent<OffPalm>().distance = half;
            SetSize(wrapper, 1f);
            return wrapper;
        }

        public static void SetSize(GameObject wrapper, float size)
        {
            // Example: size 1 gives a scale of 0.32 and size 2 gives 0.64.
            if (wrapper) wrapper.transform.localScale = Vector3.one * (BaseOrbScale * size);
        }

        public static void Impact(Vector3 position, float radius)
        { Impact(position, radius, Vector3.up); }

        // The whirlwind is turned to face the given direction; data.scale drives its size.
        public static void Impact(Vector3 position, float radius, Vector3 direction)
        {
            Load();
            // A near-zero direction would give a bad normalization, so it falls back to no
            // rotation.
            var rot = direction.sqrMagnitude > 0.0001f
                ? Quaternion.FromToRotation(Vector3.up, direction.normalized) : Quaternion.identity;
            if (whirlPrefab)
            {
                // The radius travels as the effect scale, and RasenganWhirlFx copies it onto the
                // root's local scale.
                EffectManager.SpawnEffect(whirlPrefab, new EffectData { origin = position, scale = radius, rotation = rot }, true);
                return;
            }
            // Without a whirlwind, the impact prefab is spawned instead, at a third of the radius.
            VanillaEffects.Spawn(impactPrefab, position, radius / 3f, true);
        }

        // Whirlwind = the orb model + 4 ring bands (disc and inner ball stripped) + a wind
        // sphere, each spinning; RasenganWhirlFx animates and removes it.
        private static void BuildWhirlwind()
        {
            var ring = bundle ? bundle.LoadAsset<GameObject>("NarutoRasenshuriken") : null;
            var ball = bundle ? bundle.LoadAsset<GameObject>("NarutoRasenganModel") : null;
            var windMat = bundle ? bundle.LoadAsset<Material>("matNarutoWind") : null;
            // The ring and ball models are both required; the wind material is optional and only
            // adds the sphere.
            if (!ring || !ball) return;
            var root = new GameObject("NarutoRasenganBlast");
            // The template is inactive, so its Awake and Update never run. Without this,
            // RasenganWhirlFx would animate and destroy the template itself.
            root.SetActive(false);
            var ec = root.AddComponent<EffectComponent>();
            ec.applyScale = true;
            ec.soundName = "Play_commando_M2_grenade_explo";
            var vfx = root.AddComponent<VFXAttributes>();
            vfx.vfxPriority = VFXAttributes.VFXPriority.High;
            vfx.vfxIntensity = VFXAttributes.VFXIntensity.Medium;
            // RasenganWhirlFx finds the parts by the names set below ("Ball", "Ring0" to "Ring3",
            // "Sphere"), so a renamed child would no longer be animated.
            root.AddComponent<RasenganWhirlFx>();
            var chargeball = Object.Instantiate(ball, root.transform, false);
            chargeball.name = "Ball";
            var ballSpin = chargeball.AddComponent<ChakraModelSpin>();
            ballSpin.glow = false;
            ballSpin.speedMult = 2.5f;
            ballSpin.brightness = 0.8f;
            for (int i = 0; i < 4; i++)
            {
                var r = Object.Instantiate(ring, root.transform, false);
                r.name = "Ring" + i;
                var disc = r.transform.Find("Disc");
                // DestroyImmediate is needed here because a deferred Destroy would take effect
                // only after the InstantiateClone below, and the clone would still contain the
                // disc and inner ball.
                if (disc) Object.DestroyImmediate(disc.gameObject);
                var rasengan = r.transform.Find("Rasengan");
                if (rasengan) Object.DestroyImmediate(rasengan.gameObject);
                // The rings are yawed 0, 47, 94 and 141 degrees apart. Their random tilt of up to
                // ±12 degrees is picked once at build time, so every spawned blast shares the same
                // tilts.
                r.transform.localRotation = Quaternion.Euler(Random.Range(-12f, 12f), i * 47f, Random.Range(-12f, 12f));
                var rs = r.AddComponent<ChakraModelSpin>();
                rs.glow = false;
                // Ring spin speeds are 2.2, 2.6, 3.0 and 3.4.
                rs.speedMult = 2.2f + 0.4f * i;
                rs.opacity = 0.75f;
            }
            // Wind sphere: a sphere mesh with the wind material and a WindSpinner.
            if (windMat)
            {
                // The primitive is used only for its mesh. A new object takes the shared mesh,
                // which leaves behind the collider that CreatePrimitive adds, and the primitive is
                // then destroyed.
                var primitive = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                var sphere = new GameObject("Sphere");
                sphere.transform.SetParent(root.transform, false);
                sphere.AddComponent<MeshFilter>().sharedMesh = primitive.GetComponent<MeshFilter>().sharedMesh;
                Object.Destroy(primitive);
                var wr = sphere.AddComponent<MeshRenderer>();
                wr.sharedMaterial = windMat;
                wr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                var ws = sphere.AddComponent<WindSpinner>();
                ws.speed = 900f;
                ws.intensity = 0.8f;
                ws.fresnel = 1f;
                ws.bands = 1f;
            }
            // The clone becomes the registered effect and is switched on, so the instances spawned
            // from it run RasenganWhirlFx. The inactive template is then discarded.
            whirlPrefab = PrefabAPI.InstantiateClone(root, "NarutoRasenganBlast", false);
            whirlPrefab.SetActive(true);
            Object.Destroy(root);
            NarutoMod.Modules.Content.CreateAndAddEffectDef(whirlPrefab);
        }

        public static Indicator MakeIndicator(GameObject owner)
        {
            Load();
            return indicatorPrefab ? new Indicator(owner, indicatorPrefab) : null;
        }

        // Keeps the orb on the palm side: the palm normal is bent away from the arm's
        // extension when it points back along it.
        public class OffPalm : MonoBehaviour
        {
            public float distance;
            /// <summary>
            /// This assumes the parent chain wrapper → hand → forearm → shoulder link, and it
            /// returns early if the chain is shorter. It runs in LateUpdate, after animation has
            /// posed the hand for the frame.
            /// </summary>
            void LateUpdate()
            {
                var wrapper = transform.parent;
                var hand = wrapper ? wrapper.parent : null;
                var forearm = hand ? hand.parent : null;
                var shoulderLink = forearm ? forearm.parent : null;
                if (!wrapper || !shoulderLink) return;
                var palmNormal = hand.up;
                var extension = forearm.position - shoulderLink.position;
                // If the forearm sits on the shoulder link, there is no arm direction, so the last
                // position is kept.
                if (extension.sqrMagnitude < 1e-8f) return;
                extension.Normalize();
                var t = Vector3.Dot(palmNormal, extension);
                // When the palm normal points back toward the shoulder (t < 0), 1.25 times its
                // backward part is removed, which leaves it leaning slightly forward. Example:
                // extension (0, 0, 1) and normal (0, 0.6, −0.8) give t = −0.8, and (0, 0.6, 0.2)
                // normalizes to about (0, 0.95, 0.32).
                var dir = t < 0 ? (palmNormal - extension * t * 1.25f).normalized : palmNormal;
                transform.localPosition = wrapper.InverseTransformDirection(dir).normalized * distance;
            }
        }

        // Holds the orb's position in the body's frame, low-pass filtered so sudden
        // jerks of the hand blend in instead of whipping the orb.
        public class SteadyHold : MonoBehaviour
        {
            public Transform body;
            public bool active;
            public float settle = 0.22f;  // low-pass time constant, seconds
            private Vector3 local;
            private bool has;
            public static SteadyHold On(GameObject wrapper, Transform body)
            {
                if (!wrapper) return null;
                // Reuses an existing SteadyHold instead of adding a second one. The active flag is
                // left unchanged, so the caller still has to set it.
                var h = wrapper.GetComponent<SteadyHold>() ?? wrapper.AddComponent<SteadyHold>();
                h.body = body;
                return h;
            }
            void LateUpdate()
            {
                var hand = transform.parent;
                if (!active || !body || !hand)
                {
                    // On deactivation, the orb snaps back onto the hand once, and has is cleared
                    // so the next activation starts from the hand instead of an old, stale
                    // position.
                    if (has) { transform.localPosition = Vector3.zero; has = false; }
                    return;
                }
                // Working in the body's space means movement of the body carries the orb with no
                // lag; only the hand's motion relative to the body is smoothed.
                var frame = body.InverseTransformPoint(hand.position);
                if (!has) { local = frame; has = true; }
                // The blend depends on the frame time, not the frame count. Example: at a frame
                // time of 0.0167 s with settle 0.22, the factor is 1 − e^(−0.076), about 0.073.
                // That covers about 63% of a jump after 0.22 s. settle is floored at 0.01.
                local = Vector3.Lerp(local, frame,
                    1f - Mathf.Exp(-Time.deltaTime / Mathf.Max(0.01f, settle)));
                transform.position = body.TransformPoint(local);
            }
        }

        // Puts the orb just ahead of the wrist along the given direction.
        public class LeadHold : MonoBehaviour
        {
            public Transform wrist;
            public bool active;
            public Vector3 direction = Vector3.forward;
            public float ballRadius = 0.15f;
            private void LateUpdate()
            {
                // Does nothing without a child, because the measurement is taken off the first
                // child.
                if (!active || !wrist || transform.childCount == 0) return;
                var axis = direction.sqrMagnitude > 0.0001f ? direction.normalized : wrist.forward;
                // Example: with ballRadius 0.15, the target lies 0.18 units ahead of the wrist
                // along the axis.
                var target = wrist.position + axis * (0.03f + ballRadius);
                // Measured off the child mesh, not the wrapper.
                var current = transform.GetChild(0).position;
                // Shifting the wrapper by the error places the child on the target, whatever
                // offset the child has inside the wrapper.
                transform.position += target - current;
            }
        }

        // Places and turns the orb relative to the wrist, in the given frame's axes.
        public class DashHold : MonoBehaviour
        {
            /// <summary>
            /// These components are weights for the frame's forward, up and right axes, in that
            /// order, not for world x, y and z. The same applies to Normal.
            /// </summary>
            public static readonly Vector3 Offset = new Vector3(0.024f, -0.031f, 0.037f);
            public static readonly Vector3 Normal = new Vector3(0.96f, 0.24f, -0.11f);
            public Transform wrist;
            public Transform frame;
            public bool active = true;
            private void LateUpdate()
            {
                if (!active || !wrist || !frame || !transform.parent) return;
                var f = frame.forward;
                var u = frame.up;
                var r = frame.right;
                transform.position = wrist.position + f * Offset.x + u * Offset.y + r * Offset.z;
                var n = (f * Normal.x + u * Normal.y + r * Normal.z).normalized;
                // The orb's up axis is set to the derived normal, and its forward is the frame's
                // forward flattened onto the plane of that normal. If forward lies along the
                // normal, the frame's up is used instead.
                transform.rotation = Quaternion.LookRotation(
                    Vector3.ProjectOnPlane(f, n).sqrMagnitude > 0.0001f ? Vector3.ProjectOnPlane(f, n) : u, n);
            }
        }
    }

    // Whirlwind FX: ball, rings and sphere grow over the duration, everything fades
    // after the first 45%, then the effect removes itself.
    public class RasenganWhirlFx : MonoBehaviour
    {
        private const float Duration = 0.8f;
        private readonly System.Collections.Generic.List<Transform> rings = new System.Collections.Generic.List<Transform>();
        private readonly System.Collections.Generic.List<ChakraModelSpin> spins = new System.Collections.Generic.List<ChakraModelSpin>();
        private float age;
        private bool started;
        private Transform ball, sphere;
        private WindSpinner sphereSpin;
        private float ballNorm = 1f, ringNorm = 1f;

        private void Update()
        {
            if (!started)
            {
                started = true;
                // Looks for up to 8 rings, although BuildWhirlwind makes 4; names that are missing
                // are skipped. All rings share one base scale, taken from the last ring found.
                for (int i = 0; i < 8; i++)
                {
                    var r = transform.Find("Ring" + i);
                    if (r) { rings.Add(r); ringNorm = r.localScale.x; }
                }
                ball = transform.Find("Ball");
                if (ball) ballNorm = ball.localScale.x;
                spins.AddRange(GetComponentsInChildren<ChakraModelSpin>());
                sphere = transform.Find("Sphere");
                if (sphere) sphereSpin = sphere.GetComponent<WindSpinner>();
                var ec = GetComponent<EffectComponent>();
                // The blast radius arrives as the effect scale. A missing or non-positive value
                // means 1, so a radius of 12 makes the whole effect 12 times larger.
                float s = ec != null && ec.effectData != null && ec.effectData.scale > 0f ? ec.effectData.scale : 1f;
                transform.localScale = Vector3.one * s;
            }
            age += Time.deltaTime;
            float f = Mathf.Clamp01(age / Duration);
            // This is a quadratic ease-out: at f = 0.5 it is already 0.75.
            float ease = 1f - (1f - f) * (1f - f);
            // Stays at 1 until f reaches 0.45 (0.36 s), then falls linearly to 0 at the end; at f
            // = 0.725 it is 0.5.
            float fade = 1f - Mathf.Clamp01((f - 0.45f) / 0.55f);
            if (ball) ball.localScale = Vector3.one * ballNorm * Mathf.Lerp(0.6f, 2.1f, ease);
            for (int i = 0; i < rings.Count; i++)
            {
                float frac = rings.Count > 1 ? i / (rings.Count - 1f) : 0f;
                // With 4 rings, frac is 0, 1/3, 2/3 and 1. At the end, ring 0 reaches 2.2 × 0.75 =
                // 1.65 times its base scale and ring 3 reaches 2.75 times.
                float k = Mathf.Lerp(0.5f, 2.2f, ease) * Mathf.Lerp(0.75f, 1.25f, frac);
                rings[i].localScale = Vector3.one * ringNorm * k;
                // Staggered ascent: each ring rises to its own height.
                rings[i].localPosition = Vector3.up * (Mathf.Lerp(-0.15f, 0.9f, frac) * ease + 0.1f * f);
            }
            if (sphere) sphere.localScale = Vector3.one * Mathf.Lerp(0.8f, 2f, ease);
            if (sphereSpin) sphereSpin.groupAlpha = fade * 0.8f;
            foreach (var m in spins) if (m) m.alpha = fade;
            if (age >= Duration) Destroy(gameObject);
        }
    }

    // Hold to charge the ball in the hand, release to throw; the projectile fires
    // shortly after the throw pose starts.
    public class RasenshurikenCharge : EntityStates.BaseSkillState
    {
        private const float ReleaseDelay = 0.16f;  // held pose finishes before the ball flies
        private const float ThrowRecovery = 0.75f;
        private bool fired, fullBodyThrow;
        private GameObject held;
        private float charge; // seconds held past form time
        private bool released, thrown;
        private float thrownAt;
        /// <summary>
        /// The floor keeps the size and fire calculations, which divide by MaxCharge, away from a
        /// division by zero.
        /// </summary>
        private float MaxCharge { get { return Mathf.Max(0.01f, NarutoTuning.RasenshurikenMaxChargeSeconds.Value); } }
        // Clones charge only up to the share of the radius range their size cap allows.
        private float ChargeCap
        {
            get
            {
                if (!NarutoMod.Survivors.Naruto.Clones.NarutoClones.IsClone(gameObject)) return MaxCharge;
                float lo = NarutoTuning.RasenshurikenRadiusMin.Value, hi = NarutoTuning.RasenshurikenRadiusMax.Value;
                // Example with range 4 to 12 and a size fraction of 0.5: (6 − 4) / 8 = 0.25. A
                // clone then charges to 25% of MaxCharge, and its radius, Lerp(4, 12, 0.25), stops
                // at 6.
                float frac = hi > lo ? Mathf.Clamp01((hi * NarutoTuning.CloneMaxSizeFraction.Value - lo) / (hi - lo)) : 1f;
                return MaxCharge * frac;
            }
        }
        private float FormTime { get { return NarutoTuning.RasenshurikenFormTime.Value; } }
        public bool Holding { get { return !thrown; } }
        private string armPose = "RasenganRaise";

        public override void OnEnter()
        {
            base.OnEnter();
            PlayCrossfade("RightArm, Override", "RasenganRaise", 0.15f);
            // Prefer the palm child, then the right hand.
            held = RasenshurikenVisuals.SpawnHeld(FindModelChild("RasenganPalm") ?? FindModelChild("HandR") ?? transform);
            if (NarutoMod.Survivors.Naruto.Clones.NarutoClones.IsClone(gameObject))
                ChakraModelSpin.NoLight(held);
            Util.PlaySound("Play_mage_m2_charge", gameObject);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (!thrown)
            {
                // Keeping the stopwatch at zero stops the cooldown from running while the ball is
                // held.
                if (isAuthority && activatorSkillSlot) activatorSkillSlot.rechargeStopwatch = 0f;
                if (isAuthority)
                {
                    // Held past form time, chakra is paid per second to grow the charge;
                    // releasing throws once the ball has formed.
                    if (!released && IsKeyDownAuthority())
                    {
                        // Charge grows only after the form time, below the cap, and only on ticks
                        // where the chakra payment succeeds. Each paid tick adds its delta time,
                        // up to the cap.
                        if (fixedAge >= FormTime && charge < ChargeCap
                            && RasenganCharge.PayCharge(gameObject, NarutoTuning.RasenshurikenChakraPerSecond.Value, GetDeltaTime()))
                            charge = Mathf.Min(ChargeCap, charge + GetDeltaTime());
                    }
                    else released = true;
                    // A release before the form time waits until the ball has formed, then throws.
                    // Returning here skips this tick's size update.
                    if (released && fixedAge >= FormTime) { Throw(); return; }
                }
                else
                {
                    // Clients estimate the charge from fixedAge for the ball's size.
                    charge = Mathf.Clamp(fixedAge - FormTime, 0f, ChargeCap);
                }
                float prog = Mathf.Clamp01(fixedAge / Mathf.Max(0.05f, FormTime));
                // Over the form time, the size ramps from 0.35 to 1. A full charge then multiplies
                // it by 2.8, while a clone capped at 25% reaches 1.45.
                float size = Mathf.Lerp(0.35f, 1f, prog) * (1f + 1.8f * charge / MaxCharge);
                RasenshurikenVisuals.SetHeldSize(held, size, prog);
                // The arm pose follows sprinting, and the crossfade plays only when the pose
                // actually changes.
                string pose = (characterBody != null && characterBody.isSprinting) ? "RasenganBehind" : "RasenganRaise";
                if (pose != armPose)
                {
                    armPose = pose;
                    PlayCrossfade("RightArm, Override", pose, 0.25f);
                }
            }
            else
            {
                // Fire runs 0.16 s into the throw on every machine, but only authority leaves the
                // state, at 0.75 s.
                if (!fired && fixedAge >= thrownAt + ReleaseDelay) Fire();
                if (isAuthority && fixedAge >= thrownAt + ThrowRecovery) outer.SetNextStateToMain();
            }
        }

        private void Throw()
        {
            thrown = true;
            thrownAt = fixedAge;
            PlayCrossfade("RightArm, Override", "BufferEmpty", 0.1f);
            // Grounded and nearly still: full-body throw. Otherwise the gesture layer.
            var vel = characterMotor ? characterMotor.velocity : Vector3.zero;
            vel.y = 0f;
            // A throw uses the full body only when grounded and moving horizontally at under 1.5
            // units per second.
            fullBodyThrow = vel.magnitude < 1.5f && isGrounded;
            PlayCrossfade(fullBodyThrow ? "FullBody, Override" : "Gesture, Override", "RasenshurikenThrow", 0.08f);
        }

        private void Fire()
        {
            fired = true;
            if (held) Destroy(held);
            held = null;
            Util.PlaySound("HenryBombThrow", gameObject);
            // The held ball is removed everywhere, but only authority fires the projectile.
            if (!isAuthority || !RasenshurikenVisuals.projectilePrefab) return;
            // This fraction is taken against MaxCharge, not ChargeCap, so a capped clone never
            // reaches 1. The same value sets the tick damage and rides in force, and Burst reads
            // it back as the radius fraction.
            float c = Mathf.Clamp01(charge / MaxCharge);
            var aim = GetAimRay();
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = RasenshurikenVisuals.projectilePrefab,
                position = aim.origin,
                rotation = Util.QuaternionSafeLookRotation(aim.direction),
                owner = gameObject,
                damage = damageStat * Mathf.Lerp(NarutoTuning.RasenshurikenTickDamageMin.Value, NarutoTuning.RasenshurikenTickDamageMax.Value, c),
                force = c,
                crit = RollCrit(),
                damageTypeOverride = DamageTypeCombo.GenericSpecial,
                speedOverride = NarutoTuning.RasenshurikenSpeed.Value,
            });
        }

        public override void OnExit()
        {
            // Interrupted after the throw but before the release: the ball still flies.
            if (thrown && !fired) Fire();
            // Ends the throw animation on whichever layer it was played on.
            if (thrown) PlayCrossfade(fullBodyThrow ? "FullBody, Override" : "Gesture, Override", "BufferEmpty", 0.3f);
            if (held) Destroy(held);
            // If the state ends before any throw, the raised-arm pose is cleared instead.
            if (!thrown) PlayCrossfade("RightArm, Override", "BufferEmpty", 0.15f);
            base.OnExit();
        }

        public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        {
            // While the ball is held, only Skill-priority or higher interrupts apply; after the
            // throw, any interrupt can end the state.
            return thrown ? EntityStates.InterruptPriority.Any : EntityStates.InterruptPriority.Skill;
        }
    }

    public class RasenshurikenProjectile : MonoBehaviour, IProjectileImpactBehavior
    {
        /// <summary>
        /// A static registry of active projectiles, kept current by OnEnable and OnDisable; the
        /// Contains check stops duplicate entries.
        /// </summary>
        public static readonly List<RasenshurikenProjectile> live = new List<RasenshurikenProjectile>();
        public ProjectileController controller { get; private set; }
        public float sizeMult = 1f;
        private float age;
        private bool done;

        private void Awake() { controller = GetComponent<ProjectileController>(); }
        private void OnEnable() { if (!live.Contains(this)) live.Add(this); }
        private void OnDisable() { live.Remove(this); }

        // Burst in place, server only.
        public void Detonate()
        {
            // done stops a second burst if lifetime, impact and a detonation land together.
            if (NetworkServer.active && !done) Burst(transform.position);
        }

        /// <summary>
        /// Matches direct ownership only; unlike ServerDetonateAll, it does not count projectiles
        /// thrown by clones.
        /// </summary>
        public static bool AnyOwnedBy(GameObject owner)
        {
            foreach (var p in live)
                if (p && p.controller && p.controller.owner == owner) return true;
            return false;
        }

        // Detonates the owner's projectiles, including those thrown by the owner's clones.
        public static void ServerDetonateAll(GameObject owner)
        {
            if (!NetworkServer.active || !owner) return;
            // Iterates a copy, so removals from live during the loop can't disturb the
            // enumeration.
            foreach (var p in live.ToArray())
            {
                if (!p || !p.controller || !p.controller.owner) continue;
                var o = p.controller.owner;
                // Also matches a projectile owned by a clone whose owner body belongs to the given
                // object.
                if (o == owner || (NarutoMod.Survivors.Naruto.Clones.NarutoClones.IsClone(o) && NarutoMod.Survivors.Naruto.Clones.NarutoClones.OwnerBody(o)
                    && NarutoMod.Survivors.Naruto.Clones.NarutoClones.OwnerBody(o).gameObject == owner)) p.Detonate();
            }
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || done) return;
            age += Time.fixedDeltaTime;
            // The lifetime counts fixed-update time, on the server only.
            if (age >= NarutoTuning.RasenshurikenLifetime.Value) Burst(transform.position);
        }

        public void OnProjectileImpact(ProjectileImpactInfo info)
        {
            if (!NetworkServer.active || done) return;
            Burst(info.estimatedPointOfImpact);
        }

        private void Burst(Vector3 pos)
        {
            // Set first, so nothing after this point can start a second burst from the same
            // projectile.
            done = true;
            var pc = GetComponent<ProjectileController>();
            var pd = GetComponent<ProjectileDamage>();
            var owner = pc ? pc.owner : null;
            float frac = pd ? Mathf.Clamp01(pd.force) : 0f; // force carries the charge fraction
            // Example with range 4 to 12: a fraction of 0.5 and sizeMult 1 give a radius of 8.
            // Without ProjectileDamage, the fraction is 0 and the minimum radius is used.
            float radius = Mathf.Lerp(NarutoTuning.RasenshurikenRadiusMin.Value, NarutoTuning.RasenshurikenRadiusMax.Value, frac) * sizeMult;

            var go = new GameObject("RasenshurikenBlast");
            var blast = go.AddComponent<RasenshurikenBlast>();
            blast.owner = owner;
            // Falls back to the Player team when no team filter is present.
            blast.team = pc && pc.teamFilter ? pc.teamFilter.teamIndex : TeamIndex.Player;
            blast.transform.position = pos;
            blast.radius = radius;
            blast.damage = pd ? pd.damage : 0f;
            blast.crit = pd && pd.crit;
            blast.colorIndex = pd ? pd.damageColorIndex : DamageColorIndex.Default;

            // data.scale carries the radius.
            if (RasenshurikenVisuals.blastEffect)
                EffectManager.SpawnEffect(RasenshurikenVisuals.blastEffect,
                    new EffectData { origin = pos, scale = radius }, true);

            // The projectile is removed once its blast has been created and the effect sent.
            Destroy(gameObject);
        }
    }
}
