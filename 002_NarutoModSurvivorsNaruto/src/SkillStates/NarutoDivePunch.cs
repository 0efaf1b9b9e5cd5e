/*
 * Dashes the character into an enemy and punches it on contact, or does a free dash along the
 * camera aim that locks onto the first enemy it passes. FindTarget and Range are static, so a
 * caller can pick a target before entering; the chosen HurtBox and the freeDash flag are public
 * fields set before OnEnter. On the authority, OnEnter sets the direction and a time limit.
 * FixedUpdate then steers toward the target each tick and fires Punch within reach, after which
 * the state waits BounceSeconds and returns to main. Other clients only drive the animator pitch
 * from how the position changes.
 */
using System.Linq;
using EntityStates;
using RoR2;
using SurvivorFramework.Effects;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    public class NarutoDivePunch : BaseSkillState
    {
        public HurtBox target;
        public bool freeDash;
        private const float BounceSeconds = 0.25f;
        private Vector3 dir;
        private float maxTime;
        private bool hit;
        private float hitAge;
        private Vector3 lastPos;

        /// <summary>
        /// Static, so every instance shares it; it is looked up once, on the first entry that finds
        /// it unset.
        /// </summary>
        private static GameObject impactEffect;

        /// <summary>
        /// Reach grows with current speed: with a reach of 10 and 0.5 per speed unit, moving at 20
        /// gives 10 + 0.5 × 20 = 20. Without a CharacterMotor the speed counts as 0, so only the
        /// base reach applies.
        /// </summary>
        public static float Range(GameObject self)
        {
            var motor = self.GetComponent<CharacterMotor>();
            var speed = motor ? motor.velocity.magnitude : 0f;
            return NarutoTuning.DivepunchReach.Value + NarutoTuning.DivepunchRangePerSpeed.Value * speed;
        }

        // Enemy closest to the aim line, range growing with current speed; targets below are only allowed when flying.
        public static HurtBox FindTarget(GameObject self, TeamIndex team, Ray aim, Vector3 from)
        {
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(team),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.Angle,
                maxDistanceFilter = Range(self),
                maxAngleFilter = NarutoTuning.DivepunchAngle.Value,
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(self);
            bool flying = NarutoAirFlags.Of(self).flying;
            // Results are sorted by angle, so the first valid hit is the one nearest the aim line.
            // Unless flying, a target whose core is more than the tolerance below `from` is
            // skipped. Returns null when nothing qualifies.
            return search.GetResults().FirstOrDefault(h => RasenganTargeting.Valid(h)
                && (flying || Core(h).y >= from.y - NarutoTuning.DivepunchHeightTolerance.Value));
        }

        /// <summary>
        /// Uses the owning body's core position when the hurtbox has one, otherwise the hurtbox's
        /// own transform.
        /// </summary>
        private static Vector3 Core(HurtBox h)
        {
            var body = h && h.healthComponent ? h.healthComponent.body : null;
            return body ? body.corePosition : h.transform.position;
        }

        public override void OnEnter()
        {
            base.OnEnter();
            PlayCrossfade("FullBody, Override", "DivePunchAir", 0.06f);
            Util.PlaySound("HenrySwordSwing", gameObject);
            lastPos = transform.position;
            if (!impactEffect) impactEffect = VanillaEffects.Find("Naruto dive punch impact",
                "Prefabs/Effects/OmniEffect/OmniImpactVFX", "Prefabs/Effects/ImpactEffects/ImpactMercSwing");
            // Only the authority sets direction, time limit and motion; other clients derive pitch
            // in FixedUpdate.
            if (!isAuthority) return;
            // The floor of 5 keeps the divisions below positive and finite even if the tuning
            // value is zero or negative.
            var speed = Mathf.Max(5f, NarutoTuning.DivepunchSpeed.Value);
            if (freeDash)
            {
                // Free dash: straight along the camera aim for a tunable distance.
                dir = GetAimRay().direction.normalized;
                // For example, a dash distance of 30 at speed 60 gives a 0.5 s limit.
                maxTime = NarutoTuning.FlightDashDistance.Value / speed;
                StartAimMode(maxTime + 0.5f);
                if (characterMotor) characterMotor.Motor.ForceUnground();
                SetPitch(dir);
                return;
            }
            // With no valid target the skill becomes a SlashCombo instead of a dive.
            if (!RasenganTargeting.Valid(target)) { outer.SetNextState(new SlashCombo()); return; }
            dir = (Core(target) - transform.position).normalized;
            // Travel time plus 0.3 s of slack for a moving target: 12 units at speed 40 gives 0.3
            // + 0.3 = 0.6 s.
            maxTime = Vector3.Distance(transform.position, Core(target)) / speed + 0.3f;
            StartAimMode(maxTime + 0.5f);
            if (characterMotor) characterMotor.Motor.ForceUnground();
            SetPitch(dir);
        }

        // Convert the dash direction into a -1..+1 aim pitch for the animator.
        private void SetPitch(Vector3 d)
        {
            var anim = GetModelAnimator();
            if (!anim || d.sqrMagnitude <= 0.0001f) return;
            // Maps the vertical part of the direction through asin: straight down gives -1, level
            // gives 0, 45° up gives 0.5.
            float p = Mathf.Asin(Mathf.Clamp(d.normalized.y, -1f, 1f)) / (Mathf.PI / 2f);
            anim.SetFloat("NarutoAimPitch", Mathf.Clamp(p, -1f, 1f));
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            float dt = GetDeltaTime();
            if (!isAuthority)
            {
                // Derive pitch locally from how the position is moving.
                var v = transform.position - lastPos;
                lastPos = transform.position;
                // Ignores moves under 0.05 units per tick (0.0025 squared), and stops adjusting
                // pitch after the hit.
                if (!hit && v.sqrMagnitude > 0.0025f) SetPitch(v);
                return;
            }
            // After the punch, the bounce set in Punch plays for BounceSeconds before handing back
            // to the main state.
            if (hit) { if (fixedAge - hitAge >= BounceSeconds) outer.SetNextStateToMain(); return; }
            var speed = Mathf.Max(5f, NarutoTuning.DivepunchSpeed.Value);
            if (freeDash && !RasenganTargeting.Valid(target)) target = EnemyAhead();
            bool hasTarget = RasenganTargeting.Valid(target);
            // Re-aiming at the target's current core every tick makes the dive home in on a moving
            // enemy.
            if (hasTarget) dir = (Core(target) - transform.position).normalized;
            SetPitch(dir);
            if (characterDirection)
            {
                var flatDir = new Vector3(dir.x, 0f, dir.z);
                if (flatDir.sqrMagnitude > 0.001f) characterDirection.forward = flatDir.normalized;
            }
            // Contact distance is 1.6 plus the target body's radius, so a body of radius 1 is hit
            // from 2.6 units away.
            float reach = 1.6f + (hasTarget && target.healthComponent.body ? target.healthComponent.body.radius : 0f);
            if (hasTarget && Vector3.Distance(transform.position, Core(target)) <= reach) { Punch(); return; }
            // End when the target is lost, time runs out, or a targeted dive lands on the ground.
            if (!hasTarget && !freeDash || fixedAge >= maxTime || (characterMotor && characterMotor.isGrounded && fixedAge > 0.1f && !freeDash))
            {
                if (characterMotor) characterMotor.velocity = freeDash ? Vector3.zero : dir * speed * 0.35f;
                if (freeDash) EndFlightDash();
                outer.SetNextStateToMain();
                return;
            }
            if (characterMotor)
            {
                // Zeroing velocity and moving through rootMotion makes each tick cover exactly
                // speed × dt, with no gravity building up.
                characterMotor.velocity = Vector3.zero;
                characterMotor.rootMotion += dir * speed * dt;
            }
        }

        // Stop sprinting once the free dash ends.
        private void EndFlightDash()
        {
            if (characterBody) characterBody.isSprinting = false;
        }

        // Free-dash chase: nearest valid enemy roughly along the dash direction (≤70° cone), ignoring LoS.
        private HurtBox EnemyAhead()
        {
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam()),
                filterByLoS = false,
                searchOrigin = characterBody ? characterBody.corePosition : transform.position,
                searchDirection = dir,
                maxAngleFilter = 70f,
                maxDistanceFilter = NarutoTuning.FlightDashCatchRadius.Value,
                sortMode = BullseyeSearch.SortMode.Distance,
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(gameObject);
            return search.GetResults().FirstOrDefault(h => RasenganTargeting.Valid(h));
        }

        private void Punch()
        {
            hit = true;
            hitAge = fixedAge;
            // The blast centre sits 70% of the way from the character to the target's core.
            Vector3 at = Vector3.Lerp(transform.position, Core(target), 0.7f);
            var result = new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                position = at,
                radius = NarutoTuning.DivepunchRadius.Value,
                baseDamage = damageStat * NarutoTuning.DivepunchDamage.Value,
                procCoefficient = 1f,
                crit = RollCrit(),
                baseForce = 1500f,
                bonusForce = dir * 1200f,
                damageType = DamageTypeCombo.GenericPrimary,
                falloffModel = BlastAttack.FalloffModel.None,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
            }.Fire();
            // The hit count from the blast is passed to ChakraLeech on the authority only.
            if (isAuthority) ChakraLeech.OnHits(gameObject, result.hitCount);
            if (impactEffect) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = at, scale = 1f }, true);
            Util.PlaySound("Play_parent_attack1_slam", gameObject);
            // Knocks the character back 4 units/s and up 6 units/s for the bounce.
            if (characterMotor) characterMotor.velocity = -dir * 4f + Vector3.up * 6f;
            if (freeDash) EndFlightDash();
        }

        public override void OnExit()
        {
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.15f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
