/*
 * Runs the Sage Mode form technique, which holds a rasengan in each hand. On entry the charge
 * state spawns a second orb on the left palm that spins the opposite way, plus two puppets that
 * copy the player's animator. Both orbs are sized together from SizeAt, and the puppets are
 * steered beside their orbs every FixedUpdate. On release MakeDash passes the left orb to the dash
 * and clears its own reference, so the charge state's OnExit leaves it alone. The dash spawns a
 * left orb if it got none, pulls it toward each grind impact and destroys it on exit.
 */
using UnityEngine;
using RoR2;
using NarutoMod.Survivors.Naruto.Components;
using NarutoMod.Survivors.Naruto.Clones;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    /// <summary>
    /// Held form key. Sage Mode: a rasengan in EACH hand — small at the start
    /// (<c>SageRasenganStartSize</c>) and full size once the charge time has passed.
    /// Two puppets beside the player copy the pose.
    /// </summary>
    public class SageDualRasenganCharge : RasenganCharge, IFormTechnique
    {
        /// <summary>
        /// Owned by this state until MakeDash hands it over; if no handoff happens, OnExit destroys
        /// it.
        /// </summary>
        private GameObject leftOrb;
        /// <summary>
        /// Index 0 stands on the player's right side and index 1 on the left.
        /// </summary>
        private FormFx.Puppet[] helpers;

        protected override string PoseLayer => "Arms, Override"; // both arms
        protected override string StartPose => "SageDualBehind";
        protected override float ChakraPerSecond => NarutoTuning.FormTechChakraPerSecond.Value;
        protected override bool UsePhases => false;
        protected override bool AllowTap => false;
        protected override bool AllowLockOn => false;
        protected override float MinHoldSeconds => 0.6f;
        protected override bool HeldKey() => FormTech.Held(gameObject);
        /// <summary>
        /// Floored at TapThreshold, the same floor SizeAt uses for its divisor.
        /// </summary>
        protected override float MaxChargeSeconds() => Mathf.Max(TapThreshold, NarutoTuning.SageRasenganChargeSeconds.Value);
        protected override float ChargeRate() => 1f;

        /// <summary>The max-charge size of the pair.</summary>
        public static float FullSize(NarutoChakraController c)
            => RasenganCharge.MaxSizeFor(c) * NarutoTuning.SageRasenganSizeMult.Value;
        /// <summary>
        /// Grows from the start fraction to full size over the charge time, e.g. FullSize 2, start
        /// fraction 0.5, 2 s charge, t = 1 s gives 2 × lerp(0.5, 1, 0.5) = 1.5; Clamp01 holds it at
        /// full size past the charge time.
        /// </summary>
        public static float SizeAt(float t, NarutoChakraController c)
            => FullSize(c) * Mathf.Lerp(NarutoTuning.SageRasenganStartSize.Value, 1f,
                Mathf.Clamp01(t / Mathf.Max(RasenganCharge.TapThreshold, NarutoTuning.SageRasenganChargeSeconds.Value)));

        /// <summary>
        /// Non-authority clients pass the state's age, which may pass the charge time, but SizeAt
        /// clamps it.
        /// </summary>
        protected override float VisualSize(float t) => SizeAt(isAuthority ? t : fixedAge, chakra);

        /// <summary>
        /// Both orbs always share one size.
        /// </summary>
        protected override void SetOrbSize(float s)
        {
            RasenganVisuals.SetSize(orb, s);
            RasenganVisuals.SetSize(leftOrb, s);
        }

        /// <summary>
        /// Instead of crossfading arm poses like the single-rasengan forms, this only keeps each
        /// orb's SteadyHold active.
        /// </summary>
        protected override void UpdatePose()
        {
            var h1 = RasenganVisuals.SteadyHold.On(orb, transform); if (h1) { h1.active = true; }
            var h2 = RasenganVisuals.SteadyHold.On(leftOrb, transform); if (h2) { h2.active = true; }
        }

        // the left orb is handed over to the dash
        protected override RasenganDash MakeDash()
        {
            foreach (var o in new[] { orb, leftOrb })
            {
                var hold = o ? o.GetComponent<RasenganVisuals.SteadyHold>() : null;
                if (hold) { hold.active = false; }
            }
            var dash = new SageDualRasenganDash { leftOrb = leftOrb };
            // Clearing the field means OnExit won't destroy the orb the dash now owns.
            leftOrb = null;
            return dash;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            // Falls back to HandL and then the root transform when the left palm child is missing.
            leftOrb = RasenganVisuals.SpawnOrb(FindModelChild("RasenganPalmL") ?? FindModelChild("HandL") ?? transform);
            var spin = leftOrb ? leftOrb.GetComponentInChildren<ChakraModelSpin>() : null;
            // A negative multiplier reverses the spin relative to the right orb.
            if (spin) { spin.speedMult = -1f; }
            Util.PlaySound("Play_mage_m2_charge", gameObject);

            // two puppets beside the player copying the pose
            helpers = new FormFx.Puppet[2];
            for (int i = 0; i < 2; i++)
            {
                float side = i == 0 ? 1f : -1f;
                Vector3 f = characterDirection ? characterDirection.forward : transform.forward; f.y = 0f; f.Normalize();
                // Cross(up, forward) gives the player's horizontal right vector.
                Vector3 right = Vector3.Cross(Vector3.up, f);
                // Each puppet starts 2 units out to its side and 0.6 behind the feet, facing the
                // flattened forward direction.
                helpers[i] = FormFx.SpawnPuppet(characterBody, characterBody.footPosition + right * side * 2f - f * 0.6f, f, true);
                if (helpers[i]) { helpers[i].Pose("Arms, Override", "SageDualBehind", 0.1f); helpers[i].mirror = GetModelAnimator(); }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            PlaceHelpers();
        }

        private void PlaceHelpers()
        {
            if (helpers == null) { return; }
            // The spacing term grows with the current visual size (0.144 × size), so the puppets
            // step outward as the orbs grow.
            float r = 0.288f * VisualSize(chargeTime) * 0.5f;
            Vector3 f = characterDirection ? characterDirection.forward : transform.forward; f.y = 0f; f.Normalize();
            Vector3 right = Vector3.Cross(Vector3.up, f);
            for (int i = 0; i < helpers.Length; i++)
            {
                var p = helpers[i]; if (!p) { continue; }
                float side = i == 0 ? 1f : -1f;
                var o = i == 0 ? orb : leftOrb;
                // Uses the orb's first child as the hand position; without one, it assumes a point
                // 1 unit to the side and 0.5 behind.
                Vector3 handPos = (o && o.transform.childCount > 0) ? o.transform.GetChild(0).position
                                                                    : transform.position + right * side - f * 0.5f;
                // Pushes the puppet out past the orb by r + 0.45 and 0.15 forward, then pins it to
                // foot height.
                Vector3 want = handPos + right * side * (r + 0.45f) + f * 0.15f;
                want.y = characterBody.footPosition.y;
                // Moving half the gap and turning 35% of the angle each tick smooths motion
                // instead of snapping, e.g. a 1-unit gap shrinks to 0.5, then to 0.25.
                p.transform.position = Vector3.Lerp(p.transform.position, want, 0.5f);
                p.transform.rotation = Quaternion.Slerp(p.transform.rotation, Quaternion.LookRotation(f), 0.35f);
            }
        }

        public override void OnExit()
        {
            // Puppets are dispelled here in every exit path; the left orb is destroyed only if no
            // dash took it.
            if (helpers != null) { foreach (var p in helpers) { if (p) { p.Dispel(); } } }
            if (leftOrb) { Destroy(leftOrb); }
            base.OnExit();
        }
    }

    /// <summary>
    /// Dual Rasengan dash: both rasengans fly off together; the right one is carried, the left rides
    /// <c>leftOrb</c>.
    /// </summary>
    public class SageDualRasenganDash : RasenganDash, IFormTechnique
    {
        /// <summary>
        /// Filled in by the charge state before OnEnter; when it is null, OnEnter spawns a new orb.
        /// </summary>
        public GameObject leftOrb;

        protected override string DashPose => "SageDualDash";
        protected override string SmashPose => null;
        protected override string AirPose => "SageDualDash";
        /// <summary>
        /// With no recorded charge time the dash uses 80% of full size; otherwise it follows the
        /// charge state's curve.
        /// </summary>
        protected override float ComputeSize() => chargeTime <= 0f
            ? SageDualRasenganCharge.FullSize(NarutoClones.ChakraSource(gameObject)) * 0.8f
            : SageDualRasenganCharge.SizeAt(chargeTime, NarutoClones.ChakraSource(gameObject));
        protected override float ComputeDamage()
            => FormTech.MaxRasenganCoef(NarutoClones.ChakraSource(gameObject)) * NarutoTuning.SageRasenganDamageMult.Value;
        protected override bool CancelHeld() => false;
        /// <summary>
        /// Final radius is 3.9 × the orb size.
        /// </summary>
        protected override float FinalRadius(float s) => 3f * s * 1.3f;
        protected override float FinalForce => 3000f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (!leftOrb)
            {
                leftOrb = RasenganVisuals.SpawnOrb(FindModelChild("RasenganPalmL") ?? FindModelChild("HandL") ?? transform);
            }
            // The left orb is resized to the dash size whether it was handed over or newly
            // spawned.
            RasenganVisuals.SetSize(leftOrb, size);
            var spin = leftOrb ? leftOrb.GetComponentInChildren<ChakraModelSpin>() : null;
            if (spin) { spin.speedMult = -1f; }
        }

        // pull the left orb halfway toward its side of the impact
        protected override void OnGrind(Vector3 impact)
        {
            if (!leftOrb) { return; }
            Transform lt = leftOrb.transform;
            // Detaching keeps its world position, so it stops following the hand and can be moved
            // freely.
            if (lt.parent) { lt.SetParent(null, true); }
            Vector3 core = lt.childCount > 0 ? lt.GetChild(0).position : lt.position;
            Vector3 f = characterDirection ? characterDirection.forward : transform.forward;
            // The offset points to the player's left by 60% of the ball radius.
            Vector3 offset = -Vector3.Cross(Vector3.up, f).normalized * (BallRadius(size) * 0.6f);
            // Shifts the whole orb so its visible core lands halfway between where it is and the
            // offset impact point, e.g. from 0 toward 4 it moves to 2.
            lt.position += Vector3.Lerp(core, impact + offset, 0.5f) - core;
        }

        protected override void ImpactFx(Vector3 pos, float radius, Vector3 dir, bool final)
        {
            base.ImpactFx(pos, radius, dir, final);
            // A second impact effect for the left orb, at 85% radius and turned 25° around the
            // vertical.
            if (final) { RasenganVisuals.Impact(pos, radius * 0.85f, Quaternion.AngleAxis(25f, Vector3.up) * dir); }
        }

        public override void OnExit()
        {
            // The dash owns the left orb at this point, so it is destroyed here.
            if (leftOrb) { Destroy(leftOrb); }
            base.OnExit();
        }
    }
}
