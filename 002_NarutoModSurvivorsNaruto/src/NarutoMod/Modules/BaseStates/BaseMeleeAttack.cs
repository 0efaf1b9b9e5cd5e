/*
 * A melee swing through one of the model's hitbox groups. A subclass sets the fields before
 * base.OnEnter and plays its swing in PlayAttackAnimation. duration is baseDuration over attack
 * speed; the hitbox is live from attackStartPercentTime to attackEndPercentTime of it (checked at
 * least once even when a frame jumps past the window). Opening the window plays the swing sound,
 * the swing effect at the muzzle child and the recoil. Every hit check on the authority reports its
 * count of newly hit enemies to OnEnemiesHitAuthority, and a check that strikes someone gives the
 * hit feedback: hit sound, a small hop (once, when airborne) and a hit-stop that holds the body and
 * the swing's animation still for hitStopDuration. stopwatch is the swing time run outside
 * hit-stop. Past earlyExitPercentTime any skill may cut in (the next combo step); the swing ends
 * at duration. swingIndex is the combo step, set by the stepped skill.
 */
using System.Collections.Generic;
using EntityStates;
using RoR2;
using RoR2.Audio;
using RoR2.Skills;
using UnityEngine;

namespace NarutoMod.Modules.BaseStates
{
    public class BaseMeleeAttack : BaseSkillState, SteppedSkillDef.IStepSetter
    {
        public int swingIndex;

        protected string hitboxGroupName;
        protected DamageTypeCombo damageType;
        protected float damageCoefficient;
        protected float procCoefficient;
        protected float pushForce;
        protected Vector3 bonusForce;
        protected float baseDuration;

        protected float attackStartPercentTime;
        protected float attackEndPercentTime;
        protected float earlyExitPercentTime;

        protected float hitStopDuration;
        protected float attackRecoil;
        protected float hitHopVelocity;

        protected string swingSoundString;
        protected string hitSoundString;
        protected string muzzleString;
        protected string playbackRateParam;
        protected GameObject swingEffectPrefab;
        protected GameObject hitEffectPrefab;
        protected NetworkSoundEventIndex impactSound;

        protected float duration;
        protected float stopwatch;

        private OverlapAttack attack;
        private readonly List<HurtBox> hitResults = new List<HurtBox>();
        private bool hasFired;
        private bool hasHopped;
        private bool inHitPause;
        private float hitPauseTimer;
        private Vector3 storedVelocity;
        private float storedPlaybackRate;
        private Animator animator;

        public void SetStep(int i)
        {
            swingIndex = i;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            animator = GetModelAnimator();
            StartAimMode(0.5f + duration);

            PlayAttackAnimation();

            attack = new OverlapAttack
            {
                damageType = damageType,
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = damageCoefficient * damageStat,
                procCoefficient = procCoefficient,
                hitEffectPrefab = hitEffectPrefab,
                forceVector = bonusForce,
                pushAwayForce = pushForce,
                hitBoxGroup = FindHitBoxGroup(hitboxGroupName),
                isCrit = RollCrit(),
                impactSound = impactSound
            };
        }

        protected virtual void PlayAttackAnimation()
        {
        }

        protected virtual void PlaySwingEffect()
        {
            Transform muzzle = FindModelChild(muzzleString);
            if (!muzzle) muzzle = transform;
            EffectManager.SpawnEffect(swingEffectPrefab, new EffectData { origin = muzzle.position, rotation = muzzle.rotation }, false);
        }

        protected virtual void OnHitEnemyAuthority()
        {
            Util.PlaySound(hitSoundString, gameObject);

            if (!hasHopped)
            {
                if (characterMotor && !characterMotor.isGrounded && hitHopVelocity > 0f) SmallHop(characterMotor, hitHopVelocity);
                hasHopped = true;
            }

            if (!inHitPause && hitStopDuration > 0f)
            {
                storedVelocity = characterMotor ? characterMotor.velocity : Vector3.zero;
                storedPlaybackRate = animator ? animator.GetFloat(playbackRateParam) : 1f;
                hitPauseTimer = hitStopDuration / attackSpeedStat;
                inHitPause = true;
            }
        }

        // the number of enemies each authority hit check newly struck
        protected virtual void OnEnemiesHitAuthority(int count)
        {
        }

        private void ExitHitPause()
        {
            inHitPause = false;
            if (characterMotor) characterMotor.velocity = storedVelocity;
            if (animator) animator.SetFloat(playbackRateParam, storedPlaybackRate);
        }

        private void FireAttack()
        {
            if (!hasFired)
            {
                hasFired = true;
                Util.PlayAttackSpeedSound(swingSoundString, gameObject, attackSpeedStat);
                PlaySwingEffect();
                if (isAuthority) AddRecoil(-1f * attackRecoil, -2f * attackRecoil, -0.5f * attackRecoil, 0.5f * attackRecoil);
            }

            if (!isAuthority) return;
            hitResults.Clear();
            if (attack.Fire(hitResults))
            {
                OnHitEnemyAuthority();
                OnEnemiesHitAuthority(hitResults.Count);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (inHitPause)
            {
                hitPauseTimer -= GetDeltaTime();
                if (characterMotor) characterMotor.velocity = Vector3.zero;
                if (animator) animator.SetFloat(playbackRateParam, 0f);
                if (hitPauseTimer <= 0f) ExitHitPause();
            }
            else
            {
                stopwatch += GetDeltaTime();
            }

            bool windowOpen = stopwatch >= duration * attackStartPercentTime;
            bool windowClosed = stopwatch >= duration * attackEndPercentTime;
            if (windowOpen && (!windowClosed || !hasFired)) FireAttack();

            if (stopwatch >= duration && isAuthority) outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            if (inHitPause) ExitHitPause();
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return stopwatch >= duration * earlyExitPercentTime ? InterruptPriority.Any : InterruptPriority.Skill;
        }
    }
}
