/*
 * Runs the Nine-Tails form technique. A charge state lasts while the form key is held and hands
 * off to a dash state on release. FormTech supplies the held-key test and the full-charge rasengan
 * coefficient that the form dashes scale their damage from. Hover adds or removes one grant on a
 * motor's channeled anti-gravity count and remembers the motor so the grant can be undone. The
 * charge brightens a leak effect as the charge fills, and the dash hits with a fixed size and adds
 * a red burst on its final impact.
 */
using UnityEngine;
using NarutoMod.Survivors.Naruto.Components;
using NarutoMod.Survivors.Naruto.Clones;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    /// <summary>
    /// Holds at most one anti-gravity grant per instance; `on` records whether that grant is
    /// currently applied.
    /// </summary>
    internal class Hover
    {
        private RoR2.CharacterMotor motor;
        private bool on;
        public void Set(RoR2.CharacterMotor m, bool want)
        {
            // Asking for the state it is already in does nothing, so repeated calls can never push
            // the counter more than one away from where it started; a missing motor is also a
            // no-op.
            if (want == on || !m) { return; }
            motor = m; on = want;
            // The gravity parameters are changed on a local copy and then assigned back, so the
            // motor sees the new count.
            var g = m.gravityParameters;
            g.channeledAntiGravityGranterCount += want ? 1 : -1;
            m.gravityParameters = g;
        }
        public void Release()
        {
            // Only undoes a grant this instance made, on the motor stored when it was granted.
            if (on) { Set(motor, false); }
        }
    }

    internal static class FormTech
    {
        /// <summary>
        /// Coefficient of a fully charged rasengan: base damage plus the per-second bonus times the
        /// controller's max charge time, e.g. base 3, 2 per second and 1.5 s gives 3 + 2 × 1.5 = 6.
        /// </summary>
        public static float MaxRasenganCoef(NarutoChakraController c)
            => NarutoTuning.RasenganDamage.Value + NarutoTuning.RasenganDamagePerChargeSecond.Value * RasenganCharge.MaxChargeFor(c);

        public static bool Held(GameObject go)
        {
            var ability = NarutoFormAbility.Of(go);
            // False when the object has no NarutoFormAbility.
            return ability && ability.KeyHeld;
        }
    }

    /// <summary>
    /// Held form key. Nine-Tails: the big rasengan, charged while the key is held, with a leak that
    /// brightens with the charge; release goes into <see cref="NineTailsRasenganDash"/> — no lock-on.
    /// </summary>
    public class NineTailsRasenganCharge : RasenganCharge, IFormTechnique
    {
        protected override float ChakraPerSecond => NarutoTuning.FormTechChakraPerSecond.Value;
        protected override bool UsePhases => false;
        protected override bool AllowTap => false;
        protected override bool AllowLockOn => false;
        protected override float MinHoldSeconds => NarutoTuning.NtRasenganFormTime.Value;
        protected override bool HeldKey() => FormTech.Held(gameObject);
        /// <summary>
        /// The 0.1 s floor keeps maxCharge positive even if the tuning value is zero or negative.
        /// </summary>
        protected override float MaxChargeSeconds() => Mathf.Max(0.1f, NarutoTuning.NtRasenganChargeSeconds.Value);
        protected override float ChargeRate() => 1f;
        protected override GameObject MakeOrb()
            => FormFx.NineTailsOrb(FindModelChild("RasenganPalm") ?? FindModelChild("HandR") ?? transform);
        protected override float VisualSize(float t)
            => NarutoTuning.NtRasenganSize.Value * (1f + 0.04f * Mathf.Sin(Time.time * 23f));
        protected override void TickFx(float size, float dt)
        {
            // The authority uses its tracked chargeTime; other clients estimate it from the
            // state's age, capped at maxCharge.
            float t = isAuthority ? chargeTime : Mathf.Min(fixedAge, maxCharge);
            // Leak strength rises linearly from 0.35 to 1.4 as the charge fills, e.g. half charged
            // gives 0.875; the 0.01 floor avoids dividing by zero.
            FormFx.LeakFx.SetOn(orb, Mathf.Lerp(0.35f, 1.4f, Mathf.Clamp01(t / Mathf.Max(0.01f, maxCharge))));
        }
        protected override void UpdatePose()
        {
            string want = characterBody && characterBody.isSprinting ? "RasenganBehind" : "RasenganCharge";
            // Crossfades only when the wanted pose changes, so the animation isn't restarted every
            // tick.
            if (want != armPose) { armPose = want; PlayCrossfade("RightArm, Override", want, 0.3f); }
        }
        protected override RasenganDash MakeDash() => new NineTailsRasenganDash();
    }

    /// <summary>
    /// Nine-Tails rasengan dash: fixed size, damage from the max rasengan coefficient, and a red burst
    /// on the final impact. No lock-on.
    /// </summary>
    public class NineTailsRasenganDash : RasenganDash, IFormTechnique
    {
        protected override float ComputeSize() => NarutoTuning.NtRasenganSize.Value;
        protected override float ComputeDamage()
            => FormTech.MaxRasenganCoef(NarutoClones.ChakraSource(gameObject)) * NarutoTuning.NtRasenganDamageMult.Value;
        protected override GameObject MakeOrb()
            => FormFx.NineTailsOrb(FindModelChild("RasenganPalm") ?? FindModelChild("HandR") ?? transform);
        protected override bool CancelHeld() => false;
        /// <summary>
        /// Three times the controller's max rasengan size, and never below 3.
        /// </summary>
        protected override float FinalRadius(float s) => 3f * Mathf.Max(1f, RasenganCharge.MaxSizeFor(NarutoClones.ChakraSource(gameObject)));
        public override void OnEnter()
        {
            base.OnEnter();
            // Starts the carried orb's leak at 1.6, above the charge state's top value of 1.4.
            FormFx.LeakFx.SetOn(carriedOrb, 1.6f);
        }
        protected override void ImpactFx(Vector3 pos, float radius, Vector3 dir, bool final)
        {
            base.ImpactFx(pos, radius, dir, final);
            if (final) { FormFx.RedBurst(pos, radius); }
        }
    }
}
