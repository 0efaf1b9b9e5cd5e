/*
 * Reuses the ThrowBomb flow with the kunai projectile, the throw damage setting and a fixed 0.4s
 * duration, swapping in its own throw gesture and clearing the gesture layer on exit.
 */
using EntityStates;
using NarutoMod.Survivors.Naruto.Components;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    public class ThrowKunai : ThrowBomb
    {
        public static float KunaiDuration = 0.4f;

        protected override GameObject Projectile { get { return NarutoAssets.kunaiProjectilePrefab; } }
        protected override float Damage { get { return NarutoTuning.ThrowDamage.Value; } }
        protected override float Duration { get { return KunaiDuration; } }

        public override void PlayAnimation(float duration)
        {
            // The duration argument is ignored; the gesture always blends in over 0.05s.
            PlayCrossfade("Gesture, Override", "RasenshurikenThrow", 0.05f);
        }

        // clear the gesture layer on exit
        public override void OnExit()
        {
            PlayCrossfade("Gesture, Override", "BufferEmpty", 0.35f);
            base.OnExit();
        }
    }
}
