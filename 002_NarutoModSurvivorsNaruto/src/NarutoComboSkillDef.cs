/*
 * Combo skill that, when the body is sprinting on the ground and not flying, replaces the combo's
 * starting state with a sprint kick.
 */
using EntityStates;
using JetBrains.Annotations;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using NarutoMod.Survivors.Naruto.SkillStates;

namespace NarutoMod.Survivors.Naruto
{
    public class NarutoComboSkillDef : SteppedSkillDef
    {
        public override void OnExecute([NotNull] GenericSkill skillSlot)
        {
            // Capture sprint intent now, before the base skill execution runs.
            bool airborne = skillSlot.characterBody && skillSlot.characterBody.characterMotor
                            && !SlashCombo.OnSurface(skillSlot.characterBody.gameObject);
            bool flying = skillSlot.characterBody && NarutoAirFlags.Of(skillSlot.characterBody.gameObject).flying;
            bool doSprint = skillSlot.characterBody
                            && skillSlot.characterBody.isSprinting && !airborne && !flying;
            // The sprint flag is recorded on every press, even when no kick follows.
            if (skillSlot.characterBody)
                NarutoAirFlags.Of(skillSlot.characterBody.gameObject).sprintAtPrimary = skillSlot.characterBody.isSprinting;
            // Base execution starts the normal combo state first; the interrupt then replaces it,
            // and the combo step is forced to 1.
            base.OnExecute(skillSlot);
            if (doSprint)
            {
                skillSlot.stateMachine.SetInterruptState(new NarutoSprintKick(), InterruptPriority.Any);
                if (skillSlot.skillInstanceData is SteppedSkillDef.InstanceData data)
                    data.step = 1;
            }
        }
    }
}
