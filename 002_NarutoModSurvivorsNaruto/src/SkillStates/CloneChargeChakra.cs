/*
 * An animation-only state that plays a charging pose on the arms layer while active and clears
 * that layer on exit; any interrupt may end it.
 */
using EntityStates;

namespace NarutoMod.Survivors.Naruto.SkillStates
{
	public class CloneChargeChakra : BaseState
	{
		public override void OnEnter()
		{
			base.OnEnter();
			base.PlayCrossfade("Arms, Override", "ChakraCharge", 0.15f);
		}
		public override void OnExit()
		{
			base.PlayCrossfade("Arms, Override", "BufferEmpty", 0.15f);
			base.OnExit();
		}
		public override InterruptPriority GetMinimumInterruptPriority() { return InterruptPriority.Any; }
	}
}
