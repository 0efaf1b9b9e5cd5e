/*
 * Runs one swing of the four-step primary combo, or hands off to a dive punch when the swing
 * starts in the air. OnEnter fixes grounded or air timing once and sets damage and force from the
 * swing index, then StartLunge may arm a short snap toward a target that is out of reach.
 * FixedUpdate drives that snap, or otherwise the per-swing step-in boost, and caps fall speed in
 * air swings before the base melee state runs. Facing follows the move stick except while a lunge
 * target is held.
 */
using EntityStates;
using NarutoMod.Modules;
using NarutoMod.Modules.BaseStates;
using NarutoMod.Survivors.Naruto.Clones;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    public class SlashCombo : BaseMeleeAttack
    {
        private const int Finisher = 3;

        // swingIndex clamped to 0..3; the finisher is index 3
        private int Step { get { return Mathf.Clamp(swingIndex, 0, Finisher); } }

        /// <summary>
        /// Both tables are indexed by Step, so entry 0 is the first swing and entry 3 the finisher.
        /// </summary>
        private static readonly string[] Anims = { "NarutoKumite4", "NarutoKumite1", "NarutoKumite2", "NarutoKumite3" };
        private static readonly string[] AirAnims = { "NarutoAirKumite1", "NarutoAirKumite1M", "NarutoAirUzumaki2", "NarutoAirKumite2" };

        // how far each swing boosts you toward the facing: strength, start, end
        private static readonly float[,] StepIn = { { 0.35f, 0.00f, 0.20f }, { 0.60f, 0.00f, 0.24f }, { 1.35f, 0.00f, 0.36f }, { 0.75f, 0.13f, 0.45f } };

        // animation length multiplier per swing
        private static readonly float[] AnimStretch = { 1.00f,1.00f, 1.00f,1.00f };

        // duration, hitbox start, hitbox end, early exit
        private static readonly float[,] Timing = { { 0.55f, 0.18f, 0.36f, 0.50f }, { 0.45f, 0.18f, 0.36f, 0.55f }, { 0.55f, 0.32f, 0.50f, 0.62f }, { 0.60f, 0.25f, 0.42f, 0.8f } };
        // the same for air swings
        private static readonly float[,] AirTiming = { { 0.42f, 0.26f, 0.44f, 0.60f }, { 0.42f, 0.26f, 0.44f, 0.60f }, { 0.45f, 0.06f, 0.26f, 0.55f }, { 0.60f, 0.45f, 0.60f, 0.85f } };

        /// <summary>
        /// Set when OnEnter hands off to the dive punch; FixedUpdate then does nothing, since the
        /// base state was never entered.
        /// </summary>
        bool redirected;
        /// <summary>
        /// Chosen once in OnEnter so timing, step-in and animation stay consistent for the whole
        /// swing, even after landing.
        /// </summary>
        bool airborne;

        /// <summary>
        /// Distance, plus the target's body radius, at which a lunge is not needed or stops.
        /// </summary>
        const float MeleeReach = 3f;
        const float MaxLungeTime = 0.18f;
        RoR2.HurtBox lungeTarget;
        float lungeTimer;

        void FaceMoveDirection(bool cancelAim)
        {
            if (!isAuthority || !inputBank || !characterDirection || lungeTarget) return;
            Vector3 intent = inputBank.moveVector;
            intent.y = 0;
            if (intent.sqrMagnitude < 0.04f) return;
            // drop the aim lock so the turn sticks
            if (cancelAim && characterBody) characterBody.SetAimTimer(0f);
            characterDirection.forward = intent.normalized;
        }

        public override void OnEnter()
        {
            var air = NarutoAirFlags.Of(gameObject);
            if (characterMotor)
            {
                if (!OnSurface(gameObject) || air.flying)
                {
                    if (isAuthority)
                    {
                        bool sprinting = air.sprintAtPrimary;
                        // The dive is limited to one per airborne window, and while flying it also
                        // needs the sprintAtPrimary flag.
                        bool canDive = !air.divePunchUsed && (!air.flying || sprinting);
                        var dive = canDive ? NarutoDivePunch.FindTarget(gameObject, GetTeam(), GetAimRay(),
                                                                        characterBody ? characterBody.corePosition : transform.position) : null;
                        // With no target found, a flying character still gets the dive as a free
                        // dash.
                        if (dive || (canDive && air.flying))
                        {
                            redirected = true;
                            air.divePunchUsed = true;   // one-use per airborne window
                            // Returning here skips base.OnEnter entirely; redirected keeps
                            // FixedUpdate from driving a swing that never started.
                            outer.SetNextState(new NarutoDivePunch { target = dive, freeDash = !dive });
                            return;
                        }
                        // A target further below than the dive's height tolerance gets the axe kick.
                        Vector3 from = characterBody ? characterBody.corePosition : transform.position;
                        // The dive's search keeps only targets above from.y less its tolerance; given a floor
                        // at the bottom of the world, it keeps targets at any height.
                        Vector3 worldBottom = Vector3.down * float.MaxValue;
                        var low = air.flying ? null : NarutoDivePunch.FindTarget(gameObject, GetTeam(), GetAimRay(), worldBottom);
                        if (low && low.healthComponent && low.healthComponent.body
                            && low.healthComponent.body.corePosition.y < from.y - NarutoTuning.DivepunchHeightTolerance.Value)
                        {
                            redirected = true;
                            outer.SetNextState(new NarutoAirKick());
                            return;
                        }
                    }
                }
            }
            hitboxGroupName = "SwordGroup";
            damageType = DamageTypeCombo.GenericPrimary;

            bool finisher = Step == Finisher;
            // Example: with a hit damage of 2 and a finisher multiplier of 1.5, swings 0 to 2 use
            // a coefficient of 2 and the finisher uses 3.
            damageCoefficient = NarutoTuning.M1HitDamage.Value * (finisher ? NarutoTuning.M1FinisherMult.Value : 1f);
            procCoefficient = 1f;
            pushForce = finisher ? 1200f : 300f;
            // Only the finisher adds knockback: 700 upward plus 1500 along the aim direction.
            bonusForce = finisher ? UnityEngine.Vector3.up * 700f + GetAimRay().direction * 1500f
                                  : UnityEngine.Vector3.zero;

            // decide airborne once, before base.OnEnter plays the animation.
            // the first 0.3s after liftoff still counts as grounded
            airborne = characterMotor && (NarutoAirFlags.Of(gameObject).flying || (!OnSurface(gameObject) && Run.FixedTimeStamp.now - characterMotor.lastGroundedTime > 0.3f));
            var t = airborne ? AirTiming : Timing;

            if (!airborne) hitHopVelocity = 0f;
            // Example: grounded swing 2 with a scale of 1 lasts 0.55s, and its hitbox opens at 32%
            // and closes at 50% of that.
            baseDuration = t[Step, 0] * NarutoTuning.M1DurationScale.Value;
            attackStartPercentTime = t[Step, 1];
            attackEndPercentTime = t[Step, 2];
            earlyExitPercentTime = t[Step, 3];

            hitStopDuration = finisher ? 0.06f : 0.02f;
            attackRecoil = 0.5f;
            if (airborne) hitHopVelocity = finisher ? 8f : 4f;

            swingSoundString = "HenrySwordSwing";
            hitSoundString = "";
            muzzleString = "SwingCenter";
            playbackRateParam = "Slash.playbackRate";
            swingEffectPrefab = null;
            hitEffectPrefab = NarutoAssets.swordHitImpactEffect;
            impactSound = NarutoAssets.swordHitSoundEvent.index;

            // clones skip the hit effect and swing sound
            if (NarutoTuning.CloneSimplifiedEffects.Value && NarutoClones.IsClone(gameObject))
            {
                hitEffectPrefab = null;
                swingSoundString = "";
            }

            base.OnEnter();
            // Only the entry turn clears the aim timer; the per-tick turns in FixedUpdate leave it
            // running.
            FaceMoveDirection(true);
            StartLunge();
        }

        // on the ground, or riding a wall
        public static bool OnSurface(GameObject go)
        {
            var motor = go ? go.GetComponent<RoR2.CharacterMotor>() : null;
            if (motor && motor.isGrounded) return true;
            var walker = go ? go.GetComponent<SurvivorFramework.Movement.SurfaceWalker>() : null;
            return walker && walker.onWall;
        }

        void StartLunge()
        {
            if (!isAuthority || swingIndex < 0) return;
            // same targeting Rasengan uses
            var target = RasenganTargeting.FindForMelee(gameObject, GetTeam(), GetAimRay(), NarutoTuning.M1LungeRange.Value);
            if (!target) return;

            float radius = target.healthComponent && target.healthComponent.body ? target.healthComponent.body.radius : 0f;
            // Example: with a reach of 3 and a target radius of 1, a target 4 units away or closer
            // gets no lunge, and the normal step-in applies instead.
            if (UnityEngine.Vector3.Distance(transform.position, target.transform.position) <= MeleeReach + radius) return;

            lungeTarget = target;
            lungeTimer = MaxLungeTime;
        }

        public override void FixedUpdate()
        {
            // A redirected swing skips everything, base.FixedUpdate included, because OnEnter
            // handed control to the dive punch.
            if (redirected) return;

            // hold the snap that StartLunge armed. rootMotion, so the motor applies it
            if (isAuthority && lungeTarget && lungeTimer > 0f && characterMotor)
            {
                float dt = GetDeltaTime();
                lungeTimer -= dt;

                var to = lungeTarget.transform.position - transform.position;
                float radius = lungeTarget.healthComponent && lungeTarget.healthComponent.body ? lungeTarget.healthComponent.body.radius : 0f;

                // Stopping only zeroes the timer; lungeTarget stays set, so the step-in boost and
                // move-direction facing stay off for the rest of this swing.
                if (to.magnitude <= MeleeReach + radius || !RasenganTargeting.Valid(lungeTarget))
                {
                    lungeTimer = 0f;
                }
                else
                {
                    var dir = to.normalized;
                    // Velocity is cleared on each lunge tick so gravity and momentum don't bend
                    // the snap; rootMotion then moves M1LungeSpeed units per second.
                    characterMotor.velocity = UnityEngine.Vector3.zero;
                    characterMotor.rootMotion += dir * NarutoTuning.M1LungeSpeed.Value * dt;
                    if (characterDirection) characterDirection.forward = dir;
                }
            }

            FaceMoveDirection(false);

            // step into it: each swing boosts you toward where you're facing, per its own values
            bool lunging = lungeTarget;
            if (isAuthority && characterMotor && !lunging)
            {
                float strength, start, end;
                if (airborne)
                {
                    strength = NarutoTuning.M1AirTravel.Value;
                    start = 0f;
                    end = attackEndPercentTime * duration;   // carry until the hitbox ends
                }
                else
                {
                    strength = StepIn[Step, 0] * NarutoTuning.M1StepInScale.Value;
                    start = StepIn[Step, 1] * duration;
                    end = StepIn[Step, 2] * duration;
                }

                // end > start guards the division below against a zero-length window.
                if (stopwatch >= start && stopwatch < end && end > start)
                {
                    var dir = characterDirection ? characterDirection.forward : transform.forward;
                    dir.y = 0; dir.Normalize();
                    // Dividing by the window spreads strength across it, so total travel equals
                    // strength whatever the duration. Example: grounded swing 2 lasting 0.55s
                    // boosts from 0 to 0.198s at 1.35/0.198, about 6.8 units per second, for about
                    // 1.35 units in all.
                    characterMotor.rootMotion += dir * (strength / (end - start)) * GetDeltaTime();
                }
            }

            // cap fall speed while an air swing runs
            if (airborne && characterMotor && isAuthority)
            {
                float terminal = NarutoTuning.M1AirFallSpeed.Value;
                // Only downward speed past the limit is clipped; rising and horizontal speed are
                // kept.
                if (characterMotor.velocity.y < -terminal)
                    characterMotor.velocity = new UnityEngine.Vector3(characterMotor.velocity.x, -terminal, characterMotor.velocity.z);
            }
            base.FixedUpdate();
        }

        protected override void OnEnemiesHitAuthority(int count)
        {
            // Passes the hit count from each authority hit check to ChakraLeech.
            ChakraLeech.OnHits(gameObject, count);
        }

        protected override void PlayAttackAnimation()
        {
            // Crossfades over 0.08s; the playback-rate parameter is driven from duration scaled by
            // AnimStretch for the current swing.
            PlayCrossfade("FullBody, Override", airborne ? AirAnims[Step] : Anims[Step], playbackRateParam, duration * AnimStretch[Step], 0.08f);
        }

        // only play a swing effect when one is set
        protected override void PlaySwingEffect()
        {
            if (swingEffectPrefab) base.PlaySwingEffect();
        }

        protected override void OnHitEnemyAuthority()
        {
            base.OnHitEnemyAuthority();
        }

        public override void OnExit()
        {
            base.OnExit();
        }
    }
}
