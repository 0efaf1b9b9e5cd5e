/*
 * Hands a fixed list of entity-state classes to Content.AddEntityState as Type objects, one call
 * per class, all inside the single Init method. No instances are created and nothing is returned.
 * A state type that is missing from this list is never passed over by this code.
 */
using NarutoMod.Modules;
using NarutoMod.Survivors.Naruto.SkillStates;

namespace NarutoMod.Survivors.Naruto {
    public static class NarutoStates {
        /// <summary>
        /// Each line is an independent call, so the blank-line groupings have no effect on what is
        /// passed. Calling Init a second time would pass every type again, and how repeats are
        /// handled is up to Content.AddEntityState.
        /// </summary>
        public static void Init() {
            Content.AddEntityState(typeof(NarutoMain));

            Content.AddEntityState(typeof(RasenganCharge));
            Content.AddEntityState(typeof(RasenganDash));
            Content.AddEntityState(typeof(SubstitutionSign));

            Content.AddEntityState(typeof(SlashCombo));

            Content.AddEntityState(typeof(NarutoDodge));

            Content.AddEntityState(typeof(NarutoDeath));

            Content.AddEntityState(typeof(Shoot));
            Content.AddEntityState(typeof(Roll));

            Content.AddEntityState(typeof(ThrowBomb));

            Content.AddEntityState(typeof(RasenganCancelled));

            Content.AddEntityState(typeof(NarutoDivePunch));

            Content.AddEntityState(typeof(NarutoReviveRise));

            Content.AddEntityState(typeof(NarutoSprintKick));

            Content.AddEntityState(typeof(ThrowKunai));
            Content.AddEntityState(typeof(CloneChargeChakra));
            Content.AddEntityState(typeof(CloneDeath));
            Content.AddEntityState(typeof(NarutoSpawnSmoke));
            Content.AddEntityState(typeof(RasenshurikenCharge));

            Content.AddEntityState(typeof(NineTailsRasenganCharge));
            Content.AddEntityState(typeof(NineTailsRasenganDash));
            Content.AddEntityState(typeof(SageDualRasenganCharge));
            Content.AddEntityState(typeof(SageDualRasenganDash));
            Content.AddEntityState(typeof(TailedBeastRasenganCharge));
            Content.AddEntityState(typeof(TailedBeastRasenganDash));
            Content.AddEntityState(typeof(TailedBeastBombCharge));
            Content.AddEntityState(typeof(SixPathsBarrage));
            Content.AddEntityState(typeof(NarutoAirKick));

            Content.AddEntityState(typeof(KuramaAvatarCharge));
            Content.AddEntityState(typeof(KuramaClaw));
            Content.AddEntityState(typeof(KuramaRoar));
            Content.AddEntityState(typeof(KuramaChakraDash));
            Content.AddEntityState(typeof(KuramaRasenshuriken));
            Content.AddEntityState(typeof(KuramaBeastBomb));
            Content.AddEntityState(typeof(KuramaBombBarrage));
            Content.AddEntityState(typeof(KuramaYinYangRasenshuriken));
        }
    }
}
