/*
 * The roll: a 0.5s dash the way the body is moving (or facing), fast at first and slowing down.
 * The body cannot be hit during the roll and holds the armor buff (+300 armor) for three times
 * its length.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    public class Roll : BaseSkillState
    {
        private const float Duration = 0.5f;
        private const float InitialSpeedCoefficient = 5f;
        private const float FinalSpeedCoefficient = 2.5f;

        private Vector3 direction;

        public override void OnEnter()
        {
            base.OnEnter();
            Vector3 move = inputBank ? inputBank.moveVector : Vector3.zero;
            move.y = 0f;
            direction = move.sqrMagnitude > 0.01f ? move.normalized : characterDirection.forward;

            if (NetworkServer.active)
            {
                characterBody.AddTimedBuff(NarutoBuffs.armorBuff, 3f * Duration);
                characterBody.AddTimedBuff(RoR2Content.Buffs.HiddenInvincibility, Duration);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && characterMotor)
            {
                float speed = Mathf.Lerp(InitialSpeedCoefficient, FinalSpeedCoefficient, fixedAge / Duration) * characterBody.moveSpeed;
                characterMotor.rootMotion += direction * speed * GetDeltaTime();
                characterDirection.forward = direction;
            }
            if (fixedAge >= Duration && isAuthority) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
