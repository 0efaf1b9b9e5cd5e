/*
 * Spawns a copy of a static head prefab and animates it each frame. A fade value moves toward a
 * target at separate in and out rates, a grow value eases the scale from 0.7 to full size, and the
 * jaw bone turns by jawOpen around a hinge measured once in Awake. The fade is written into every
 * child renderer as "_Fade" and also scales the flame column's emission. Callers assign prefab
 * before Spawn, drive jawOpen and footAnchor, and call Release to fade out; the object then
 * destroys itself 1.3 seconds after it is fully invisible.
 */
using RoR2;
using UnityEngine;
using NarutoMod.Survivors.Naruto.Components;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    // Kurama's head: a fading, scaling model with a hinged jaw and a flame
    // column aura underneath.
    public class KuramaHeadFx : MonoBehaviour
    {
        public static GameObject prefab;
        /// <summary>
        /// jawOpen is clamped to 0..1.3 before scaling, so the widest opening is 1.3 × 42 = 54.6
        /// degrees.
        /// </summary>
        public const float MaxJawDeg = 42f;

        /// <summary>
        /// fadeIn and fadeOut are rates per second, not durations: with the defaults a full fade-in
        /// takes 1 / 3.2 ≈ 0.31 s and a full fade-out 1 / 2.4 ≈ 0.42 s.
        /// </summary>
        public float size = 3.8f, fadeIn = 3.2f, fadeOut = 2.4f;
        public float jawOpen;                // 0..1.3, scaled by MaxJawDeg
        public Transform mouthTip;

        /// <summary>
        /// Returns null when no prefab is set. On an active object AddComponent runs Awake at once,
        /// so the jaw probe and aura are built before size is assigned.
        /// </summary>
        public static KuramaHeadFx Spawn(Vector3 pos, Quaternion rot, float size)
        {
            if (!prefab) return null;
            var go = Object.Instantiate(prefab, pos, rot);
            var fx = go.AddComponent<KuramaHeadFx>();
            fx.size = size;
            // Matches the scale LateUpdate computes at grow 0, so the first frame doesn't jump;
            // for size 3.8 this is 2.66.
            go.transform.localScale = Vector3.one * size * 0.7f;   // starts at the grow pop's 0.7
            return fx;
        }

        private Transform jaw;
        private Quaternion jawRest;
        /// <summary>
        /// Set in Awake to +1 or -1 so that positive jawOpen always opens the mouth on this rig.
        /// </summary>
        private float jawSign = 1f;
        private Vector3 jawAxis;
        private Renderer[] rends;
        private MaterialPropertyBlock mpb;
        /// <summary>
        /// Current visibility, 0..1; starts at 0, so the head fades in from nothing.
        /// </summary>
        private float fade;
        private float grow;
        private float targetFade = 1f;
        /// <summary>
        /// Seconds since a released head became fully invisible.
        /// </summary>
        private float deadFor;
        private bool released;

        // Chakra aura colours; the aura uses the same flame/glow materials as
        // the player aura.
        private static readonly Color Gold = new Color(1.00f, 0.82f, 0.38f);
        private static readonly Color Orange = new Color(1.00f, 0.48f, 0.08f);
        private static readonly Color Deep = new Color(1.00f, 0.30f, 0.02f);
        private ParticleSystem flames, outer;
        private const float FlameRate = 170f, OuterRate = 60f;
        private Light lamp;
        private bool columnSet;
        /// <summary>
        /// World-space spot for the flame column, read every frame by DriveAura.
        /// </summary>
        public Vector3 footAnchor;

        /// <summary>
        /// Builds a child particle system that is stopped, has zero start speed and zero emission
        /// rate, so nothing appears until Play is called and DriveAura sets a rate. World
        /// simulation leaves emitted flames behind when the head moves.
        /// </summary>
        private ParticleSystem NewPS(string name, Material mat, int max, Transform parent = null)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent ? parent : transform, false);
            var ps = go.AddComponent<ParticleSystem>();
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = true;
            main.playOnAwake = false;
            main.maxParticles = max;
            main.startSpeed = 0f;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.scalingMode = ParticleSystemScalingMode.Hierarchy;
            var emission = ps.emission;
            emission.enabled = true;
            emission.rateOverTime = 0f;
            var r = go.GetComponent<ParticleSystemRenderer>();
            r.sharedMaterial = mat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
            return ps;
        }

        // Two-colour gradient with a four-key alpha fade-in, hold and fade-out.
        private static Gradient Fade(Color a, Color b, float peak, float inAt, float outFrom)
        {
            // For example, Fade(white, orange, 0.2, 0.12, 0.55) gives alpha 0 at birth, 0.2 at 12%
            // of lifetime, 0.14 at 55%, and 0 at death.
            var g = new Gradient();
            g.SetKeys(
                new[] { new GradientColorKey(a, 0f), new GradientColorKey(b, 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(peak, inAt), new GradientAlphaKey(peak * 0.7f, outFrom), new GradientAlphaKey(0f, 1f) });
            return g;
        }

        private void BuildAura()
        {
            var flame = NarutoChakraAura.FlameMaterial;
            var glowMat = NarutoChakraAura.GlowMaterial;
            if (!flame || !glowMat) return; // shader bundle missing: head stays unadorned

            // coat source mesh = the skinned part with the most vertices
            SkinnedMeshRenderer coatMesh = null;
            foreach (var smr in GetComponentsInChildren<SkinnedMeshRenderer>(true))
                if (!coatMesh || (smr.sharedMesh && coatMesh.sharedMesh && smr.sharedMesh.vertexCount > coatMesh.sharedMesh.vertexCount))
                    coatMesh = smr;

            // THE COLUMN: billboarded flames from a flat circle at the footAnchor,
            // with flame-frame swaps, noise sway and a white-hot to orange fade.
            outer = NewPS("ChakraColumn", flame, 260);
            var om = outer.main;
            // Overrides NewPS's Hierarchy mode, so the head's changing scale doesn't resize the
            // column particles.
            om.scalingMode = ParticleSystemScalingMode.Local;
            om.startLifetime = new ParticleSystem.MinMaxCurve(0.50f, 0.75f);
            om.startSize3D = true;
            om.startSizeX = new ParticleSystem.MinMaxCurve(0.85f, 1.00f);
            om.startSizeY = new ParticleSystem.MinMaxCurve(1.30f, 1.60f);
            om.startSizeZ = 1.0f;
            om.startRotation = new ParticleSystem.MinMaxCurve(-0.08f, 0.08f);
            om.startColor = new ParticleSystem.MinMaxGradient(NarutoChakraAura.FormLight(4), NarutoChakraAura.FormColor(4));
            var os = outer.shape;
            os.enabled = true;
            // Rotated -90 on X, the circle lies flat and horizontal; radiusThickness 1 spreads
            // emission over the whole disc, not just its rim.
            os.shapeType = ParticleSystemShapeType.Circle;
            os.radius = 0.7f;
            os.radiusThickness = 1f;
            os.rotation = new Vector3(-90f, 0f, 0f);
            var ocol = outer.colorOverLifetime;
            ocol.enabled = true;
            ocol.color = new ParticleSystem.MinMaxGradient(Fade(Color.white, NarutoChakraAura.FormColor(4), 0.2f, 0.12f, 0.55f)); // white-hot -> orange -> out
            var osz = outer.sizeOverLifetime;
            osz.enabled = false;
            var onoise = outer.noise;
            onoise.enabled = true;
            onoise.separateAxes = true;
            onoise.strengthX = 0.12f;
            onoise.strengthY = 0.30f;
            onoise.strengthZ = 0.12f;
            onoise.frequency = 1.6f;
            onoise.scrollSpeed = 2f;
            onoise.damping = true;
            var otsa = outer.textureSheetAnimation;
            otsa.enabled = true;
            otsa.numTilesX = 4;
            otsa.numTilesY = 1;
            // Each particle starts on a random one of the four tiles and cycles through the strip
            // twice during its life.
            otsa.startFrame = new ParticleSystem.MinMaxCurve(0f, 3.99f);
            otsa.cycleCount = 2;
            outer.GetComponent<ParticleSystemRenderer>().renderMode = ParticleSystemRenderMode.Billboard;
            columnSet = false;

            // Only the column's own system is started; null entries are skipped.
            foreach (var ps in new[] { flames, outer })
                if (ps) ps.Play(withChildren: false);
        }

        // per-frame emission rates, column placement and rise, and the lamp
        private void DriveAura()
        {
            // Once released, emission drops to zero at once while live particles finish; before
            // that, rate scales with fade, for example 30 per second for the column at fade 0.5.
            var live = released ? 0f : fade;
            void Rate(ParticleSystem ps, float r)
            {
                if (!ps) return;
                var e = ps.emission;
                e.rateOverTimeMultiplier = r * live;
            }
            Rate(flames, FlameRate); Rate(outer, OuterRate);
            if (outer)
            {
                // the column sits at the footAnchor, unrotated; its rise is a
                // world-space upward velocity scaled by the head size
                outer.transform.SetPositionAndRotation(footAnchor, Quaternion.identity);
                float rise = size * 0.95f;
                var ov = outer.velocityOverLifetime;
                ov.enabled = true;
                ov.space = ParticleSystemSimulationSpace.World;
                ov.x = new ParticleSystem.MinMaxCurve(0f);
                // For size 3.8, rise is 3.61 and the speed is about 4.09 units/s, so a particle
                // with the longest lifetime of 0.75 s climbs 3.07, that is 0.85 of rise.
                ov.y = new ParticleSystem.MinMaxCurve(rise / 0.75f * 0.85f);
                ov.z = new ParticleSystem.MinMaxCurve(0f);
            }
            if (lamp)
            {
                lamp.intensity = 1.4f * fade * (0.85f + 0.15f * Mathf.Sin(Time.time * 9f));
                lamp.range = size * 3f;
            }
        }

        private void Awake()
        {
            // transform.Find without a path searches direct children only; the jaw uses the
            // recursive Find below.
            mouthTip = transform.Find("MouthTip");
            jaw = Find(transform, "3krm00t0 kuti_down");
            rends = GetComponentsInChildren<Renderer>(true);
            mpb = new MaterialPropertyBlock();
            // The hinge axis is expressed in the parent's space, so a jaw without a parent keeps
            // jawSign at 1 and is never probed.
            if (jaw && jaw.parent)
            {
                jawRest = jaw.localRotation;
                // hinge axis = model-right, expressed in the jaw's parent's local space
                jawAxis = jaw.parent.InverseTransformDirection(transform.right).normalized;
                // which way does this rig open? measure the lip position after a probe deflection
                var lip = Find(jaw, "3krm00t0 lip_c10") ?? jaw;
                float before = transform.InverseTransformPoint(lip.position).y;
                jaw.localRotation = Quaternion.AngleAxis(20f, jawAxis) * jawRest;
                float after = transform.InverseTransformPoint(lip.position).y;
                jaw.localRotation = jawRest;
                // Rotating +20 degrees and comparing the lip's height in head space shows whether
                // positive angles drop the lip; the jaw is restored before any frame renders.
                jawSign = after < before ? 1f : -1f;
            }
            // Writes fade 0 into every renderer before the first frame.
            Apply();
            BuildAura();
        }

        /// <summary>
        /// Depth-first search that checks t itself first and returns the first match.
        /// </summary>
        private static Transform Find(Transform t, string n)
        {
            if (t.name == n) return t;
            foreach (Transform c in t) { var f = Find(c, n); if (f) return f; }
            return null;
        }

        /// <summary>
        /// Nothing clears released, so a released head can only fade out and be destroyed.
        /// </summary>
        public void Release() { released = true; targetFade = 0f; }

        private void LateUpdate()
        {
            float dt = Time.deltaTime;
            fade = Mathf.MoveTowards(fade, targetFade, dt * (targetFade > fade ? fadeIn : fadeOut));
            grow = Mathf.MoveTowards(grow, 1f, dt * 3f);
            // scale-up factor eases 0.7 -> 1
            float pop = Mathf.Lerp(0.7f, 1f, 1f - Mathf.Pow(1f - grow, 2f));
            // At fade 1 this is 1, and it grows to 1.08 as fade reaches 0.
            float despawn = released ? Mathf.Lerp(1.08f, 1f, fade) : 1f; // grow a touch as it dissolves
            transform.localScale = Vector3.one * (size * pop * despawn);
            if (jaw)
                jaw.localRotation = Quaternion.AngleAxis(jawSign * Mathf.Clamp(jawOpen, 0f, 1.3f) * MaxJawDeg, jawAxis) * jawRest;
            Apply();
            DriveAura();
            if (released && fade <= 0.001f)
            {
                foreach (var r in rends) if (r) r.enabled = false;
                deadFor += dt;
                // Column particles live at most 0.75 s, so all are gone before the 1.3 s wait
                // ends.
                if (deadFor > 1.3f) Object.Destroy(gameObject);   // let flame particles fade out first
            }
        }

        private void Apply()
        {
            if (rends == null) return;
            foreach (var r in rends)
            {
                if (!r) continue;
                // Reading the block first keeps whatever else the renderer's block holds; only
                // _Fade is overwritten.
                r.GetPropertyBlock(mpb);
                mpb.SetFloat("_Fade", fade);
                r.SetPropertyBlock(mpb);
            }
        }

        /// <summary>
        /// Without a MouthTip child, this falls back to half the head size in front of its pivot.
        /// </summary>
        public Vector3 MouthPoint => mouthTip ? mouthTip.position : transform.position + transform.forward * size * 0.5f;
    }
}
