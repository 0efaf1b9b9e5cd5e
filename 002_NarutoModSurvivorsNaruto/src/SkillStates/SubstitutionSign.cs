/*
 * Holds a hand-sign state that arms the substitution controller on entry, then returns to the main
 * state once the configured hand-sign time has passed; only interrupts of Skill priority or higher
 * can cut it short.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    public class SubstitutionSign : BaseSkillState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            var sub = GetComponent<SurvivorFramework.Defense.SubstitutionController>();
            if (sub)
            {
                // the authority hands over the utility skill whose cooldown the controller restarts
                if (isAuthority && skillLocator) sub.cooldownSkill = skillLocator.utility;
                // Arm runs on every copy of the state, not just the authority.
                sub.Arm();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= NarutoTuning.SubHandSignSeconds.Value) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }
}
