/*
 * Timed skill state with a 1.5 base duration and only a start percentage of 0.2, which is 0.3 of
 * that duration; its cast-enter hook is empty.
 */
using NarutoMod.Survivors.Naruto.SkillStates;
using NarutoMod.Survivors.Naruto.SkillStates.BaseStates;
using RoR2;
using UnityEngine;

namespace NarutoMod.Modules.BaseStates
{
    public class ExampleDelayedSkillState : BaseTimedSkillState
    {
        public override float TimedBaseDuration => 1.5f;
        public override float TimedBaseCastStartPercentTime => 0.2f;

        protected override void OnCastEnter()
        {
        }
    }
}
