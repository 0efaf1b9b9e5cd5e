using System;
using EntityStates;
using RoR2;
using SurvivorFramework.Movement;
using SurvivorFramework.Net;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    /// <summary>
    /// Add-on layer over stock EntityStates.GenericCharacterMain. All base behavior is the stock character's;
    /// wall walking, the jump charge-leap sequence and flight are layered on top.
    /// </summary>
    public class NarutoMain : GenericCharacterMain
    {
        private SurfaceWalker walker;
        private bool fallingIdle;                         // airborne fall-loop pose after a leap
        private const float LeapClipSeconds = 0.625f;
        private bool charging;                            // frozen crouch/brace pose, waiting to be committed
        private bool leaping;                             // true for the duration of the jump-charge leap sequence
        private Vector3 leapVel;                          // authored velocity for the leap arc (stock grav/drag shaping)
        private float leapStart;
        private bool cloneMoving;                          // latched walk/idle state for clone animator bools
        private const float WallFlipSeconds = 0.6f;
        private float wallFlipReadyAt;                     // input buffering window after a flip
        private RoR2.EntityStateMachine weaponMachine;    // sibling machine holding the sword series states
        private string flightPose;                         // currently-asserted flight pose (poses are high-priority, don't re-assert needlessly)
        // Flight/fall state lives in NarutoAirFlags.
        private NarutoAirFlags airFlags;

        /// <summary>Deadline of a puppet charge; past it the charge is dropped. -1 = no puppet charge.</summary>
        private float puppetChargeUntil = -1f;
        /// <summary>While held past the threshold: when the charge started. -1 = not currently holding.</summary>
        private float chargeStart = -1f;
        /// <summary>Cached clone test: -1 = not yet checked, 1 = clone, 0 = not a clone.</summary>
        private int isCloneBody = -1;
        /// <summary>Time of the previous jump press, for the flight double tap. -1 = none.</summary>
        private float lastJumpPressAt = -1f;

        public override void OnEnter()
        {
            base.OnEnter();
            walker = base.GetComponent<SurfaceWalker>();
            ApplyWalkSmoothing();
        }

        private void ApplyWalkSmoothing()
        {
            float anim = NarutoTuning.AnimWalkStartSmoothing.Value;
            smoothingParameters.walkMagnitudeSmoothDamp = anim;
            smoothingParameters.forwardSpeedSmoothDamp = anim;
            smoothingParameters.rightSpeedSmoothDamp = anim;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority)
            {
                TickFlight();
            }
            if (walker && isAuthority && !Flying)
            {
                walker.Tick(GetDeltaTime());
            }
            if (isAuthority)
            {
                TickLeap(GetDeltaTime());
            }
            if (isAuthority)
            {
                NarutoAirFlags f = NarutoAirFlags.Of(gameObject);
                f.Tick(base.characterMotor, walker && walker.onWall);
                // Fall pose after walking off an edge: asserted once the walker releases in the air.
                if (f.fallPoseRequested)
                {
                    f.fallPoseRequested = false;
                    fallingIdle = true; // fall loop, same as a leap apex (stopped on land/wall below).
                }
            }
            if (isAuthority && fallingIdle && base.characterMotor && !Flying)
            {
                bool wallNow = walker && walker.onWall;
                if (base.characterMotor.isGrounded || wallNow || charging)
                {
                    fallingIdle = false;
                    if (!charging && !leaping && !OwnsFullBody(WeaponState()))
                    {
                        AnimSync.Play(base.characterBody, "FullBody, Override", "BufferEmpty", 0.12f);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards a move of the player-controlled body to its clones. Flight changes are always sent;
        /// other moves only while clones are alive.
        /// </summary>
        private void NotifyClones(Clones.CloneMove kind, Vector3 velocity)
        {
            if (!isAuthority || !base.characterBody || !base.characterBody.isPlayerControlled) return;
            Components.NarutoCloneController cc = GetComponent<Components.NarutoCloneController>();
            if (kind != Clones.CloneMove.FlyOn && kind != Clones.CloneMove.FlyOff && (!cc || cc.aliveCount <= 0))
            {
                return;
            }
            Clones.NarutoClones.RequestMove(base.characterBody, kind, velocity);
        }

        // ---------- puppet jump intents ----------

        /// <summary>Air jump (instant).</summary>
        public void PuppetAirJump()
        {
            if (!isAuthority || charging || !base.characterMotor || base.characterMotor.isGrounded) return;
            if (walker && walker.onWall) return;
            if (base.characterBody && base.characterMotor.jumpCount < base.characterBody.maxJumpCount)
            {
                base.jumpInputReceived = true;
            }
        }

        /// <summary>Ground jump (vanilla jump-button path); on a wall it performs the wall flip.</summary>
        public void PuppetJump()
        {
            if (!isAuthority || leaping || charging) return;
            if (walker && walker.onWall)
            {
                if (Time.time < wallFlipReadyAt || !walker.JumpOff()) return;
                CancelComboForJump(false);
                wallFlipReadyAt = Time.time + WallFlipSeconds;
                AnimSync.Play(base.characterBody, "FullBody, Override", "NarutoFlip", 0.05f);
                return;
            }
            if (base.characterMotor && base.characterMotor.isGrounded)
            {
                base.jumpInputReceived = true;
            }
        }

        /// <summary>Charge press/release for a puppet. A held charge is refreshed on every press and dropped
        /// after a 3s ceiling (watchdog in HandleMovements).</summary>
        public void PuppetCharge(bool on)
        {
            if (!isAuthority || leaping) return;
            if (on == puppetChargeUntil > 0f) { if (on) puppetChargeUntil = Time.time + 3f; return; }
            puppetChargeUntil = on ? Time.time + 3f : -1f;
            if (on && walker && walker.onWall) walker.hold = true; // charge-state bracing on a wall
            if (!on && walker) walker.hold = false;
            AnimSync.Play(base.characterBody, "FullBody, Override", on ? "JumpCharge" : "BufferEmpty", on ? 0.12f : 0.1f);
        }

        /// <summary>Release a leap for a puppet: lets go of any wall, cancels a sword run and starts the leap.</summary>
        public void PuppetLeap(Vector3 velocity)
        {
            if (!isAuthority || !base.characterMotor || velocity.sqrMagnitude < 1f) return;
            if (walker) { walker.hold = false; if (walker.onWall) walker.Release(Vector3.zero); }
            CancelComboForJump(false);
            BeginLeap(velocity);
        }

        public override void OnExit()
        {
            if (charging || leaping || fallingIdle)
            {
                AnimSync.PlayLocal(base.characterBody, "FullBody, Override", "BufferEmpty", 0.1f);
            }

            if (walker)
            {
                walker.hold = false;
            }

            if (puppetChargeUntil > 0f)
            {
                AnimSync.PlayLocal(base.characterBody, "FullBody, Override", "BufferEmpty", 0.1f);
            }

            charging = false;
            leaping = false;
            fallingIdle = false;
            chargeStart = -1f;
            puppetChargeUntil = -1f;
            base.OnExit();
        }

        public override bool CanExecuteSkill(GenericSkill skillSlot)
        {
            // While charging, the primary and special skills yield to the charge jump.
            if (charging && base.skillLocator
                && (skillSlot == base.skillLocator.primary
                    || skillSlot == base.skillLocator.special))
            {
                return false;
            }
            return base.CanExecuteSkill(skillSlot);
        }

        // Progressive charge style: the charge scales between tap threshold and charged max on release.
        // Pose flows entirely through the animator — clips on the FullBody override states:
        // JumpCharge (wind-up), JumpLeap (leap intro), BufferEmpty (transitions home).

        /// <summary>0..1 charge fraction from a hold duration.</summary>
        private static float LeapFraction(float held)
        {
            float lo = NarutoTuning.JumpTapThresholdSeconds.Value;
            float hi = Mathf.Max(lo + 0.05f, NarutoTuning.JumpChargedMaxSeconds.Value);
            return Mathf.Clamp01((held - lo) / (hi - lo));
        }

        private void SetChargePose(bool on)
        {
            if (on)
            {
                AnimSync.Play(base.characterBody, "FullBody, Override", "JumpCharge", 0.12f);
            }
            else
            {
                AnimSync.Play(base.characterBody, "FullBody, Override", "BufferEmpty", 0.10f);
                NotifyClones(Clones.CloneMove.ChargeCancel, Vector3.zero);
            }
        }

        /// <summary>
        /// Runs right after the stock movement handling has consumed this frame's move intent: slows the
        /// walk while slashing or charging, holds the heading during dash/dive, turns idle clones to their
        /// travel direction, drives flight, and roots the body while the weapon state is rooted.
        /// </summary>
        public override void HandleMovements()
        {
            base.HandleMovements();
            if (base.characterMotor && WeaponState() is SlashCombo)
            {
                base.characterMotor.moveDirection *= NarutoTuning.M1MoveSpeedMult.Value;
            }
            if (base.characterMotor && WeaponState() is KuramaClaw claw)
            {
                base.characterMotor.moveDirection *= claw.MoveMult;
            }
            EntityStates.EntityState ws = WeaponState();
            if (ws is RasenganDash || ws is NarutoDivePunch)
            {
                if (base.characterDirection)
                {
                    base.characterDirection.moveVector = base.characterDirection.forward; // dash/dive keep their heading
                }
            }
            if (IsCloneBody && isAuthority && base.characterDirection && !CloneBusy(ws)
                && (!walker || !walker.onWall) && !Flying)
            {
                Vector3 travel = base.characterMotor ? base.characterMotor.velocity : base.estimatedVelocity;
                travel.y = 0f;
                if (travel.sqrMagnitude > 1f)
                {
                    base.characterDirection.moveVector = travel.normalized; // clones face where they move
                }
            }
            if (puppetChargeUntil > 0f && Time.time > puppetChargeUntil && isAuthority)
            {
                PuppetCharge(false); // watchdog: drop a stale puppet charge
            }
            if (Flying && base.characterMotor && base.inputBank && isAuthority && !InDashOrDive())
            {
                FlightMovement();
            }
            if (charging || puppetChargeUntil > 0f)
            {
                if (base.characterMotor)
                {
                    float mult = NarutoTuning.JumpChargeMoveMult.Value;
                    base.characterMotor.moveDirection *= mult;
                    if (isAuthority)
                    {
                        Vector3 v = base.characterMotor.velocity;
                        base.characterMotor.velocity = new Vector3(v.x * mult, v.y, v.z * mult);
                    }
                }
            }
            if (ws is IRooted && base.characterMotor)
            {
                // Rooted: no movement at all, but the body still turns toward the aim.
                base.characterMotor.moveDirection = Vector3.zero;
                if (isAuthority)
                {
                    Vector3 v = base.characterMotor.velocity;
                    base.characterMotor.velocity = base.characterMotor.isGrounded ? new Vector3(0f, v.y, 0f) : Vector3.zero;
                }
                if (base.characterDirection)
                {
                    Vector3 aim = base.GetAimRay().direction;
                    aim.y = 0f;
                    if (aim.sqrMagnitude > 1e-4f)
                    {
                        base.characterDirection.moveVector = aim.normalized;
                    }
                }
            }
        }

        private EntityStates.EntityState WeaponState()
        {
            if (!weaponMachine)
            {
                weaponMachine = RoR2.EntityStateMachine.FindByCustomName(base.gameObject, "Weapon");
            }
            return weaponMachine ? weaponMachine.state : null;
        }

        private static bool OwnsFullBody(EntityStates.EntityState ws)
        {
            return ws is RasenganDash || ws is SlashCombo || ws is NarutoDivePunch || ws is NarutoSprintKick;
        }

        private bool InDashOrDive()
        {
            EntityStates.EntityState ws = WeaponState();
            return ws is RasenganDash || ws is NarutoDivePunch;
        }

        /// <summary>Flag accessor for NarutoMain's own authority-only checks.</summary>
        private NarutoAirFlags AirFlags => airFlags ? airFlags : (airFlags = NarutoAirFlags.Of(gameObject));
        private bool Flying => AirFlags.flying;

        private bool CanFly()
        {
            if (!NarutoTuning.FlightEnabled.Value || !base.characterBody || !base.characterBody.isPlayerControlled) return false;
            SurvivorFramework.Forms.FormController fc = GetComponent<SurvivorFramework.Forms.FormController>();
            return fc && fc.ActiveForm == Components.NarutoFormVisuals.SixPaths && base.healthComponent && base.healthComponent.alive;
        }

        private void SetFlight(bool on)
        {
            if (on == Flying) return;
            if (on)
            {
                if (walker && walker.onWall) walker.Release(Vector3.zero);
                charging = false;
                chargeStart = -1f;
                leaping = false; // flight takes over from a leap
                fallingIdle = false; // flight pose takes over on the next tick
                if (base.characterMotor)
                {
                    base.characterMotor.Motor.ForceUnground(0.1f);
                    Vector3 v = base.characterMotor.velocity;
                    base.characterMotor.velocity = new Vector3(v.x, Mathf.Max(v.y, 4f), v.z); // small kick so the body lifts off cleanly
                }
                AirFlags.SetFlying(base.characterMotor, true);
                flightPose = null; // force the asserted pose on the next tick
                NotifyClones(Clones.CloneMove.FlyOn, Vector3.zero);
            }
            else
            {
                AirFlags.SetFlying(base.characterMotor, false);
                flightPose = null;
                NotifyClones(Clones.CloneMove.FlyOff, Vector3.zero);
                fallingIdle = true; // fall pose until ground
                AnimSync.Play(base.characterBody, "FullBody, Override", "FallIdle", 0.25f);
            }
        }

        /// <summary>Keeps the flight pose in step with sprinting, and ends flight when it is no longer allowed.</summary>
        private void TickFlight()
        {
            if (Flying && base.characterBody.isPlayerControlled && !CanFly()) { SetFlight(false); return; }
            if (!Flying)
            {
                if (flightPose != null) // drop a held flight pose
                {
                    flightPose = null;
                    fallingIdle = base.characterMotor && !base.characterMotor.isGrounded;
                    AnimSync.Play(base.characterBody, "FullBody, Override", fallingIdle ? "FallIdle" : "BufferEmpty", 0.25f);
                }
                return;
            }
            const string hover = "FlyHover", fast = "FlyFast";
            string pose = base.characterBody.isSprinting ? fast : hover;
            if (OwnsFullBody(WeaponState())) { flightPose = null; return; } // strike state owns the layer; re-assert afterwards
            if (pose != flightPose)
            {
                flightPose = pose;
                AnimSync.Play(base.characterBody, "FullBody, Override", pose, 0.25f);
            }
        }

        /// <summary>
        /// Flight movement: forward input follows the full aim direction (including pitch), strafing stays
        /// horizontal, jump climbs. Velocity eases toward the wanted speed.
        /// </summary>
        private void FlightMovement()
        {
            Vector3 input = base.inputBank.moveVector;
            Vector3 aim = base.GetAimRay().direction;
            Vector3 flatAim = new Vector3(aim.x, 0f, aim.z);
            if (flatAim.sqrMagnitude < 1e-4f) flatAim = base.characterDirection ? base.characterDirection.forward : base.transform.forward;
            flatAim.Normalize();
            float fwd = Vector3.Dot(new Vector3(input.x, 0f, input.z), flatAim);
            Vector3 move = input;
            if (Mathf.Abs(input.y) < 0.001f && Mathf.Abs(fwd) > 0.001f)
            {
                Vector3 right = Vector3.Cross(Vector3.up, flatAim);
                move = aim * fwd + right * Vector3.Dot(input, right);
            }
            if (base.inputBank.jump.down) move += Vector3.up; // climb
            move = Vector3.ClampMagnitude(move, 1f);
            float speedMult = NarutoTuning.FlightSpeedMult.Value * (base.characterBody.isSprinting ? NarutoTuning.FlightSprintMult.Value : 1f);
            base.characterMotor.moveDirection = move * speedMult;
            Vector3 wanted = move * speedMult * base.characterMotor.walkSpeed;
            if (base.characterMotor.isGrounded)
            {
                base.characterMotor.Motor.ForceUnground(0.1f); // keep the body airborne while flying
                if (wanted.y < 2f) wanted.y = 2f;
                Vector3 cur = base.characterMotor.velocity;
                if (cur.y < 2f) base.characterMotor.velocity = new Vector3(cur.x, 2f, cur.z);
            }
            base.characterMotor.velocity = Vector3.MoveTowards(base.characterMotor.velocity, wanted, NarutoTuning.FlightAcceleration.Value * base.GetDeltaTime()); // eased start
            if (base.characterDirection && (fwd > 0.1f || base.characterBody.isSprinting)) base.characterDirection.moveVector = flatAim; // face flight heading
        }

        /// <summary>Commits a charged leap along the aim, pitch-clamped, scaled by charge, mastery and sprint.</summary>
        private void StartLeap(float frac, Vector3? surfaceNormal = null)
        {
            const float maxPitch = 80f * Mathf.Deg2Rad;
            Vector3 dir = base.GetAimRay().direction;
            // Wall release: if the aim points off the face, push off along the normal instead.
            if (surfaceNormal.HasValue && Vector3.Dot(dir, surfaceNormal.Value) < 0.35f)
            {
                dir = (dir - surfaceNormal.Value * Vector3.Dot(dir, surfaceNormal.Value)
                    + surfaceNormal.Value * 0.6f).normalized;
            }
            // Ceiling release: the pitch floor does not apply.
            bool ceilingRelease = surfaceNormal.HasValue && surfaceNormal.Value.y < -0.5f;
            float minPitch = NarutoTuning.JumpLeapMinPitch.Value * Mathf.Deg2Rad;
            Vector3 flat = new Vector3(dir.x, 0f, dir.z);
            if (flat.sqrMagnitude < 1e-4f) flat = base.characterDirection ? base.characterDirection.forward : base.transform.forward;
            flat.Normalize();
            float pitch = Mathf.Asin(Mathf.Clamp(dir.y, -1f, 1f));
            pitch = ceilingRelease ? Mathf.Clamp(pitch, -maxPitch, maxPitch) : Mathf.Clamp(pitch, minPitch, maxPitch);
            dir = flat * Mathf.Cos(pitch) + Vector3.up * Mathf.Sin(pitch);
            Components.NarutoChakraController chakra = GetComponent<Components.NarutoChakraController>();
            int mastery = chakra && chakra.mastery ? chakra.mastery.totalMastery : 1;
            float speedMax = Mathf.Min(NarutoTuning.JumpLeapSpeedCap.Value,
                NarutoTuning.JumpLeapSpeedMax.Value + NarutoTuning.JumpLeapSpeedPerMastery.Value * (mastery - 1));
            float speed = Mathf.Lerp(NarutoTuning.JumpLeapSpeedMin.Value, Mathf.Max(NarutoTuning.JumpLeapSpeedMin.Value, speedMax), frac);
            // Momentum carry: a sprinting launch goes faster.
            if (base.characterBody && (base.characterBody.isSprinting
                || (base.inputBank && base.inputBank.sprint.down && base.inputBank.moveVector.sqrMagnitude > 0.1f)))
            {
                speed *= NarutoTuning.JumpLeapSprintMult.Value;
            }
            if (Components.NarutoKuramaAvatar.IsActive(base.gameObject)) speed *= NarutoTuning.AvatarLeapMult.Value;
            BeginLeap(dir * speed);
            NotifyClones(Clones.CloneMove.Leap, leapVel);
        }

        private void BeginLeap(Vector3 velocity)
        {
            leapVel = velocity;
            leaping = true;
            leapStart = Time.time;
            fallingIdle = false; // jump pose takes over; re-armed when the arc peaks
            if (puppetChargeUntil > 0f) puppetChargeUntil = -1f; // the leap ends a puppet charge
            if (base.characterMotor)
            {
                base.characterMotor.Motor.ForceUnground(0.1f);
                base.characterMotor.velocity = leapVel;
                base.characterMotor.jumpCount = Mathf.Max(base.characterMotor.jumpCount, 1); // consumes the ground jump
            }
            Vector3 flat = new Vector3(velocity.x, 0f, velocity.z);
            if (base.characterDirection && flat.sqrMagnitude > 0.01f)
            {
                base.characterDirection.forward = flat.normalized; // face the leap direction
            }
            AnimSync.Play(base.characterBody, "FullBody, Override", "JumpLeap", 0.05f); // intro clip; the fall pose takes over mid air
        }

        private float LeapAge() => Time.time - leapStart;

        /// <summary>Owns the leap's velocity for its duration; ends on landing, on a wall, when the velocity is cut, or after the max time.</summary>
        private void TickLeap(float dt)
        {
            if (!leaping || !base.characterMotor) return;
            if (InDashOrDive())
            {
                leaping = false; // another state (dash/dive) displaced the body; never overwrite that
                return;
            }
            if (LeapAge() > 0.1f && walker && walker.onWall)
            {
                leaping = false;
                fallingIdle = false;
                AnimSync.Play(base.characterBody, "FullBody, Override", "BufferEmpty", 0.15f);
                return; // stopped on the wall surface; the Walker holds contact from here
            }
            float age = Time.time - leapStart;
            bool landed = age > 0.15f && base.characterMotor.isGrounded;
            bool capped = age > 0.1f && base.characterMotor.velocity.sqrMagnitude < 0.2f * leapVel.sqrMagnitude // velocity cut mid-arc: walked into a wall
                       && leapVel.sqrMagnitude > 25f;
            if (landed || capped || age > NarutoTuning.JumpLeapMaxTime.Value)
            {
                leaping = false;
                bool airborne = !base.characterMotor.isGrounded && (!walker || !walker.onWall);
                if (airborne)
                {
                    if (!fallingIdle) // intro still running: switch to the fall loop
                    {
                        AnimSync.Play(base.characterBody, "FullBody, Override", "FallIdle", 0.25f);
                    }
                }
                else
                {
                    AnimSync.Play(base.characterBody, "FullBody, Override", "BufferEmpty", 0.2f);
                }
                fallingIdle = airborne;
                return;
            }
            if (!fallingIdle) // apex reached: switch to the fall pose while still in control
            {
                if (age > LeapClipSeconds || (age > 0.2f && leapVel.y < 0f)) // clip played out, or the climb is over
                {
                    fallingIdle = true;
                    AnimSync.Play(base.characterBody, "FullBody, Override", "FallIdle", 0.3f);
                }
            }
            // Owned wholesale: stock velocity math, grav*dt then *(1-drag*dt).
            leapVel += Physics.gravity * NarutoTuning.JumpLeapGravity.Value * dt;
            leapVel *= Mathf.Max(0f, 1f - NarutoTuning.JumpLeapDrag.Value * dt);
            Vector3 intent = base.inputBank ? base.inputBank.moveVector : Vector3.zero;
            leapVel += new Vector3(intent.x, 0f, intent.z) * NarutoTuning.JumpLeapAirControl.Value * dt; // gentle steering
            base.characterMotor.velocity = leapVel - Physics.gravity * dt; // offset the motor's own gravity step
        }

        public override void UpdateAnimationParameters()
        {
            base.UpdateAnimationParameters();
            // Clones drive the locomotion blend from their own velocity; idle zeroes the blend explicitly.
            if (base.modelAnimator && !(walker && walker.onWall) && IsCloneBody)
            {
                Vector3 v = base.estimatedVelocity;
                v.y = 0f;
                float sp = v.magnitude;
                cloneMoving = cloneMoving ? sp > 0.45f : sp > 1f;
                if (!cloneMoving)
                {
                    base.modelAnimator.SetBool(RoR2.AnimationParameters.isMoving, false);
                    base.modelAnimator.SetFloat(RoR2.AnimationParameters.forwardSpeed, 0f);
                    base.modelAnimator.SetFloat(RoR2.AnimationParameters.rightSpeed, 0f);
                }
                else
                {
                    Vector3 forward = base.characterDirection ? base.characterDirection.animatorForward : base.transform.forward;
                    forward.y = 0f;
                    if (forward.sqrMagnitude < 1e-4f) forward = base.transform.forward;
                    forward.Normalize();
                    Vector3 rightDir = Vector3.Cross(Vector3.up, forward);
                    Vector2 dir = new Vector2(Vector3.Dot(v, forward), Vector3.Dot(v, rightDir)).normalized;
                    // Pure forward regardless of steering.
                    dir = new Vector2(1f, 0f);
                    base.modelAnimator.SetBool(RoR2.AnimationParameters.isMoving, true);
                    base.modelAnimator.SetFloat(RoR2.AnimationParameters.forwardSpeed, dir.x);
                    base.modelAnimator.SetFloat(RoR2.AnimationParameters.rightSpeed, dir.y);
                    // Run pose speed from the clone's own speed, clamped around its walk speed.
                    float walkSpeed = base.characterMotor ? base.characterMotor.walkSpeed : base.characterBody.moveSpeed;
                    base.modelAnimator.SetFloat(RoR2.AnimationParameters.walkSpeed, Mathf.Clamp(sp, walkSpeed * 0.35f, walkSpeed * 1.3f));
                }
            }

            // Rooted: the animator shows no movement or sprint.
            if (base.modelAnimator && WeaponState() is IRooted)
            {
                base.modelAnimator.SetBool(RoR2.AnimationParameters.isMoving, false);
                base.modelAnimator.SetBool(RoR2.AnimationParameters.isSprinting, false);
                base.modelAnimator.SetFloat(RoR2.AnimationParameters.forwardSpeed, 0f);
                base.modelAnimator.SetFloat(RoR2.AnimationParameters.rightSpeed, 0f);
                return;
            }

            if (!walker || !walker.onWall || !base.modelAnimator) return;
            // On a wall: grounded, moving by the velocity along the surface.
            bool moving = Vector3.ProjectOnPlane(base.isAuthority && base.characterMotor
                ? base.characterMotor.velocity
                : base.estimatedVelocity, walker.surfaceNormal).magnitude > 0.5f;
            base.modelAnimator.SetBool(RoR2.AnimationParameters.isGrounded, true);
            base.modelAnimator.SetBool(RoR2.AnimationParameters.isMoving, moving);
            base.modelAnimator.SetFloat(RoR2.AnimationParameters.forwardSpeed, moving ? 1f : 0f);
            base.modelAnimator.SetFloat(RoR2.AnimationParameters.rightSpeed, 0f);
            base.modelAnimator.SetFloat(RoR2.AnimationParameters.upSpeed, 0f);
        }

        /// <summary>True while the clone's weapon machine runs anything but idle.</summary>
        private static bool CloneBusy(EntityStates.EntityState ws) => ws != null && !(ws is EntityStates.Idle);
        private bool IsCloneBody
        {
            get
            {
                if (isCloneBody < 0)
                {
                    isCloneBody = Clones.NarutoClones.IsClone(base.gameObject) ? 1 : 0;
                }
                return isCloneBody == 1;
            }
        }

        /// <summary>
        /// Jump handling: a double tap toggles flight where allowed; on the ground or a wall, a held jump
        /// charges a leap released on letting go, a short tap is a normal jump (or a flip on a wall).
        /// </summary>
        public override void ProcessJump()
        {
            if (WeaponState() is IRooted) return; // crippled/chained: no jumps at all
            if (isAuthority && jumpInputReceived)
            {
                if (Flying || CanFly())
                {
                    // Double-tap jump toggles flight.
                    float tap = NarutoTuning.FlightDoubleTapSeconds.Value;
                    if (lastJumpPressAt > 0f && Time.time - lastJumpPressAt < tap)
                    { jumpInputReceived = false; lastJumpPressAt = -1f; SetFlight(!Flying); return; }
                    lastJumpPressAt = Time.time;
                }
            }
            if (Flying) { jumpInputReceived = false; return; } // flight owns the jump button outright
            if (isAuthority && jumpInputReceived && InDashOrDive()) { jumpInputReceived = false; return; }
            bool onWall = walker && walker.onWall;
            if (isAuthority && base.characterMotor && base.inputBank && base.characterBody && base.characterBody.isPlayerControlled)
            {
                bool canCharge = onWall || base.characterMotor.isGrounded;
                if (!canCharge && chargeStart >= 0f) // walked off a ledge mid-charge: let go
                {
                    chargeStart = -1f;
                    if (charging)
                    {
                        charging = false;
                        if (walker) walker.hold = false;
                        SetChargePose(false);
                    }
                }
                // Arming: catch the press this frame.
                if (canCharge && chargeStart < 0f && jumpInputReceived)
                {
                    jumpInputReceived = false; // claimed: the stock jump must not also fire off this press
                    if (onWall && Time.time < wallFlipReadyAt) return; // ignore jump inputs until the buffer window passes
                    chargeStart = Time.time;
                }
                if (chargeStart >= 0f)
                {
                    float held = Time.time - chargeStart;
                    if (base.inputBank.jump.down)
                    {
                        jumpInputReceived = false; // held charge: nothing else may consume the press
                        if (!charging && held >= NarutoTuning.JumpTapThresholdSeconds.Value)
                        {
                            charging = true;
                            if (onWall) walker.hold = true; // brace on a wall
                            SetChargePose(true);
                            NotifyClones(Clones.CloneMove.ChargeStart, Vector3.zero);
                        }
                        return;
                    }
                    chargeStart = -1f;
                    if (charging)
                    {
                        charging = false; // commit on release
                        Vector3? surf = null;
                        if (onWall)
                        {
                            surf = walker.surfaceNormal;
                            walker.Release(Vector3.zero);
                        }
                        CancelComboForJump(false);
                        StartLeap(LeapFraction(held), surf);
                        return;
                    }
                    if (onWall) // tap on a wall: flip off it
                    {
                        jumpInputReceived = false;
                        if (walker.JumpOff())
                        {
                            NotifyClones(Clones.CloneMove.Jump, Vector3.zero);
                            CancelComboForJump(false);
                            wallFlipReadyAt = Time.time + WallFlipSeconds; // buffer window for jump input after a flip
                            AnimSync.Play(base.characterBody, "FullBody, Override", "NarutoFlip", 0.05f);
                        }
                        return;
                    }
                    jumpInputReceived = true; // hold too short to charge: a normal jump
                }
            }
            if (leaping && jumpInputReceived) // interrupting a leap into another jump
            {
                leaping = false;
                fallingIdle = false;
                AnimSync.Play(base.characterBody, "FullBody, Override", "BufferEmpty", 0.1f);
            }
            // A jump happened exactly when jumpCount climbed.
            bool wasAirborne = base.characterMotor && !base.characterMotor.isGrounded;
            int jumpsBefore = base.characterMotor ? base.characterMotor.jumpCount : 0;
            base.ProcessJump();
            bool jumpedAway = base.characterMotor && base.characterMotor.jumpCount > jumpsBefore;
            if (jumpedAway)
            {
                CancelComboForJump(!wasAirborne);
                NotifyClones(wasAirborne ? Clones.CloneMove.AirJump : Clones.CloneMove.Jump, Vector3.zero);
            }
            if (wasAirborne && jumpedAway) AnimSync.Play(base.characterBody, "FullBody, Override", "NarutoSpinJump", 0.05f);
        }

        /// <summary>Cancel a running sword combo or sprint sword dash so a jump takes the body immediately.</summary>
        private void CancelComboForJump(bool clearFullBody)
        {
            if (!isAuthority) return;
            if (!(WeaponState() is SlashCombo) && !(WeaponState() is NarutoSprintKick) || !weaponMachine) return;
            weaponMachine.SetNextStateToMain();
            if (clearFullBody) AnimSync.Play(base.characterBody, "FullBody, Override", "BufferEmpty", 0.1f);
        }
    }
}
