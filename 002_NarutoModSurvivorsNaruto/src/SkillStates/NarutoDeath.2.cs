using EntityStates;
using UnityEngine;
namespace NarutoMod.Survivors.Naruto.SkillStates
{
    // Posed death. The other override layers are buffer-emptied first, then
    // the death clip is played on the FullBody layer. The state is never
    // auto-destroyed.
    public class NarutoDeath : GenericCharacterDeath
    {
        public override bool shouldAutoDestroy => false;
        public override void PlayDeathAnimation(float crossfadeDuration = 0.1f)
        {
            var a = GetModelAnimator();
            if (!a) return;
            foreach (string layer in new[] { "Arms, Override", "RightArm, Override", "Gesture, Override" })
            {
                int li = a.GetLayerIndex(layer);
                if (li >= 0) a.CrossFadeInFixedTime("BufferEmpty", 0.1f, li);
            }
            int body = a.GetLayerIndex("FullBody, Override");
            if (body >= 0) a.CrossFadeInFixedTime("NarutoDeath", 0.1f, body);
        }
    }
}
