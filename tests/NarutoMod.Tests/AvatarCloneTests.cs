// Jobs 30-39: the Kurama avatar and its skills, shadow clones (summon, wheel, mimic, AI), and the clone cap/refund rules.
using System.Collections.Generic;
using System.Linq;
using NarutoMod.Survivors.Naruto;
using NarutoMod.Survivors.Naruto.Clones;
using NarutoMod.Survivors.Naruto.Components;
using NarutoMod.Survivors.Naruto.SkillStates;
using RoR2;
using SurvivorFramework.Forms;
using SurvivorFramework.Mastery;
using SurvivorFramework.Resources;
using UnityEngine;
using Xunit;

namespace NarutoMod.Tests
{
    /// <summary>
    /// Most tests build a fresh Naruto through Host, press and release keys between fixed time
    /// steps, and then read the result from his skill slots, chakra pool, Weapon state machine,
    /// clone list or an enemy's lost health; expected values come from NarutoTuning rather than
    /// fixed numbers.
    /// </summary>
    public class AvatarCloneTests
    {
        /// <summary>Naruto already in the avatar of this version (4 Kurama, 5 Six Paths), chakra full.</summary>
        static CharacterBody InAvatar(int version)
        {
            var body = Host.Ready();
            // Unlocks every form index from 4 up to version at level 1, so version 4 unlocks only
            // form 4 and version 5 unlocks both 4 and 5; one frame then passes before chakra is
            // filled.
            for (int f = 4; f <= version; f++) body.GetComponent<MasteryTracker>().Unlock(f, 1);
            Host.Step(Host.Frame);
            // Chakra is filled before the request and again after it, because entering the avatar
            // spends AvatarCost (see job 30), so each test starts in the avatar with a full pool.
            body.GetComponent<ResourcePool>().Add(1000f);
            NarutoKuramaAvatar.Of(body.gameObject).Request(true);
            Host.Step(0.1f);
            body.GetComponent<ResourcePool>().Add(1000f);
            return body;
        }

        /// <summary>
        /// Damage taken so far, as full health minus current health; this only works because each
        /// enemy here starts at full health and nothing heals it.
        /// </summary>
        static float Dealt(CharacterBody enemy) => enemy.healthComponent.fullHealth - enemy.healthComponent.health;

        /// <summary>
        /// Aims along the line from the body's aim origin to the target's core, normalized so only
        /// the direction counts.
        /// </summary>
        static void AimAt(CharacterBody body, CharacterBody target) =>
            CameraRigController.StandInAimDirection = (target.corePosition - body.inputBank.aimOrigin).normalized;

        static List<CharacterMaster> ClonesOf(CharacterBody body)
        {
            var list = new List<CharacterMaster>();
            NarutoClones.ClonesOf(body.master, list);
            return list;
        }

        /// <summary>
        /// Summons n clones directly through NarutoClones with 0 as the third argument instead of
        /// holding X, then steps 0.1 s so the clones exist before the test goes on.
        /// </summary>
        static CharacterBody WithClones(int n)
        {
            var body = Host.Ready();
            NarutoClones.RequestSummon(body, n, 0f);
            Host.Step(0.1f);
            return body;
        }

        // job 30
        [Fact]
        public void HoldingGChargesIntoTheAvatarAndTappingGLeavesIt()
        {
            var body = Host.Ready();
            body.GetComponent<MasteryTracker>().Unlock(4, 1);
            var pool = body.GetComponent<ResourcePool>();
            var avatar = NarutoKuramaAvatar.Of(body.gameObject);
            var slash = body.skillLocator.primary.skillDef;
            float damage0 = body.damage, speed0 = body.moveSpeed;
            // Holding G, rather than tapping it, starts the charge; the same key tapped later
            // leaves the avatar.
            Host.Hold(KeyCode.G);
            Host.Step(0.2f);
            Assert.IsType<KuramaAvatarCharge>(Host.Machine(body, "Weapon").state);
            Assert.True(body.GetComponent<NarutoChakraController>().skillLock > 0);   // other skills wait for the charge
            float last = 0f;
            // Steps until the avatar is active and stores chakra on every frame before that, so
            // last is the pool just before activation and the drop across the final step is the
            // entry cost, which must equal AvatarCost within 1.
            Assert.True(Host.Until(() => { if (avatar.Active) return true; last = pool.current; return false; }, 2.5f));
            Assert.InRange(last - pool.current, NarutoTuning.AvatarCost.Value - 1f, NarutoTuning.AvatarCost.Value + 1f);
            Host.Release(KeyCode.G);
            Host.Step(0.1f);
            Assert.NotNull(avatar.AvatarRoot);
            Assert.Equal(4, body.GetComponent<FormController>().ActiveForm);
            // Damage and move speed must each be more than double their values before entry.
            Assert.True(body.damage > damage0 * 2f && body.moveSpeed > speed0 * 2f);
            Assert.Same(NarutoKuramaAvatar.clawDef, body.skillLocator.primary.skillDef);
            Assert.Same(NarutoKuramaAvatar.roarDef, body.skillLocator.secondary.skillDef);
            Assert.Same(NarutoKuramaAvatar.dashDef, body.skillLocator.utility.skillDef);
            Assert.Same(NarutoKuramaAvatar.bombDef, body.skillLocator.special.skillDef);
            float before = pool.current;
            Host.Step(1f);
            // A full second in the avatar must cost more than 5 chakra net of regen.
            Assert.True(pool.current < before - 5f);   // the upkeep outruns regen
            Host.Tap(KeyCode.G);
            Host.Step(0.1f);
            Assert.False(body.HasBuff(NarutoBuffs.avatarBuff));
            Assert.Null(avatar.AvatarRoot);
            Assert.Same(slash, body.skillLocator.primary.skillDef);
        }

        // job 31
        [Fact]
        public void AvatarClawComboSwingsAgainWhileHeld()
        {
            var body = InAvatar(4);
            var enemy = Host.Enemy(new Vector3(0f, 0f, 10f), 100000f);
            Host.Hold(KeyCode.Mouse0);
            Host.Step(Host.Frame);
            Assert.IsType<KuramaClaw>(Host.Machine(body, "Weapon").state);
            // The expected damage of one claw swing; 100000 health keeps the enemy alive through
            // the whole chain.
            float swing = body.damage * NarutoTuning.AvatarClawDamage.Value;
            Assert.True(Host.Until(() => Dealt(enemy) > 0f, 1f));
            Assert.InRange(Dealt(enemy), swing * 0.99f, swing * 2.01f);   // one swing (a crit doubles it)
            float first = Dealt(enemy);
            // A second rise in damage taken while Mouse0 is still held shows that a new swing
            // started without a new press.
            Assert.True(Host.Until(() => Dealt(enemy) > first, 2f));   // the held button chains the next swing
            Host.Release(KeyCode.Mouse0);
        }

        // job 32
        [Fact]
        public void AvatarRoarBlastsAndStunsWhatIsInFront()
        {
            var body = InAvatar(4);
            var enemy = Host.Enemy(new Vector3(0f, 0f, 10f), 100000f);
            // SetStateOnHurt on the enemy lets the stun be read back through its
            // StandInStunnedUntil time at the end.
            var stun = enemy.gameObject.AddComponent<SetStateOnHurt>();
            Host.Tap(KeyCode.Mouse1);
            Host.Step(Host.Frame);
            Host.Step(0.3f);   // the wind-up: rooted, nothing hit yet
            Assert.IsType<KuramaRoar>(Host.Machine(body, "Weapon").state);
            // Nothing is dealt after 0.3 s, so the blast lands only after the wind-up.
            Assert.Equal(0f, Dealt(enemy));
            Assert.True(Host.Until(() => Dealt(enemy) > 0f, 1f));
            Assert.True(Dealt(enemy) >= body.damage * NarutoTuning.AvatarRoarDamage.Value * 0.99f);
            Assert.True(stun.StandInStunnedUntil > Time.time);
        }

        // job 33
        [Fact]
        public void AvatarDashCarriesTheAvatarForwardThroughEnemies()
        {
            var body = InAvatar(4);
            var enemy = Host.Enemy(new Vector3(0f, 0f, 15f), 100000f);
            Host.Tap(KeyCode.LeftShift);
            Host.Step(Host.Frame);
            Assert.IsType<KuramaChakraDash>(Host.Machine(body, "Weapon").state);
            Host.Step(0.8f);
            // The enemy stands at z 15, so ending past z 20 after 0.8 s means the dash carried on
            // beyond it rather than stopping; damage dealt shows it hit the enemy on the way.
            Assert.True(body.transform.position.z > 20f);
            Assert.True(Dealt(enemy) > 0f);
        }

        // job 34: R is the Tailed Beast Bomb in the Kurama avatar, the giant Rasenshuriken in the Six Paths one,
        // and follows a flip of the version with F while the avatar is up
        [Theory]
        [InlineData(4, typeof(KuramaBeastBomb), "TailedBeastOrb")]
        [InlineData(5, typeof(KuramaRasenshuriken), "RasenshurikenHeld")]
        public void AvatarSpecialIsAHeldBombOrGiantRasenshuriken(int version, System.Type state, string held)
        {
            // Both cases start in the Six Paths avatar (5); the version 4 case taps F and waits
            // 0.6 s, which checks that R follows a version flip made while the avatar is up.
            var body = InAvatar(5);
            if (version == 4) { Host.Tap(KeyCode.F); Host.Step(0.6f); }
            Assert.Equal(version, NarutoKuramaAvatar.Of(body.gameObject).Version);
            var enemy = Host.Enemy(new Vector3(0f, 0f, 25f), 100000f);
            AimAt(body, enemy);
            Host.Hold(KeyCode.R);
            Host.Step(0.2f);
            Assert.IsType(state, Host.Machine(body, "Weapon").state);
            Host.Step(1f);
            // After 1.2 s of holding, an object named for the held technique must be in the scene;
            // Release then throws it and damage must follow within 2 s.
            Assert.Contains(StandInHost.SceneObjects, g => g && g.name == held);
            Host.Release(KeyCode.R);
            Assert.True(Host.Until(() => Dealt(enemy) > 0f, 2f));
        }

        // job 35: V in the avatar is the bomb barrage (4 balls) or the Yin-Yang Rasenshuriken (2)
        [Theory]
        [InlineData(4, typeof(KuramaBombBarrage), "NarutoAvatarTbbProjectile", 4)]
        [InlineData(5, typeof(KuramaYinYangRasenshuriken), "NarutoAvatarY", 2)]
        public void AvatarFormTechniqueThrowsItsVolley(int version, System.Type state, string projectile, int count)
        {
            var body = InAvatar(version);
            var pool = body.GetComponent<ResourcePool>();
            var enemy = Host.Enemy(new Vector3(0f, 0f, 25f), 100000f);
            AimAt(body, enemy);
            float before = pool.current;
            Host.Tap(KeyCode.V);
            Host.Step(Host.Frame);
            Assert.IsType(state, Host.Machine(body, "Weapon").state);
            // The spend must equal the form ability cost at index version + 2, within 1: Cost(6)
            // in the Kurama avatar and Cost(7) in the Six Paths one.
            Assert.InRange(before - pool.current, NarutoFormAbility.Cost(version + 2) - 1f, NarutoFormAbility.Cost(version + 2) + 1f);
            var seen = new HashSet<GameObject>();
            // Over 2 s, every scene object whose name starts with the projectile prefix and
            // contains Projectile goes into a set, so a ball that lasts many frames counts once;
            // the lambda always returns false, so Until runs the whole 2 s.
            Host.Until(() => { seen.UnionWith(StandInHost.SceneObjects.Where(g => g && g.name.StartsWith(projectile) && g.name.Contains("Projectile"))); return false; }, 2f);
            Assert.Equal(count, seen.Count);
            Assert.True(Dealt(enemy) > 0f);
        }

        // job 36
        // job 37 (Charge order)
        [Fact]
        public void ClonesToldToChargeAddChakra()
        {
            var body = WithClones(2);
            var pool = body.GetComponent<ResourcePool>();
            // Spending 60 first leaves room below max so gains can show; idleGain, the first
            // second's gain with idle clones, serves as the regen baseline that is taken off
            // later.
            pool.TrySpend(60f);
            float before = pool.current;
            Host.Step(1f);
            float idleGain = pool.current - before;
            body.GetComponent<NarutoCloneController>().Issue(CloneCommand.Charge, false);
            Host.Step(0.3f);
            Assert.All(ClonesOf(body), m => Assert.IsType<CloneChargeChakra>(Host.Machine(m.GetBody(), "Weapon").state));
            before = pool.current;
            Host.Step(1f);
            // With 2 clones charging, the gain over 1 s beyond the idle baseline must be 2 ×
            // ChakraChargeCloneRate within 0.2; the check assumes regen stays the same across both
            // seconds.
            Assert.InRange(pool.current - before - idleGain, 2f * NarutoTuning.ChakraChargeCloneRate.Value - 0.2f, 2f * NarutoTuning.ChakraChargeCloneRate.Value + 0.2f);
        }

        [Fact]
        public void HoldingXSummonsClonesByHoldTimeForChakra()
        {
            var body = Host.Ready();
            var pool = body.GetComponent<ResourcePool>();
            float before = pool.current;
            Host.Hold(KeyCode.X);
            Host.Step(0.2f);   // 1 clone + 1 per 0.15 s held
            Host.Release(KeyCode.X);
            Host.Step(Host.Frame);
            Assert.Equal(2, ClonesOf(body).Count);
            // Two clones cost 2 × CloneSummonCostPerClone, within 1.
            Assert.InRange(before - pool.current, 2 * NarutoTuning.CloneSummonCostPerClone.Value - 1f, 2 * NarutoTuning.CloneSummonCostPerClone.Value + 1f);
            Host.Step(0.1f);
            // After 0.1 s more, the pool reserves ChakraCloneReserve for each of the 2 live
            // clones.
            Assert.Equal(2 * NarutoTuning.ChakraCloneReserve.Value, pool.reserved);
        }

        // job 37
        [Fact]
        public void WheelClickSendsTheClonesAfterTheEnemy()
        {
            var body = WithClones(2);
            var enemy = Host.Enemy(new Vector3(0f, 0f, 25f), 100000f);   // beyond the followers' engage range
            Host.Hold(KeyCode.Z);
            // Z is held for 0.35 s before the click, and Mouse0 is tapped while Z is still down,
            // so the click gives a wheel choice.
            Host.Step(0.35f);
            Input.StandInSetMousePosition(new Vector3(960f, 840f, 0f));   // straight up: Attack
            Host.Tap(KeyCode.Mouse0);
            Host.Release(KeyCode.Z);
            Host.Step(Host.Frame);
            Assert.True(Host.Machine(body, "Weapon").IsInMainState());   // the click gave the order, not a punch
            // Every clone must come within 4 of the enemy's feet in 4 s; the enemy at z 25 is
            // beyond the range at which following clones engage on their own, so only the order
            // brings them there.
            Assert.True(Host.Until(() => ClonesOf(body).All(m => Vector3.Distance(m.GetBody().footPosition, enemy.footPosition) < 4f), 4f));
        }

        // job 38
        [Fact]
        public void MimicClonesCopyTheOwnersAttack()
        {
            var body = WithClones(2);
            var enemy = Host.Enemy(new Vector3(0f, 0f, 15f));
            var clones = body.GetComponent<NarutoCloneController>();
            clones.Issue(CloneCommand.Mimic, false);
            Host.Step(0.5f);   // a clone takes its ring place in front, between Naruto and his target
            // After the Mimic order, and before Naruto attacks, every clone must still be idle in
            // its main state.
            Assert.All(ClonesOf(body), m => Assert.True(Host.Machine(m.GetBody(), "Weapon").IsInMainState()));
            Host.Hold(KeyCode.Mouse0);
            Host.Step(0.2f);
            // While Mouse0 is held, each clone's aim must point within 5 degrees of the enemy's
            // core, measured from the clone's own aim origin.
            Assert.All(ClonesOf(body), m => Assert.InRange(Vector3.Angle(m.GetBody().inputBank.aimDirection, enemy.corePosition - m.GetBody().inputBank.aimOrigin), 0f, 5f));
            Host.Release(KeyCode.Mouse0);
            // Right after the release, every clone is still out of its main state, so it copied
            // the attack.
            Assert.All(ClonesOf(body), m => Assert.False(Host.Machine(m.GetBody(), "Weapon").IsInMainState()));
            // For 2 clones the multiplier is 1 + 2 × CloneMimicCostPerClone, compared to 4 places;
            // a per-clone value of 0.25, for example, would give 1.5.
            Assert.Equal(1f + 2 * NarutoTuning.CloneMimicCostPerClone.Value, clones.MimicCostMult, 4);
        }

        // job 39
        [Fact]
        public void FollowingCloneTeleportsBackAndVanishesOnDeath()
        {
            var body = WithClones(1);
            var clone = ClonesOf(body)[0].GetBody();
            // Naruto is moved 28 ahead; the clone must get within 6 of him in 0.6 s, the catch-up
            // the test name calls a teleport back.
            TeleportHelper.TeleportBody(body, new Vector3(0f, 0f, 28f));
            Assert.True(Host.Until(() => Vector3.Distance(clone.footPosition, body.footPosition) < 6f, 0.6f));
            clone.healthComponent.Suicide();
            // !clone uses Unity's destroyed-object check, so the clone's body must be destroyed
            // within 0.3 s of its death.
            Assert.True(Host.Until(() => !clone, 0.3f));
            Host.Step(1.2f);
            Assert.Empty(ClonesOf(body));
            // After 1.2 s more, the owner's clone list and the controller's aliveCount must both
            // be empty.
            Assert.Equal(0, body.GetComponent<NarutoCloneController>().aliveCount);
        }

        // rule: the clone cap grows with total mastery up to the hard cap
        [Theory]
        [InlineData(4, 6)]
        [InlineData(30, 9)]
        public void CloneCapGrowsWithMasteryUpToTheHardCap(int totalMastery, int cap)
        {
            Host.Start();
            // Host.Start is enough, since CapFor is called with the total mastery alone: 4 gives
            // 6, and 30 gives the hard cap of 9.
            Assert.Equal(cap, NarutoClones.CapFor(totalMastery));
        }

        // rule: holding X past the cap summons and charges only up to the cap
        [Fact]
        public void SummonStopsAtTheCap()
        {
            var body = Host.Ready();
            var pool = body.GetComponent<ResourcePool>();
            float before = pool.current;
            Host.Hold(KeyCode.X);
            // At 1 clone plus 1 per 0.15 s, a 1 s hold would plan 7 clones; only 3 come out, the
            // cap for this fresh Naruto.
            Host.Step(1f);
            Host.Release(KeyCode.X);
            Host.Step(Host.Frame);
            Assert.Equal(3, ClonesOf(body).Count);
            // 29 to 31 spent is the cost of those 3 clones only, about 10 each, so nothing above
            // the cap is charged.
            Assert.InRange(before - pool.current, 29f, 31f);
        }

        // rule: what the server's caps refuse is refunded
        [Fact]
        public void SummonRefusedByTheGlobalCapIsRefunded()
        {
            var body = Host.Ready();
            var pool = body.GetComponent<ResourcePool>();
            // Lowers the global clone cap to 1 through the config; the finally block sets it back
            // to 120 even when an assertion fails, so later tests are not capped.
            Host.Set("Clone", "Global Cap", "1");
            try
            {
                float before = pool.current;
                Host.Hold(KeyCode.X);
                Host.Step(0.35f);   // plans 3 clones
                Host.Release(KeyCode.X);
                Host.Step(Host.Frame);
                Assert.Single(ClonesOf(body));
                // Only one clone's cost, 9 to 11, stays spent, so the 2 refused clones were
                // refunded.
                Assert.InRange(before - pool.current, 9f, 11f);
            }
            finally { Host.Set("Clone", "Global Cap", "120"); }
        }
    }
}
