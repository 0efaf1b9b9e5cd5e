/*
 * Runs the Tailed-Beast form technique around one sphere that grows with the charge. While the key
 * is held, the charge state turns elapsed time into a fraction of maxCharge; that fraction sets
 * the sphere size, the leak strength and whether the arm is raised. On release the dash works out
 * its own fraction from chargeTime and the tuning charge seconds, and uses it to scale size,
 * damage and final blast radius. The dash flashsteps, and on its final impact it shows only the
 * tbbExplosion effect, in place of the base impact visuals.
 */
using UnityEngine;
using RoR2;
using RoR2.Projectile;
using NarutoMod.Survivors.Naruto.Components;
using NarutoMod.Survivors.Naruto.Clones;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    /// <summary>
    /// Held form key. Tailed-Beast Rasengan: one big sphere that grows with the charge; release goes
    /// into <see cref="TailedBeastRasenganDash"/>.
    /// </summary>
    public class TailedBeastRasenganCharge : RasenganCharge, IFormTechnique
    {
        /// <summary>
        /// Size runs from 40% to 100% of TbbRasenganSize, e.g. size 10 at half charge gives 10 ×
        /// 0.7 = 7.
        /// </summary>
        public static float SizeAt(float frac) => NarutoTuning.TbbRasenganSize.Value * Mathf.Lerp(0.4f, 1f, Mathf.Clamp01(frac));

        protected override float ChakraPerSecond => NarutoTuning.FormTechChakraPerSecond.Value;
        protected override bool UsePhases => false;
        protected override bool AllowTap => false;
        protected override bool AllowLockOn => false;
        protected override float MinHoldSeconds => 0.5f;
        protected override bool HeldKey() => FormTech.Held(gameObject);
        /// <summary>
        /// Floored at TapThreshold so the charge time can't fall below the tap window.
        /// </summary>
        protected override float MaxChargeSeconds() => Mathf.Max(TapThreshold, NarutoTuning.TbbRasenganChargeSeconds.Value);
        protected override float ChargeRate() => 1f;
        /// <summary>
        /// Non-authority clients build the fraction from the state's age; SizeAt clamps it to 1.
        /// </summary>
        protected override float VisualSize(float t) => SizeAt((isAuthority ? t : fixedAge) / Mathf.Max(0.01f, maxCharge));
        protected override GameObject MakeOrb()
            => FormFx.TailedBeastOrb(FindModelChild("RasenganPalm") ?? FindModelChild("HandR") ?? transform, true);
        protected override void TickFx(float size, float dt)
        {
            float f = Mathf.Clamp01((isAuthority ? chargeTime : fixedAge) / Mathf.Max(0.01f, maxCharge));
            // The leak stays strong at 1.2 while charging and drops to 0.25 once fully charged.
            FormFx.LeakFx.SetOn(orb, f >= 1f ? 0.25f : 1.2f);
        }
        protected override void UpdatePose()
        {
            float frac = Mathf.Clamp01((isAuthority ? chargeTime : fixedAge) / Mathf.Max(0.01f, maxCharge));
            string want = characterBody && characterBody.isSprinting ? "RasenganBehind"
                        : frac > 0.55f ? "RasenganRaise" : "RasenganCharge";
            if (want != armPose) { armPose = want; PlayCrossfade("RightArm, Override", want, 0.3f); }
        }
        protected override RasenganDash MakeDash() => new TailedBeastRasenganDash();
        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound("Play_voidman_m2_chargeUp", gameObject);
        }
    }

    /// <summary>
    /// Tailed-Beast Rasengan dash. Size, damage and final radius scale with the charge fraction
    /// (see <see cref="TailedBeastRasenganCharge.SizeAt"/>); it flashsteps and detonates with knockback.
    /// </summary>
    public class TailedBeastRasenganDash : RasenganDash, IFormTechnique
    {
        /// <summary>
        /// Uses its own denominator with a 0.2 s floor, not the charge state's maxCharge.
        /// </summary>
        private float Frac => Mathf.Clamp01(chargeTime / Mathf.Max(0.2f, NarutoTuning.TbbRasenganChargeSeconds.Value));

        /// <summary>
        /// With no charge time the size uses fraction 0.8, which is 0.88 of full size.
        /// </summary>
        protected override float ComputeSize() => TailedBeastRasenganCharge.SizeAt(chargeTime > 0f ? Frac : 0.8f);
        /// <summary>
        /// Frac is used directly here, so damage runs from 60% at zero charge to 100% at full, e.g.
        /// half charge gives ×0.8.
        /// </summary>
        protected override float ComputeDamage() =>
            FormTech.MaxRasenganCoef(NarutoClones.ChakraSource(gameObject)) * NarutoTuning.TbbRasenganDamageMult.Value
            * Mathf.Lerp(0.6f, 1f, Frac);
        protected override GameObject MakeOrb()
            => FormFx.TailedBeastOrb(FindModelChild("RasenganPalm") ?? FindModelChild("HandR") ?? transform, false);
        protected override bool CancelHeld() => false;
        protected override float GrindRadius(float s) => 1.2f * s;
        /// <summary>
        /// Interpolates between the min and max tuning radii by the charge fraction.
        /// </summary>
        protected override float FinalRadius(float s) => Mathf.Lerp(NarutoTuning.TbbRasenganRadius.Value, NarutoTuning.TbbRasenganRadiusMax.Value, Frac);
        protected override float FinalForce => 3500f;
        protected override bool FlashStep => true;
        public override void OnEnter()
        {
            base.OnEnter();
            FormFx.LeakFx.SetOn(carriedOrb, 0.2f);
        }

        protected override void ImpactFx(Vector3 pos, float radius, Vector3 dir, bool final)
        {
            // The base effect is not called, so non-final impacts show nothing here, and the final
            // one is skipped when the explosion prefab is missing.
            if (final && FormFx.tbbExplosion)
            {
                EffectManager.SpawnEffect(FormFx.tbbExplosion,
                    new EffectData { origin = pos, scale = radius }, true);
            }
        }
    }
}
