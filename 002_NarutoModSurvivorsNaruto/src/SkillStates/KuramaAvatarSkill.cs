/*
 * Two pieces used by the avatar form: a flame cloak effect that drives itself, and the abstract
 * base every avatar skill state derives from. Spawn builds the cloak entirely in code; each
 * LateUpdate the cloak reads its public progress to size and light itself, and it is destroyed one
 * second after Release. The base finds the avatar component lazily, offers flattened facing and
 * aim directions, and plays clips through the avatar. It also wraps BlastAttack and the crosshair
 * raycast so that derived states share the same hit and aim rules.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using NarutoMod.Survivors.Naruto.Components;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    // === Avatar charge cloak: a flame particle column with a point light at the body's feet, grown by
    // progress (eased as progress * progress * (3 - 2 * progress)). Release stops the emission,
    // optionally with a burst, and the object is destroyed a second later.
    public class AvatarChargeFx : MonoBehaviour
    {
        /// <summary>
        /// Returns null when the body or the flame material is missing, so callers must handle a
        /// null cloak.
        /// </summary>
        public static AvatarChargeFx Spawn(CharacterBody body)
        {
            Material m = NarutoChakraAura.FlameMaterial;
            if (!body || !m) {
                return null;
            }
            GameObject o = new GameObject("NarutoAvatarChargeCloak");
            var c = o.AddComponent<AvatarChargeFx>();
            c.body = body;
            var ps = o.AddComponent<ParticleSystem>();
            c.ps = ps;
            // The system is stopped and cleared before it is configured. Play is called only after
            // Drive has sized the emitter, so the first particles match the starting progress.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            var main = ps.main;
            main.loop = true;
            main.playOnAwake = false;
            main.maxParticles = 700;
            main.startSpeed = 0f;
            // World simulation leaves emitted flames where they spawned while Drive moves the
            // emitter to the feet each frame.
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            main.scalingMode = ParticleSystemScalingMode.Local;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.45f, 0.7f);
            main.startSize3D = true;
            main.startSizeZ = 1f;
            main.startRotation = new ParticleSystem.MinMaxCurve(-0.08f, 0.08f);
            main.startColor = new ParticleSystem.MinMaxGradient(NarutoChakraAura.FormLight(4), NarutoChakraAura.FormColor(4));
            var sh = ps.shape;
            sh.enabled = true;
            sh.shapeType = ParticleSystemShapeType.Circle;
            sh.radiusThickness = 1f;
            sh.rotation = new Vector3(-90f, 0f, 0f);
            var col = ps.colorOverLifetime;
            col.enabled = true;
            var g = new Gradient();
            // Flames fade in over the first 12% of their life, peak at alpha 0.25, and reach zero
            // when they die.
            g.SetKeys(
                new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(NarutoChakraAura.FormColor(4), 1f) },
                new[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(0.25f, 0.12f), new GradientAlphaKey(0.17f, 0.55f), new GradientAlphaKey(0f, 1f) });
            col.color = g;
            var noise = ps.noise;
            noise.enabled = true;
            noise.separateAxes = true;
            noise.strengthX = 0.15f;
            noise.strengthY = 0.3f;
            noise.strengthZ = 0.15f;
            noise.frequency = 1.5f;
            noise.scrollSpeed = 2f;
            noise.damping = true;
            var tex = ps.textureSheetAnimation;
            tex.enabled = true;
            tex.numTilesX = 4;
            tex.numTilesY = 1;
            // Each particle starts on a random tile of the four-frame strip and plays the strip
            // twice over its life.
            tex.startFrame = new ParticleSystem.MinMaxCurve(0f, 3.99f);
            tex.cycleCount = 2;
            var pr = o.GetComponent<ParticleSystemRenderer>();
            pr.sharedMaterial = m;
            pr.renderMode = ParticleSystemRenderMode.Billboard;
            pr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            pr.receiveShadows = false;
            c.lamp = o.AddComponent<Light>();
            c.lamp.type = LightType.Point;
            c.lamp.color = NarutoChakraAura.FormColor(4);
            c.lamp.shadows = LightShadows.None;
            c.Drive();
            ps.Play(false);
            return c;
        }

        /// <summary>
        /// Growth input eased by Drive. Mathf.Lerp clamps the eased value, so column length and
        /// radius stay between their endpoints.
        /// </summary>
        public float progress;

        private CharacterBody body;
        private ParticleSystem ps;
        private Light lamp;
        private bool released;
        private float dieAt;

        /// <summary>
        /// A second call does nothing. Emission stops, with an optional 120-particle burst, and
        /// destruction is scheduled one second out; particles already alive keep running until
        /// then.
        /// </summary>
        public void Release(bool burst)
        {
            if (released) {
                return;
            }
            released = true;
            dieAt = Time.time + 1.0f;
            if (ps) {
                if (burst) {
                    ps.Emit(120);
                }
                var em = ps.emission;
                em.rateOverTimeMultiplier = 0f;
            }
        }

        private void Drive()
        {
            if (!body) {
                return;
            }
            // Smoothstep easing: progress 0.25 gives s ≈ 0.156, and 0.5 gives 0.5.
            float s = progress * progress * (3f - 2f * progress);
            float h = NarutoKuramaAvatar.Height;
            // As s goes from 0 to 1, column length grows from 2.6 to 0.65 H and radius from 0.6 to
            // 0.17 H.
            float len = Mathf.Lerp(2.6f, h * 0.65f, s);
            float rad = Mathf.Lerp(0.6f, h * 0.17f, s);
            transform.SetPositionAndRotation(body.footPosition, Quaternion.identity);
            var shape = ps.shape;
            shape.radius = rad;
            var main = ps.main;
            main.startSizeX = new ParticleSystem.MinMaxCurve(rad * 0.9f, rad * 1.15f);
            main.startSizeY = new ParticleSystem.MinMaxCurve(len * 0.3f, len * 0.4f);
            var vel = ps.velocityOverLifetime;
            vel.enabled = true;
            vel.space = ParticleSystemSimulationSpace.World;
            vel.x = 0f;
            // Rise speed is set so a particle living the 0.7 s maximum climbs 0.82 of the column
            // length.
            vel.y = new ParticleSystem.MinMaxCurve(len / 0.7f * 0.82f);
            vel.z = 0f;
            // After release the rate is left at the zero set by Release.
            if (!released) {
                var em = ps.emission;
                em.rateOverTimeMultiplier = Mathf.Lerp(70f, 260f, s);
            }
            if (lamp) {
                // The light flickers ±15% at 9 rad/s and drops to zero once released.
                lamp.intensity = (released ? 0f : 1f) * Mathf.Lerp(1.2f, 3f, s) * (0.85f + 0.15f * Mathf.Sin(Time.time * 9.0f));
                lamp.range = len * 1.6f;
            }
        }

        private void LateUpdate()
        {
            Drive();
            if (released && Time.time > dieAt) {
                Destroy(gameObject);
            }
            // If the body is gone, Drive stops moving the cloak and it releases itself without a
            // burst, so it is destroyed a second later.
            if (!body && !released) {
                Release(false);
            }
        }
    }

    // === Base for the avatar's skills: clips are played through NarutoKuramaAvatar's action channel,
    // and shared aim, facing and hit helpers are offered here.
    public abstract class KuramaAvatarSkill : BaseSkillState
    {
        /// <summary>
        /// Cached avatar. Unity's null check repeats the lookup while nothing is cached or the
        /// cached component was destroyed.
        /// </summary>
        private NarutoKuramaAvatar av;
        protected NarutoKuramaAvatar Avatar => av ? av : (av = NarutoKuramaAvatar.Of(gameObject));
        protected static float H => NarutoKuramaAvatar.Height;
        /// <summary>
        /// Internal wrappers that expose the protected helpers to other code in the same assembly.
        /// </summary>
        internal Transform BonePublic(string n) => Bone(n);
        internal Vector3 FootPublic => Foot;
        internal Vector3 ForwardPublic => Forward;
        internal Vector3 AimPointPublic() => AimPoint();
        internal Vector3 AimDirPublic => GetAimRay().direction;
        internal float DamageStatPublic => damageStat;
        internal bool RollCritPublic() => RollCrit();

        /// <summary>
        /// Falls back to the body's foot position when there is no avatar component.
        /// </summary>
        protected Vector3 Foot => Avatar ? Avatar.Foot : characterBody.footPosition;
        protected static Color Chakra => NarutoChakraAura.FormColor(4);

        // Facing / aim, flattened.
        protected Vector3 AimFlat {
            get {
                // The aim direction is flattened onto the ground plane. Aiming almost straight up
                // or down leaves too little to normalize, so facing is used instead, then world
                // forward.
                Vector3 d = inputBank ? inputBank.aimDirection : transform.forward;
                d.y = 0f;
                if (d.sqrMagnitude < 1e-4f) {
                    d = characterDirection ? characterDirection.forward : transform.forward;
                }
                d.y = 0f;
                return d.sqrMagnitude > 1e-4f ? d.normalized : Vector3.forward;
            }
        }

        protected Vector3 Forward {
            get {
                // Unlike AimFlat, this follows the current facing, not the aim.
                Vector3 d = characterDirection ? characterDirection.forward : transform.forward;
                d.y = 0f;
                return d.sqrMagnitude > 1e-4f ? d.normalized : Vector3.forward;
            }
        }

        protected void FaceAim()
        {
            if (isAuthority && characterDirection) {
                characterDirection.forward = AimFlat;
            }
        }

        /// <summary>
        /// Does nothing when there is no avatar component.
        /// </summary>
        protected void Anim(string clip, float seconds, float speed = 1f)
        {
            if (Avatar) {
                Avatar.PlayAction(clip, seconds, 0.1f, speed);
            }
        }

        protected Transform Bone(string n)
        {
            // Returns null without an avatar, so callers can supply a fallback with ??.
            return Avatar ? Avatar.Bone(n) : null;
        }

        // Authority-only sphere blast at the given position: no falloff, never hits the user.
        protected void Hit(Vector3 pos, float radius, float coef, float force, Vector3 bonus, DamageTypeCombo type, float proc = 1f)
        {
            if (!isAuthority) {
                return;
            }
            // Crit is rolled on every call, so each blast from a repeating state rolls separately.
            var blast = new BlastAttack {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                position = pos,
                radius = radius,
                baseDamage = damageStat * coef,
                crit = RollCrit(),
                procCoefficient = proc,
                falloffModel = BlastAttack.FalloffModel.None,
                baseForce = force,
                bonusForce = bonus,
                damageType = type,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            };
            blast.Fire();
        }

        // Aim point: where the crosshair ray lands (world hit, else 400 units out). Projectiles fire at
        // this point instead of straight ahead (mouse aim).
        protected Vector3 AimPoint(float range = 400f)
        {
            Ray r = GetAimRay();
            Vector3 p = r.GetPoint(range);
            // The ray stops at world geometry or precise entity hitboxes and ignores triggers;
            // with no hit, the point at range along the ray is returned.
            if (Util.CharacterRaycast(gameObject, r, out RaycastHit hit, range, LayerIndex.world.mask | LayerIndex.entityPrecise.mask, QueryTriggerInteraction.Ignore)) {
                p = hit.point;
            }
            return p;
        }
    }

}
