using EntityStates;
using RoR2;
using System.Linq;
using UnityEngine;
namespace NarutoMod.Survivors.Naruto.SkillStates
{
    // Airborne flip kick. If an enemy is in the aim cone he dashes onto it,
    // then slams downward, freezing the animator on the kick pose for the
    // whole drop, and fires an explosion at the heel as soon as he lands,
    // an enemy is under the heel, or the dive runs too long.
    public class NarutoAirKick : BaseSkillState
    {
        private const float ImpactAt = 0.55f; //* fraction of the animation
        private float duration, savedRate = 1f;
        private bool fired, holding;
        private float impactAge;
        private static GameObject impactEffect;
        private const float MaxDive = 3f; //* give up and fire where you are
        private HurtBox target; //* the enemy you were facing, if any: he dives onto it
        private float dashEnd;
        public override void OnEnter()
        {
            base.OnEnter();
            duration = Mathf.Max(0.3f, NarutoTuning.AirkickDuration.Value) / Mathf.Max(0.5f, attackSpeedStat * 0.5f + 0.5f);
            StartAimMode(duration + 0.3f);
            PlayCrossfade("FullBody, Override", "NarutoAirFlipKick", "Slash.playbackRate", duration * 1.5f, 0.05f);
            Util.PlaySound("HenrySwordSwing", gameObject);
            if (isAuthority && characterMotor) //* hanging in the kick, then the drop
            {
                Vector3 v = characterMotor.velocity;
                characterMotor.velocity = new Vector3(v.x * 0.5f, Mathf.Max(v.y, 2f), v.z * 0.5f);
            }
            if (isAuthority) FindTarget();
            dashEnd = 0.43f * duration; //* after this the slam owns the motion
            if (!impactEffect) impactEffect = SurvivorFramework.Effects.VanillaEffects.Find("Naruto air kick impact",
                "Prefabs/Effects/OmniEffect/OmniImpactVFX", "Prefabs/Effects/ImpactEffects/ImpactMercSwing");
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            float t = fixedAge / duration;
            if (!isAuthority) //* mirror the synced anim: hold the pose in the air, release at landing
            {
                if (t >= ImpactAt && characterMotor && !characterMotor.isGrounded && !holding)
                { holding = true; HoldPose(true); }
                else if (holding && characterMotor && characterMotor.isGrounded)
                { holding = false; HoldPose(false); }
                return;
            }
            if (target && fixedAge < dashEnd) TrackTarget(); //* steer onto the enemy for the duration of the dash
            else if (target && characterDirection) //* after the dash, keep facing them
                characterDirection.forward = Flat(target.transform.position - transform.position, characterDirection.forward);
            if (characterMotor && t > 0.43f && !fired)
            {
                Vector3 dv = characterMotor.velocity;
                characterMotor.velocity = new Vector3(dv.x, -NarutoTuning.AirkickSlam.Value, dv.z);
            }
            if (!fired && t >= ImpactAt)
            {
                if (!holding) { holding = true; HoldPose(true); }
                if (characterMotor)
                {
                    Vector3 v = characterMotor.velocity;
                    characterMotor.velocity = new Vector3(v.x, -NarutoTuning.AirkickSlam.Value, v.z);
                }
                if ((characterMotor && characterMotor.isGrounded) || EnemyAtHeel() || fixedAge - ImpactAt * duration > MaxDive)
                { fired = true; impactAge = fixedAge; HoldPose(false); Impact(); }
            }
            if (fired && fixedAge - impactAge >= 0.45f * duration)
                outer.SetNextStateToMain();
        }
        //* the heel: where the foot lands — drop a target under it, pop the explosion there
        private Vector3 HeelPoint()
        {
            Vector3 fwd = characterDirection ? characterDirection.forward : transform.forward;
            fwd.y = 0f;
            fwd.Normalize();
            return transform.position + fwd * 1.4f + Vector3.down * 0.6f;
        }
        private bool EnemyAtHeel()
        {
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
        private void HoldPose(bool hold) //* pause / resume the flip kick the player threw
        {
            var a = GetModelAnimator();
            if (!a) return;
            if (hold)
            {
                savedRate = a.GetFloat("Slash.playbackRate");
                a.SetFloat("Slash.playbackRate", 0f);
            }
            else a.SetFloat("Slash.playbackRate", savedRate);
        }
        public override void OnExit()
        {
            if (holding && !fired) HoldPose(false); //* skill interrupted mid-hold: play the kick out
            base.OnExit();
        }
        private static Vector3 Flat(Vector3 v, Vector3 fallback)
        {
            v.y = 0f;
            return v.sqrMagnitude > 0.0001f ? v.normalized : fallback;
        }
        private void FindTarget() //* the Rasengan's rule: aim at someone in range, the kick goes to them
        {
            float range = NarutoTuning.AirkickTrackRange.Value;
            if (range <= 0f) return;
            var ray = GetAimRay();
            var search = new BullseyeSearch
            {
                teamMaskFilter = TeamMask.GetEnemyTeams(GetTeam()),
                filterByLoS = true,
                searchOrigin = ray.origin,
                searchDirection = ray.direction,
                sortMode = BullseyeSearch.SortMode.DistanceAndAngle,
                maxDistanceFilter = range,
                maxAngleFilter = NarutoTuning.AirkickTrackAngle.Value
            };
            search.RefreshCandidates();
            search.FilterOutGameObject(gameObject);
            target = search.GetResults().FirstOrDefault(h => RasenganTargeting.Valid(h));
            if (target && characterMotor) characterMotor.Motor.ForceUnground(0.1f); //* lift off so the dash can steer
        }
        private void TrackTarget() //* re-aim every frame: dive onto wherever they went
        {
            if (!RasenganTargeting.Valid(target) || !characterMotor) { target = null; return; }
            var body = target.healthComponent.body;
            Vector3 to = body ? body.corePosition : target.transform.position;
            float radius = body ? body.radius : 0.5f;
            Vector3 side = Flat(transform.position - to, -GetAimRay().direction); //* come in from whichever side he's already on
            if (side == -GetAimRay().direction) side = Flat(-GetAimRay().direction, Vector3.back);
            Vector3 dest = to + side * (1.4f + radius * 0.5f) + Vector3.up * (0.6f + NarutoTuning.AirkickTrackHeight.Value);
            float remaining = Mathf.Max(0.04f, dashEnd - fixedAge);
            Vector3 want = (dest - transform.position) / remaining;
            characterMotor.velocity = Vector3.ClampMagnitude(want, NarutoTuning.AirkickTrackSpeed.Value); //* capped at the track speed
            if (characterDirection) characterDirection.forward = -side;
        }
        private void Impact()
        {
            Vector3 fwd = characterDirection ? characterDirection.forward : transform.forward;
            fwd.y = 0f;
            fwd.Normalize();
            Vector3 heel = HeelPoint();
            var blast = new BlastAttack
            {
                attacker = gameObject, inflictor = gameObject, teamIndex = GetTeam(),
                baseDamage = damageStat * NarutoTuning.AirkickDamage.Value,
                procCoefficient = 1f,
                radius = NarutoTuning.AirkickRadius.Value,
                position = heel,
                baseForce = 1800f,
                bonusForce = Vector3.down * 900f + fwd * 600f,
                crit = RollCrit(),
                damageType = DamageTypeCombo.GenericPrimary,
                falloffModel = BlastAttack.FalloffModel.None,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            };
            blast.Fire();
            if (impactEffect) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = heel, scale = 1f }, true);
            Util.PlaySound("Play_parent_attack1_slam", gameObject);
            if (characterMotor) characterMotor.velocity = new Vector3(0f, -2f, 0f);
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}
