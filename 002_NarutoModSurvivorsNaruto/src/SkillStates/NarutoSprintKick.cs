/*
 * Configures a melee swing from tuning values and turns the body to face a flattened aim
 * direction. During the early part of the swing it pushes the body that way through root motion,
 * before the base attack logic runs each tick. The count of hits landed on the authority is passed
 * to ChakraLeech.
 */
using EntityStates;
using NarutoMod.Modules.BaseStates;
using RoR2;
using UnityEngine;
using static NarutoMod.Modules.BaseStates.BaseMeleeAttack;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    // Spinning sprint kick: moves you forward through the swing.
    public class NarutoSprintKick : BaseMeleeAttack
    {
        const float HitStart = 0.18f;
        const float HitEnd = 0.36f;
        const float Stretch = 1f; // clip speed scales to baseDuration
        Vector3 dashDir;

        public override void OnEnter()
        {
            hitboxGroupName = "SwordGroup";
            damageType = DamageTypeCombo.GenericPrimary;
            damageCoefficient = NarutoTuning.SprintkickDamage.Value;
            procCoefficient = 1f;
            pushForce = 900f;
            bonusForce = Vector3.zero;
            baseDuration = NarutoTuning.SprintkickDuration.Value;
            attackStartPercentTime = HitStart;
            attackEndPercentTime = HitEnd;
            earlyExitPercentTime = 0.6f;
            hitStopDuration = 0.05f;
            attackRecoil = 0.5f;
            hitHopVelocity = 4f;
            swingSoundString = "HenrySwordSwing";
            hitSoundString = "";
            muzzleString = "SwingCenter";
            playbackRateParam = "Slash.playbackRate";
            swingEffectPrefab = null;
            hitEffectPrefab = NarutoAssets.swordHitImpactEffect;
            impactSound = NarutoAssets.swordHitSoundEvent.index;

            // Everything above is assigned before this call, so the base entry code starts from
            // these values.
            base.OnEnter();

            // Sprinting auto-ends; a kick replaces it.
            if (isAuthority && characterBody) characterBody.isSprinting = false;

            // Dash toward aim (or facing), flattened to the ground plane.
            Vector3 face = characterDirection ? characterDirection.forward : transform.forward;
            Vector3 aim = GetAimRay().direction;
            aim.y = 0f;
            // Below 0.01 squared length (horizontal aim under 0.1, as when looking nearly straight
            // up or down), the facing direction is used instead, so normalizing never runs on a
            // near-zero vector.
            dashDir = (aim.sqrMagnitude > 0.01f ? aim : new Vector3(face.x, 0f, face.z)).normalized;
            if (characterDirection) characterDirection.forward = dashDir;
        }

        protected override void OnEnemiesHitAuthority(int count) => ChakraLeech.OnHits(gameObject, count);

        protected override void PlayAttackAnimation()
        {
            // With Stretch at 1, the clip plays over the full attack duration.
            PlayCrossfade("FullBody, Override", "NarutoKumite4", playbackRateParam, duration * Stretch, 0.06f);
        }

        // Skip BaseMeleeAttack's swing trail.
        protected override void PlaySwingEffect() { }

        public override void FixedUpdate()
        {
            // The dash spans the time up to the end of the hit window, floored at 0.05 s, and the
            // root motion added each tick sums to the tuned distance. Example: duration 0.5 gives
            // 0.18 s, so a distance of 6 moves about 33 units per second.
            float active = Mathf.Max(0.05f, HitEnd * duration);
            if (isAuthority && characterMotor && stopwatch < active)
            {
                // Push through root motion and keep facing the dash direction.
                characterMotor.rootMotion += dashDir * (NarutoTuning.SprintkickDashDistance.Value / active) * GetDeltaTime();
                if (characterDirection)
                {
                    characterDirection.forward = dashDir;
                    characterDirection.moveVector = dashDir;
                }
            }
            base.FixedUpdate();
        }
    }
}
