/*
 * Plays the rise animation on entry and pins the body in place each physics tick. On the authority
 * it returns to the main state after Duration, and on exit it crossfades the layer back to empty.
 */
using EntityStates;
using RoR2;
using RoR2.Audio;
using UnityEngine;
using NarutoMod.Survivors.Naruto.Clones;
using UnityEngine.Networking;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    // Full rise from the ground. Horizontal movement is zeroed and upward
    // velocity is cancelled while the animation plays.
    public class NarutoReviveRise : BaseState
    {
        public const float Duration = 1.5f;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayAnimation("FullBody, Override", "NarutoRise");
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
                var v = characterMotor.velocity;
                // Example: velocity (3, 5, 2) becomes (0, 0, 0), while (3, -4, 2) becomes (0, -4,
                // 0), so a falling body still lands.
                characterMotor.velocity = new Vector3(0f, Mathf.Min(v.y, 0f), 0f);
            }
            if (isAuthority && fixedAge >= Duration)
                outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            PlayCrossfade("FullBody, Override", "BufferEmpty", 0.25f);
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }
}
