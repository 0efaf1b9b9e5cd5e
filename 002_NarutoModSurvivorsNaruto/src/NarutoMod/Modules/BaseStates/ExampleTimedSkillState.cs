/*
 * Timed skill state with a 1.5 base duration and start and end percentages of 0.2 and 0.9, that is
 * 0.3 and 1.35 of that duration; its three cast hooks do nothing.
 */
using NarutoMod.Survivors.Naruto.SkillStates;
using NarutoMod.Survivors.Naruto.SkillStates.BaseStates;
using RoR2;
using UnityEngine;

namespace NarutoMod.Modules.BaseStates
{
    public class ExampleTimedSkillState : BaseTimedSkillState
    {
        public override float TimedBaseDuration => 1.5f;
        public override float TimedBaseCastStartPercentTime => 0.2f;
        public override float TimedBaseCastEndPercentTime => 0.9f;

        protected override void OnCastEnter()
        {
        }

        protected override void OnCastFixedUpdate()
        {
            
        }

        protected override void OnCastExit()
        {
            
        }
    }
}
