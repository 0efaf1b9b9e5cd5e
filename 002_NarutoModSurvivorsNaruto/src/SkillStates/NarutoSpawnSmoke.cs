/*
 * Plays a smoke effect and sound at spawn and hides the model by raising its invisibility counter.
 * It shows the model again after HiddenSeconds, and on the authority it returns to the main state
 * after Duration.
 */
using EntityStates;
using NarutoMod.Survivors.Naruto.Clones;
using RoR2;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    // Spawn read: puff effect, stay hidden for a moment, then reveal.
    public class NarutoSpawnSmoke : BaseState
    {
        const float HiddenSeconds = 0.18f;
        const float Duration = 0.55f;

        CharacterModel model;
        /// <summary>
        /// True only while this state holds one invisibility count. Reveal clears it, so the count
        /// is given back once, whether the reveal comes from FixedUpdate or OnExit.
        /// </summary>
        bool hidden;

        public override void OnEnter()
        {
            base.OnEnter();
            GameObject fx = NarutoClones.Smoke();
            if (fx && characterBody)
            {
                EffectManager.SpawnEffect(fx, new EffectData
                {
                    origin = characterBody.footPosition + Vector3.up * 0.6f,
                    scale  = 2.2f
                }, false);
            }
            Util.PlaySound("Play_bandit2_shift_exit", base.gameObject);

            model = modelLocator && modelLocator.modelTransform
                ? modelLocator.modelTransform.GetComponent<CharacterModel>() : null;
            if (model)
            {
                model.invisibilityCount++;
                hidden = true;
            }
            // Velocity is cleared once, on entry only; nothing holds it at zero afterwards.
            if (characterMotor)
                characterMotor.velocity = Vector3.zero;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (hidden && fixedAge >= HiddenSeconds) Reveal();
            if (isAuthority && fixedAge >= Duration) outer.SetNextStateToMain();
        }

        void Reveal()
        {
            if (!hidden) return;
            hidden = false;
            // Clamped at zero so the counter cannot go negative if it was already lowered
            // elsewhere.
            if (model) model.invisibilityCount = Mathf.Max(0, model.invisibilityCount - 1);
        }

        public override void OnExit()
        {
            Reveal();   // if spawn is cut short, never stay invisible
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return (InterruptPriority)9;   // nothing cancels the spawn read
        }
    }
}
