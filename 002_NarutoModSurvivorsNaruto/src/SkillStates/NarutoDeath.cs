/*
 * Replaces the death animation: named override layers cross-fade to BufferEmpty, then the
 * full-body layer plays NarutoDeath, each over a fixed 0.1 s.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    // Death pose: the NarutoDeath clip on the full-body layer; the body is not
    // auto-destroyed.
    public class NarutoDeath : GenericCharacterDeath
    {
        public override bool shouldAutoDestroy => false;

        public override void PlayDeathAnimation(float crossfadeDuration = 0.1f)
        {
            var ani = GetModelAnimator();
            if (!ani) return;
            // clear any lingering skill/gesture layers so the death pose owns the body
            foreach (var layer in new[] { "Arms, Override", "RightArm, Override", "Gesture, Override" })
            {
                // A missing layer gives an index below zero and is skipped.
                int i = ani.GetLayerIndex(layer);
                if (i >= 0) ani.CrossFadeInFixedTime("BufferEmpty", 0.1f, i);
            }
            int body = ani.GetLayerIndex("FullBody, Override");
            if (body >= 0) ani.CrossFadeInFixedTime("NarutoDeath", 0.1f, body);
        }
    }
}
