/*
 * The handgun: a fifth into the state one bullet flies along the aim for 420% damage; the state
 * lasts 0.6s, shortened by attack speed.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    /// <summary>
    /// Fires one hitscan bullet per use on the authority copy, then returns its machine to the main
    /// state, timing everything from fixedAge against a duration scaled by attack speed.
    /// </summary>
    public class Shoot : BaseSkillState
    {
        private const float DamageCoefficient = 4.2f;
        private const float BaseDuration = 0.6f;
        private const float FireFraction = 0.2f;
        private const float Range = 256f;

        private float duration;
        private bool fired;

        public override void OnEnter()
        {
            base.OnEnter();
            // At attack speed 1.5 this gives 0.6 / 1.5 = 0.4 s, so the shot comes at 0.08 s.
            duration = BaseDuration / attackSpeedStat;
            // Aim mode lasts a second beyond the state.
            StartAimMode(duration + 1f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The fired flag is set on every copy, so Fire runs only once even where it builds no
            // bullet.
            if (!fired && fixedAge >= duration * FireFraction) Fire();
            // Only the authority ends the state.
            if (fixedAge >= duration && isAuthority) outer.SetNextStateToMain();
        }

        private void Fire()
        {
            fired = true;
            if (!isAuthority) return;

            Ray aimRay = GetAimRay();
            new BulletAttack
            {
                owner = gameObject,
                weapon = gameObject,
                origin = aimRay.origin,
                aimVector = aimRay.direction,
                damage = DamageCoefficient * damageStat,
                procCoefficient = 1f,
                force = 800f,
                isCrit = RollCrit(),
                maxDistance = Range
            }.Fire();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
