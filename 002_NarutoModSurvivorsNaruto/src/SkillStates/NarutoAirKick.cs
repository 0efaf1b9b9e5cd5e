/*
 * Runs the air kick as a timed state driven by u = fixedAge / duration. OnEnter sets a duration
 * scaled by attack speed, damps the jump and, on the authority, picks an aimed target. Until 0.43
 * of the duration the body flies toward a hover spot beside that target, then it is driven down.
 * From 0.55 the animation is frozen and every tick checks for ground, an enemy at the heel or the
 * timeout. The fired flag makes Impact run once, and holding records the freeze so the saved
 * playback rate is restored. Non-authority copies only mirror the pose freeze.
 */
using System.Linq;
using EntityStates;
using NarutoMod.Survivors.Naruto.Components;
using RoR2;
using RoR2.Orbs;
using SurvivorFramework.Effects;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    // Air Kick: pauses the fall, tracks the aimed target into a hover spot
    // beside it, then slams down. The slam lands on the ground, on an enemy at
    // the heel, or after a timeout, with a blast and impact effect at the heel.
    public class NarutoAirKick : BaseSkillState
    {
        private float duration;
        private bool fired;
        private static GameObject impactEffect;
        private const float ImpactAt = 0.55f;   // normalized age of the slam
        private const float MaxDive = 3f;       // safety: give up if the heel is stuck

        private bool holding;
        private float impactAge;

        private float savedRate = 1f;

        // target tracking
        private HurtBox target;
        private float dashEnd; // age when the hover/track phase ends

        public override void OnEnter()
        {
            base.OnEnter();
            // With a base of 0.8 s: attack speed 1 gives a divisor of 1 and 0.8 s, and attack
            // speed 2 gives 1.5 and 0.53 s. The 0.3 floor bounds the base, and the 0.5 floor keeps
            // the divisor positive.
            duration = Mathf.Max(0.3f, NarutoTuning.AirkickDuration.Value) / Mathf.Max(0.5f, attackSpeedStat * 0.5f + 0.5f);
            StartAimMode(duration + 0.3f, false);
            // flip-kick clip, stretched over 1.5x the state duration
            PlayCrossfade("FullBody, Override", "NarutoAirFlipKick", "Slash.playbackRate", duration * 1.5f, 0.05f);
            Util.PlaySound("HenrySwordSwing", gameObject);
            // halve horizontal speed and pause the fall right away
            if (isAuthority && characterMotor)
            {
                var v = characterMotor.velocity;
                // Horizontal speed is halved and vertical speed is at least 2 upward, so any fall
                // stops at once.
                characterMotor.velocity = new Vector3(v.x * 0.5f, Mathf.Max(v.y, 2f), v.z * 0.5f);
            }
            if (isAuthority)
                FindTarget();
            // Uses the same 0.43 fraction as the point where FixedUpdate starts the downward push,
            // so the dive follows directly after tracking.
            dashEnd = 0.43f * duration;
            // Kick impact FX: RoR2 OmniImpactVFX, falling back to the Merc swing impact
            if (!impactEffect)
                impactEffect = VanillaEffects.Find("Naruto air kick impact",
                    "Prefabs/Effects/OmniEffect/OmniImpactVFX",
                    "Prefabs/Effects/ImpactEffects/ImpactMercSwing");
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            float u = fixedAge / duration;

            // non-authority clients: hold the pose while the replica is still airborne
            if (!isAuthority)
            {
                // Freezes only while the replica is still in the air after the impact point, and
                // unfreezes when it lands; movement and damage stay with the authority.
                if (u >= ImpactAt && characterMotor && !characterMotor.isGrounded && !holding)
                { holding = true; HoldPose(true); }
                else if (holding && characterMotor && characterMotor.isGrounded)
                { holding = false; HoldPose(false); }
                return;
            }

            // track the target until the hover phase ends, then keep facing it
            if (target && fixedAge < dashEnd)
                TrackTarget();
            else if (target && characterDirection)
                characterDirection.forward = Flat(target.transform.position - transform.position, characterDirection.forward);

            // after the hover, drive down at slam speed
            if (characterMotor && u > 0.43f && !fired)
            {
                var v = characterMotor.velocity;
                characterMotor.velocity = new Vector3(v.x, -NarutoTuning.AirkickSlam.Value, v.z);
            }

            if (!fired && u >= ImpactAt)
            {
                if (!holding) { holding = true; HoldPose(true); }
                // keep the slam speed while diving
                if (characterMotor)
                {
                    var v = characterMotor.velocity;
                    characterMotor.velocity = new Vector3(v.x, -NarutoTuning.AirkickSlam.Value, v.z);
                }
                bool grounded = characterMotor && characterMotor.isGrounded;
                // The timeout counts from the impact point: with duration 0.8 the dive starts at
                // 0.44 s and gives up at 3.44 s.
                if (grounded || EnemyAtHeel() || fixedAge - ImpactAt * duration > MaxDive)
                {
                    fired = true;
                    impactAge = fixedAge;
                    HoldPose(false);
                    Impact();
                }
            }

            // The exit comes 0.45 × duration after the actual impact, so a long dive delays it;
            // for duration 0.8 this is 0.36 s after landing.
            if (fired && fixedAge - impactAge >= 0.45f * duration)
                outer.SetNextStateToMain();
        }
        private Vector3 HeelPoint()
        {
            // Flattened and normalized so the heel sits 1.4 ahead on level ground and 0.6 below
            // the body's position, even when the facing is tilted.
            Vector3 fwd = characterDirection ? characterDirection.forward : transform.forward;
            fwd.y = 0f; fwd.Normalize();
            return transform.position + fwd * 1.4f + Vector3.down * 0.6f;
        }

        private bool EnemyAtHeel()
        {
            // Radius is 0.45 of the blast radius but at least 1.2, for example 2.7 for a radius of
            // 6. An angle of 180 and no line-of-sight check accept any enemy within that distance.
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam()),
                filterByLoS = false,
                searchOrigin = HeelPoint(),
                searchDirection = Vector3.down,
                sortMode = BullseyeSearch.SortMode.Distance,
                maxDistanceFilter = Mathf.Max(1.2f, NarutoTuning.AirkickRadius.Value * 0.45f),
                maxAngleFilter = 180f
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(gameObject);
            return search.GetResults().Any(h => RasenganTargeting.Valid(h));
        }

        private void HoldPose(bool hold)
        {
            var anim = GetModelAnimator();
            if (!anim) return;
            if (hold)
            {
                // Only called while not already holding, so the saved rate is the live one and
                // never the frozen 0.
                savedRate = anim.GetFloat("Slash.playbackRate");
                anim.SetFloat("Slash.playbackRate", 0f);
            }
            else
            {
                anim.SetFloat("Slash.playbackRate", savedRate);
            }
        }

        public override void OnExit()
        {
            // Restores playback if the state is interrupted mid-freeze; after an impact,
            // HoldPose(false) has already run.
            if (holding && !fired) HoldPose(false);
            base.OnExit();
        }

        private static Vector3 Flat(Vector3 v, Vector3 fallback)
        {
            v.y = 0f;
            // A horizontal length under 0.01 counts as no direction and returns the fallback.
            return v.sqrMagnitude > 1e-4f ? v.normalized : fallback;
        }

        private void FindTarget()
        {
            float range = NarutoTuning.AirkickTrackRange.Value;
            // A range of 0 or less turns tracking off, and the kick falls straight down.
            if (range <= 0f) return;
            var aim = GetAimRay();
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam()),
                filterByLoS = true,
                searchOrigin = aim.origin,
                searchDirection = aim.direction,
                sortMode = BullseyeSearch.SortMode.DistanceAndAngle,
                maxDistanceFilter = range,
                maxAngleFilter = NarutoTuning.AirkickTrackAngle.Value
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(gameObject);
            // Results are sorted by distance and angle, so the best-placed valid enemy is taken.
            target = search.GetResults().FirstOrDefault(h => RasenganTargeting.Valid(h));
            // unground so the tracking velocity can lift the body
            if (target && characterMotor) characterMotor.Motor.ForceUnground(0.1f);
        }

        private void TrackTarget()
        {
            // An invalid target is dropped, and later ticks skip both tracking and facing.
            if (!RasenganTargeting.Valid(target) || !characterMotor) { target = null; return; }
            var body = target.healthComponent.body;
            Vector3 aim = body ? body.corePosition : target.transform.position;
            float targetRadius = body ? body.radius : 0.5f;

            // hover beside the target on our side, above its core
            Vector3 outward = Flat(transform.position - aim, -GetAimRay().direction);
            // When the target is straight below, Flat returns the raw aim direction with its
            // height; this re-flattens it so the hover offset stays horizontal.
            if (outward == -GetAimRay().direction) outward = Flat(-GetAimRay().direction, Vector3.back);
            // For a target radius of 1 the hover spot is 1.9 out from its core, toward us, and 0.6
            // plus the tuned height above it.
            Vector3 goal = aim + outward * (1.4f + targetRadius * 0.5f)
                         + Vector3.up * (0.6f + NarutoTuning.AirkickTrackHeight.Value);
            float remain = Mathf.Max(0.04f, dashEnd - fixedAge);
            // Velocity is chosen to arrive exactly at dashEnd: 6 units away with 0.2 s left asks
            // for 30 units/s before the clamp. The 0.04 floor keeps this finite at the end of the
            // phase.
            var v = (goal - transform.position) / remain;
            characterMotor.velocity = Vector3.ClampMagnitude(v, NarutoTuning.AirkickTrackSpeed.Value);
            if (characterDirection)
                characterDirection.forward = -outward;
        }

        private void Impact()
        {
            Vector3 fwd = characterDirection ? characterDirection.forward : transform.forward;
            fwd.y = 0f; fwd.Normalize();
            Vector3 pos = HeelPoint();

            // No falloff, so every enemy in radius takes full damage; the bonus force pushes them
            // down and along the flat facing.
            var blast = new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                baseDamage = damageStat * NarutoTuning.AirkickDamage.Value,
                procCoefficient = 1f,
                radius = NarutoTuning.AirkickRadius.Value,
                position = pos,
                baseForce = 1800f,
                bonusForce = Vector3.down * 900f + fwd * 600f,
                crit = RollCrit(),
                damageType = DamageTypeCombo.GenericPrimary,
                falloffModel = BlastAttack.FalloffModel.None,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            };
            blast.Fire();

            // impact burst + slam sound where the heel reaches
            if (impactEffect)
                EffectManager.SpawnEffect(impactEffect, new EffectData { origin = pos, scale = 1f }, true);
            Util.PlaySound("Play_parent_attack1_slam", gameObject);

            // stop right on the ground
            if (characterMotor) characterMotor.velocity = new Vector3(0f, -2f, 0f);
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
