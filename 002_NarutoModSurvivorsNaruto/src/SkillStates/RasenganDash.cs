using System.Linq;
using EntityStates;
using NarutoMod.Survivors.Naruto.Clones;
using NarutoMod.Survivors.Naruto.Components;
using RoR2;
using SurvivorFramework.Net;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    // Active half of Rasengan. Carries the charged orb and runs to the target,
    // then grinds it (several small blasts) and finishes with a larger final
    // blast. Pressing the key again during the dash cancels it. If the dash runs
    // out before reaching anything, it turns into a flight that arcs with gravity.
    public class RasenganDash : BaseSkillState
    {
        // Seconds held before the key is released — drives orb size and reach.
        public float chargeTime;
        // Orb handed over from the charge state; spawned here when missing.
        public UnityEngine.GameObject carriedOrb;

        // Preferred target handed over by the caller; used while it is still
        // valid and lock-on is active, otherwise a new one is searched for.
        public HurtBox lockedTarget;

        private enum Phase
        {
            Dash,
            Follow,
            Grind,
            EndLag
        }

        // Base distance from the target at which the dash counts as arrived;
        // grows with orb size and the target's body radius.
        private const float ReachDistance = 1.8f;

        // Recovery before returning to the main state once the dash has ended.
        private const float EndLagSeconds = 0.25f;

        private Phase phase;
        private HurtBox target;
        private Vector3 dashDir;
        private bool airborne;
        private float offGround;

        // The originating key has to be observed released before a second
        // press counts as cancel — the key is still down on the dash's first frame.
        private bool keyReleased;
        private Vector3 flightVel;
        private Vector3 lastPos;
        private int stuckFrames;

        // How long the dash may run before switching to free flight
        // (set in OnEnter from the distance and the dash speed).
        private float maxDashTime;
        private float phaseTimer;
        private int grindHitsDone;

        // Effective orb diameter, from charge time and chakra.
        protected float size;

        // Keeps the orb ahead of the palm along the travel direction.
        private RasenganVisuals.LeadHold lead;

        // Total damage coefficient, split between the grind hits and the final blast.
        private float totalCoef;

        // Skill lock held on the chakra controller while this state runs.
        private NarutoChakraController lockOwner;

        // Flash-step in progress; the start position is kept for the arrival flash.
        private bool flashing;
        private Vector3 flashFrom;

        // Per-state override for the dash speed. The flash step sets a much
        // higher value; otherwise the tuning value is used.
        private float dashSpeedOverride = 0f;

        // Overlap query just ahead of the body: returns the first living hurtbox
        // that belongs neither to us nor to our team.
        private HurtBox ProbeContact(float radius)
        {
            Collider[] hits = Physics.OverlapSphere(base.transform.position + this.dashDir * 0.5f, radius,
                LayerIndex.entityPrecise.mask, QueryTriggerInteraction.UseGlobal);
            TeamIndex team = base.GetTeam();
            foreach (Collider col in hits)
            {
                var hb = col.GetComponent<HurtBox>();
                if (hb && hb.healthComponent && hb.healthComponent.alive
                    && hb.healthComponent != base.healthComponent && hb.teamIndex != team)
                    return hb;
            }
            return null;
        }

        // Feeds the dash pitch to the animator so the air pose tilts with the
        // travel direction.
        private void SetAimPitch()
        {
            Animator animator = base.GetModelAnimator();
            if (animator)
            {
                float pitch = Mathf.Asin(Mathf.Clamp(this.dashDir.y, -1f, 1f)) / (Mathf.PI * 0.5f);
                animator.SetFloat("NarutoAimPitch", Mathf.Clamp(pitch, -1f, 1f));
            }
        }

        // Ground pose. Override for build-specific Rasengan poses.
        protected virtual string DashPose => "RasenganDash";

        // Airborne pose — switched into once the body runs unsupported.
        protected virtual string AirPose => "RasenganAir";

        // Orb size from the charge time and the chakra source.
        protected virtual float ComputeSize() => RasenganCharge.SizeFor(chargeTime, NarutoClones.ChakraSource(base.gameObject));

        // Damage scales with how long it was charged.
        protected virtual float ComputeDamage()
        {
            return NarutoTuning.RasenganDamage.Value + NarutoTuning.RasenganDamagePerChargeSecond.Value * this.chargeTime;
        }

        // The ball to carry, spawned on the palm (or hand, or body).
        protected virtual GameObject MakeOrb() => RasenganVisuals.SpawnOrb(
            base.FindModelChild("RasenganPalm") ?? base.FindModelChild("HandR") ?? base.transform);
        protected virtual void SetOrbSize(GameObject o, float s)
        {
            RasenganVisuals.SetSize(o, s);
        }

        // Whether the cancel key is held; defaults to the skill's own key.
        protected virtual bool CancelHeld() => this.IsKeyDownAuthority();

        // Radius of each grind blast, then of the final blast, both scaled
        // by orb size.
        protected virtual float GrindRadius(float s)
        {
            return 1.5f * s;
        }
        protected virtual float FinalRadius(float s)
        {
            return 3.0f * s;
        }
        protected virtual float FinalForce => 2200f;

        // One burst VFX per blast (grind passes + final), facing the travel direction.
        protected virtual void ImpactFx(Vector3 pos, float radius, Vector3 dir, bool final)
        {
            RasenganVisuals.Impact(pos, final ? radius : radius * 0.4f, dir);
        }

        // How far in front of the palm this flavor's ImpactFx is placed.
        protected virtual float FxBackExtent(float radius, bool final)
        {
            return (final ? radius : radius * 0.4f) * 0.95f;
        }
        protected virtual void OnFinalBlast(Vector3 pos, float radius)
        {
        }

        // Runs every tick of the grind phase with the current impact point.
        protected virtual void OnGrind(Vector3 impact)
        {
        }

        // Ball radius used for the palm lead, terrain checks and impact placement.
        protected virtual float BallRadius(float s) => 0.288f * s * 0.5f;

        public override void OnEnter()
        {
            base.OnEnter();
            this.airborne = base.characterMotor && !base.characterMotor.isGrounded;
            if (this.airborne)
            {
                this.SetAimPitch();
                base.PlayCrossfade("FullBody, Override", AirPose, 0.08f);
            }
            else
            {
                base.PlayCrossfade("FullBody, Override", DashPose, 0.05f);
            }

            this.lockOwner = base.GetComponent<NarutoChakraController>();
            if (FlashStep && base.characterBody)
                FormFx.Vanish.For(base.characterBody, 0f, 0.3f);
            if (this.lockOwner) this.lockOwner.skillLock++;

            this.size = this.ComputeSize();
            this.totalCoef = this.ComputeDamage();
            if (!this.carriedOrb)
            {
                this.carriedOrb = this.MakeOrb();
            }
            this.SetOrbSize(this.carriedOrb, this.size);
            // Palm-carried: the ball leads along the travel direction (LeadHold,
            // on the orb itself, reused when already present).
            if (this.carriedOrb)
            {
                this.lead = this.carriedOrb.GetComponent<RasenganVisuals.LeadHold>() ?? this.carriedOrb.AddComponent<RasenganVisuals.LeadHold>();
                this.lead.wrist = base.FindModelChild("RasenganPalm") ?? base.FindModelChild("HandR");
                this.lead.active = true;
                this.lead.ballRadius = this.BallRadius(this.size);
            }
            if (!base.isAuthority)
            {
                return;
            }

            // Starting the dash releases any wall cling.
            var surfaceWalker = base.GetComponent<SurvivorFramework.Movement.SurfaceWalker>();
            if (surfaceWalker && surfaceWalker.onWall)
                surfaceWalker.Release(Vector3.zero);

            {
                Ray aim = base.GetAimRay();
                float range = RasenganTargeting.RangeFor(this.chargeTime);
                // Plain Rasengan is manual unless its lock option is on;
                // clones always auto-target.
                bool lockOn  = NarutoTuning.RasenganLockOn.Value || NarutoClones.IsClone(base.gameObject);
                this.target = !lockOn ? null
                    : RasenganTargeting.Valid(this.lockedTarget) ? this.lockedTarget
                    : RasenganTargeting.Find(base.gameObject, base.GetTeam(), aim, range);

                float catchUpRange = lockOn ? 0.4f * range : range;
                float dashSpeed = Mathf.Max(1f, NarutoTuning.RasenganDashSpeed.Value);
                float dashDistance = this.target
                    ? Vector3.Distance(base.transform.position, this.TargetPoint())
                    : catchUpRange;
                this.maxDashTime = dashDistance / dashSpeed + 0.15f;
                this.dashDir = this.target ? (this.TargetPoint() - base.transform.position).normalized : aim.direction.normalized;
                this.lastPos = base.transform.position;

                if (this.FlashStep) this.DoFlashStep();
            }
        }

        // Whether a wall lies right ahead of the orb, facing the travel direction.
        private bool HitsTerrain()
        {
            float ballRadius = this.BallRadius(this.size);
            Vector3 origin = base.characterBody ? base.characterBody.corePosition : base.transform.position;
            Vector3 dir = this.phase == Phase.Follow && this.flightVel.sqrMagnitude > 0.01f ? this.flightVel.normalized : this.dashDir;
            float distance = ballRadius + 0.7f;
            if (!Physics.SphereCast(origin, Mathf.Max(0.15f, ballRadius * 0.5f), dir, out RaycastHit hit, distance,
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                return false;
            }
            return Vector3.Dot(dir, -hit.normal) > 0.45f;
        }

        // Flash-step variant: teleport-speed dash with a flash at both ends.
        protected virtual bool FlashStep => false;
        protected virtual Color FlashColor => FormFx.FlashYellow;

        private void DoFlashStep()
        {
            Ray aim = base.GetAimRay();
            float range = NarutoTuning.TbbRasenganFlashRange.Value;
            Vector3 from = base.characterBody ? base.characterBody.corePosition : base.transform.position;
            HurtBox found = RasenganTargeting.Find(base.gameObject, base.GetTeam(), aim, range);
            Vector3 dest;
            if (RasenganTargeting.Valid(found))
            {
                this.target = found;
                Vector3 point = this.TargetPoint();
                this.dashDir = (point - from).normalized;
                dest = point - this.dashDir * (ReachDistance + this.TargetRadius() + this.BallRadius(this.size) * 0.6f);
            }
            else
            {
                this.dashDir = aim.direction.normalized;
                dest = Physics.Raycast(aim, out RaycastHit wallHit, range, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                    ? wallHit.point - this.dashDir * (1f + this.BallRadius(this.size)) + wallHit.normal * 0.6f
                    : aim.GetPoint(range * 0.75f);
            }

            // Stop short of any wall on the way.
            Vector3 travel = dest - from;
            if (travel.magnitude > 0.1f && Physics.SphereCast(from, 0.4f, travel.normalized, out RaycastHit block, travel.magnitude,
                    LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                dest = from + travel.normalized * Mathf.Max(0f, block.distance - 0.5f);
            }

            FormFx.Flash(from, this.FlashColor, 1f, true, null);
            this.flashFrom = from;
            this.flashing = true;
            float distance = Vector3.Distance(from, dest);
            this.dashSpeedOverride = Mathf.Max(20f, NarutoTuning.TbbRasenganFlashSpeed.Value);
            this.dashDir = (dest - from).sqrMagnitude > 0.0001f ? (dest - from).normalized : this.dashDir;
            this.maxDashTime = distance / this.dashSpeedOverride + 0.02f;
            if (base.characterDirection)
            {
                Vector3 flat = new Vector3(this.dashDir.x, 0f, this.dashDir.z);
                if (flat.sqrMagnitude > 0.001f)
                    base.characterDirection.forward = flat.normalized;
            }
            if (base.characterMotor)
                base.characterMotor.velocity = Vector3.zero;
            this.lastPos = base.transform.position;
            this.phase = Phase.Dash;
            this.phaseTimer = 0f;
        }

        private void FlashArrive()
        {
            if (!this.flashing)
                return;
            this.flashing = false;
            FormFx.Flash(base.characterBody ? base.characterBody.corePosition : base.transform.position,
                this.FlashColor, 1.15f, true, this.flashFrom);
        }

        private Vector3 TargetPoint()
        {
            CharacterBody targetBody = this.target && this.target.healthComponent ? this.target.healthComponent.body : null;
            return targetBody ? targetBody.corePosition : this.target.transform.position;
        }

        // Body radius of the target, added to the reach distance.
        private float TargetRadius()
        {
            CharacterBody targetBody = this.target && this.target.healthComponent ? this.target.healthComponent.body : null;
            return targetBody ? targetBody.radius : 0f;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Hold the cooldown while the dash runs.
            if (base.isAuthority && base.activatorSkillSlot)
                base.activatorSkillSlot.rechargeStopwatch = 0f;

            float dt = base.GetDeltaTime();
            if (this.carriedOrb && this.phase == Phase.Grind)
                this.carriedOrb.transform.Rotate(0f, 1440f * dt, 0f, Space.Self);

            if (this.lead)
            {
                this.lead.active = this.phase == Phase.Dash || this.phase == Phase.Follow;
                this.lead.direction = this.phase == Phase.Follow && this.flightVel.sqrMagnitude > 0.01f ? this.flightVel
                    : this.dashDir.sqrMagnitude > 0.01f ? this.dashDir
                    : base.characterDirection ? base.characterDirection.forward
                    : base.transform.forward;
            }

            if (!this.airborne && this.phase != Phase.Grind && base.characterMotor && !base.characterMotor.isGrounded)
            {
                this.offGround += dt;
                if (this.offGround > 0.12f)
                {
                    this.airborne = true;
                    this.SetAimPitch();
                    base.PlayCrossfade("FullBody, Override", AirPose, 0.12f);
                }
            }
            else
            {
                this.offGround = 0f;
            }

            if (!base.isAuthority)
                return;

            this.phaseTimer += dt;
            if (base.characterDirection && this.phase != Phase.Dash && this.phase != Phase.Follow)
            {
                Vector3 flat = new Vector3(this.dashDir.x, 0f, this.dashDir.z);
                if (flat.sqrMagnitude > 0.001f)
                {
                    base.characterDirection.forward = flat.normalized;
                    base.characterDirection.moveVector = flat.normalized;
                }
            }

            Phase before = this.phase;
            this.SwitchPhase(dt);
            if (this.phase == Phase.Grind && before != Phase.Grind && !this.airborne && SmashPose != null && base.characterBody)
                AnimSync.Play(base.characterBody, "FullBody, Override", SmashPose, 0.05f);
        }

        // Ground pose played when the grind starts.
        protected virtual string SmashPose => "RasenganSmash";

        private void SwitchPhase(float dt)
        {
            switch (this.phase)
            {
                case Phase.Dash:
                case Phase.Follow:
                {
                    if (this.airborne)
                        this.SetAimPitch();
                    if (this.target && this.target.healthComponent && this.target.healthComponent.alive)
                        this.dashDir = (this.TargetPoint() - base.transform.position).normalized;

                    bool reached = this.target && Vector3.Distance(base.transform.position, this.TargetPoint())
                        <= ReachDistance + 0.5f * (this.size - 1f) + this.TargetRadius();

                    if (!this.keyReleased && !this.CancelHeld())
                    {
                        this.keyReleased = true;
                    }
                    else if (this.keyReleased && this.CancelHeld())
                    {
                        if (NarutoTuning.RasenganCancelExplodes.Value)
                        {
                            this.phase = Phase.Grind;
                            this.phaseTimer = 0f;
                            return;
                        }
                        if (base.characterMotor && !base.characterMotor.isGrounded)
                        {
                            this.DestroyOrb();
                            base.characterMotor.velocity = this.phase == Phase.Follow
                                ? this.flightVel
                                : this.dashDir * NarutoTuning.RasenganDashSpeed.Value * NarutoTuning.RasenganFollowSpeed.Value;
                            this.outer.SetNextState(new RasenganCancelled { activatorSkillSlot = base.activatorSkillSlot });
                            return;
                        }
                        this.DestroyOrb();
                        this.phase = Phase.EndLag;
                        this.phaseTimer = 0f;
                        return;
                    }

                    HurtBox contact = reached ? null : this.ProbeContact(0.9f + 0.6f * this.size);
                    if (contact)
                    {
                        this.target = contact;
                        reached = true;
                    }

                    if (!reached && NarutoTuning.RasenganTerrainExplodes.Value && this.phaseTimer > 0.04f && this.HitsTerrain())
                    {
                        this.target = null;
                        this.phase = Phase.Grind;
                        this.phaseTimer = 0f;
                        return;
                    }

                    float speed = this.phase == Phase.Follow ? Mathf.Max(2f, this.flightVel.magnitude)
                        : this.dashSpeedOverride > 0f ? this.dashSpeedOverride
                        : NarutoTuning.RasenganDashSpeed.Value;
                    if (this.phaseTimer > 0.1f && (base.transform.position - this.lastPos).magnitude < 0.3f * speed * dt)
                        this.stuckFrames++;
                    else
                        this.stuckFrames = 0;
                    this.lastPos = base.transform.position;

                    if (reached || this.stuckFrames >= 2
                        || (this.phase == Phase.Follow && this.phaseTimer >= NarutoTuning.RasenganFollowMaxTime.Value))
                    {
                        this.FlashArrive();
                        this.phase = Phase.Grind;
                        this.phaseTimer = 0f;
                        return;
                    }

                    if (this.phase == Phase.Dash && this.phaseTimer >= this.maxDashTime)
                    {
                        if (this.flashing)
                        {
                            this.FlashArrive();
                            this.phase = Phase.Grind;
                            this.phaseTimer = 0f;
                            return;
                        }
                        this.phase = Phase.Follow;
                        this.phaseTimer = 0f;
                        this.flightVel = this.dashDir * NarutoTuning.RasenganDashSpeed.Value * NarutoTuning.RasenganFollowSpeed.Value;
                        this.target = null;
                    }

                    if (this.phase == Phase.Follow)
                    {
                        this.flightVel *= Mathf.Max(0f, 1f - NarutoTuning.RasenganFollowDrag.Value * dt);
                        this.flightVel += Physics.gravity * NarutoTuning.RasenganFollowGravity.Value * dt;
                        if (this.flightVel.sqrMagnitude > 0.01f)
                            this.dashDir = this.flightVel.normalized;
                        if (this.phaseTimer > 0.15f && base.characterMotor && base.characterMotor.isGrounded)
                        {
                            if (NarutoTuning.RasenganLandingExplodes.Value)
                            {
                                this.phase = Phase.Grind;
                                this.phaseTimer = 0f;
                                return;
                            }
                            this.DestroyOrb();
                            this.phase = Phase.EndLag;
                            this.phaseTimer = 0f;
                            return;
                        }
                    }

                    if (base.characterDirection)
                    {
                        Vector3 flat = new Vector3(this.dashDir.x, 0f, this.dashDir.z);
                        if (flat.sqrMagnitude > 0.001f)
                            base.characterDirection.forward = flat.normalized;
                    }
                    if (base.characterMotor)
                    {
                        base.characterMotor.velocity = Vector3.zero;
                        base.characterMotor.rootMotion += (this.phase == Phase.Follow ? this.flightVel : this.dashDir * speed) * dt;
                    }
                    break;
                }
                case Phase.Grind:
                {
                    if (base.characterMotor)
                        base.characterMotor.velocity = Vector3.zero;
                    this.PlaceOrbOnImpact();
                    this.OnGrind(this.ImpactPoint());

                    int hits = Mathf.Max(1, NarutoTuning.RasenganGrindHits.Value);
                    float interval = NarutoTuning.RasenganGrindInterval.Value;
                    if (this.grindHitsDone < hits && this.phaseTimer >= this.grindHitsDone * interval)
                    {
                        float share = NarutoTuning.RasenganGrindFraction.Value / hits;
                        this.Blast(this.totalCoef * share, this.GrindRadius(this.size), 0.5f, false);
                        this.grindHitsDone++;
                        return;
                    }
                    if (this.grindHitsDone >= hits && this.phaseTimer >= hits * interval)
                    {
                        this.Blast(this.totalCoef * (1f - NarutoTuning.RasenganGrindFraction.Value), this.FinalRadius(this.size), 1f, true);
                        this.DestroyOrb();
                        this.phase = Phase.EndLag;
                        this.phaseTimer = 0f;
                    }
                    break;
                }
                case Phase.EndLag:
                    if (base.characterMotor)
                        base.characterMotor.velocity = Vector3.zero;
                    if (this.phaseTimer >= EndLagSeconds)
                        this.outer.SetNextStateToMain();
                    break;
            }
        }

        private void DestroyOrb()
        {
            if (this.carriedOrb)
            {
                EntityState.Destroy(this.carriedOrb);
                this.carriedOrb = null;
            }
        }

        // Where the orb meets the target: just short of it by the ball radius,
        // or ahead of the body when there is no living target.
        private Vector3 ImpactPoint()
        {
            float ballRadius = this.BallRadius(this.size);
            Vector3 origin = base.characterBody ? base.characterBody.corePosition : base.transform.position;
            if (this.target && this.target.healthComponent && this.target.healthComponent.alive)
            {
                Vector3 targetPos = this.target.transform.position;
                Vector3 toTarget = targetPos - origin;
                float distance = toTarget.magnitude;
                if (distance < 0.01f)
                    return targetPos;
                return origin + toTarget / distance * Mathf.Max(0f, distance - Mathf.Min(ballRadius, distance * 0.4f));
            }
            return origin + this.dashDir * (0.8f + ballRadius);
        }

        // Detaches the orb from the hand and moves its visual centre onto the impact point.
        private void PlaceOrbOnImpact()
        {
            if (!this.carriedOrb)
                return;
            Transform orb = this.carriedOrb.transform;
            if (orb.parent)
                orb.SetParent(null, true);
            Vector3 centre = orb.childCount > 0 ? orb.GetChild(0).position : orb.position;
            orb.position += this.ImpactPoint() - centre;
        }

        private void Blast(float coef, float radius, float proc, bool final)
        {
            Vector3 impact = this.ImpactPoint();
            new BlastAttack
            {
                attacker = base.gameObject,
                inflictor = base.gameObject,
                teamIndex = base.GetTeam(),
                position = impact,
                radius = radius,
                baseDamage = this.damageStat * coef,
                crit = base.RollCrit(),
                procCoefficient = proc,
                falloffModel = BlastAttack.FalloffModel.None,
                bonusForce = final ? this.dashDir * FinalForce + Vector3.up * FinalForce * 0.32f : Vector3.zero,
                baseForce = 0f,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                damageType = final ? DamageType.Generic : DamageType.Stun1s
            }.Fire();

            Vector3 origin = base.characterBody ? base.characterBody.corePosition : base.transform.position;
            Vector3 fxDir = this.target && this.target.healthComponent && this.target.healthComponent.alive
                ? this.target.transform.position - origin
                : this.dashDir;
            if (fxDir.sqrMagnitude < 0.0001f)
                fxDir = this.dashDir;
            fxDir.Normalize();
            Transform palm = base.FindModelChild("RasenganPalm") ?? base.FindModelChild("HandR");
            Vector3 fxOrigin = palm ? palm.position : origin;
            this.ImpactFx(fxOrigin + fxDir * this.FxBackExtent(radius, final), radius, fxDir, final);
            if (final)
                this.OnFinalBlast(impact, radius);
        }

        public override void OnExit()
        {
            base.PlayCrossfade("FullBody, Override", "BufferEmpty", 0.2f);
            if (this.lockOwner) this.lockOwner.skillLock--;
            if (this.carriedOrb)
                EntityState.Destroy(this.carriedOrb);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }

    // One gate for both Rasengan dashes: find the enemy most centred under the
    // crosshair within the lock cone and range. The search excludes the caster.
    internal static class RasenganTargeting
    {
        public static float RangeFor(float chargeTime)
        {
            return NarutoTuning.RasenganDashRange.Value + NarutoTuning.RasenganDashRangePerChargeSecond.Value * chargeTime;
        }

        public static HurtBox Find(GameObject self, TeamIndex team, Ray aim, float range)
        {
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(team),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.Angle,
                maxDistanceFilter = range,
                maxAngleFilter = NarutoTuning.RasenganLockCone.Value
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(self);
            return search.GetResults().FirstOrDefault();
        }

        // Lenient melee targeting: a fixed 30° cone, sorted by distance and
        // angle together; the range cap stays.
        public static HurtBox FindForMelee(GameObject self, TeamIndex team, Ray aim, float range)
        {
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(team),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.DistanceAndAngle,
                maxDistanceFilter = range,
                maxAngleFilter = 30f
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(self);
            return search.GetResults().FirstOrDefault();
        }

        public static bool Valid(HurtBox h) =>
            h && h.healthComponent && h.healthComponent.alive;
    }
}
