using EntityStates;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
    // Cancel window: keeps the skill's recharge held until the key is
    // released or MaxWait runs out.
    public class RasenganCancelled : BaseSkillState
    {
        const float MaxWait = 1.5f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && activatorSkillSlot) activatorSkillSlot.rechargeStopwatch = 0f;
            if (isAuthority && (!IsKeyDownAuthority() || fixedAge >= MaxWait)) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
