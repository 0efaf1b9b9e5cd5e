/*
 * Each test drives a Naruto body through key taps and Host.Step and checks the resulting state
 * machines, chakra pool and damage against values read from NarutoTuning. Expected numbers are
 * therefore derived from the live settings, not fixed. HitLog hooks HealthComponent.TakeDamage to
 * record each DamageInfo aimed at one target, and tests dispose it with using, so the global hook
 * ends with the test. Equip swaps a slot's skill to a named variant of its own family before a
 * test needs it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NarutoMod.Survivors.Naruto;
using NarutoMod.Survivors.Naruto.Components;
using NarutoMod.Survivors.Naruto.SkillStates;
using RoR2;
using SurvivorFramework.Defense;
using SurvivorFramework.Forms;
using SurvivorFramework.Resources;
using SurvivorFramework.Skills;
using UnityEngine;
using Xunit;

namespace NarutoMod.Tests
{
    // Jobs 8-13 (Rasengan, Shunshin dodge, Substitution, Rasenshuriken, explosive kunai, kunai throw)
    // and the rules they rest on.
    public class SkillTests
    {
        /// <summary>
        /// First throws if the slot's family has no variant with that skillName, so a wrong name
        /// fails the test at once.
        /// </summary>
        static void Equip(GenericSkill slot, string skillName) =>
            slot.SetBaseSkill(slot.skillFamily.variants.First(v => v.skillDef.skillName == skillName).skillDef);

        // Every DamageInfo that reaches the target, as the game hands it to TakeDamage.
        sealed class HitLog : IDisposable
        {
            public readonly List<DamageInfo> hits = new List<DamageInfo>();
            readonly On.RoR2.HealthComponent.hook_TakeDamage hook;
            public HitLog(HealthComponent target)
            {
                // Only hits on the given target are recorded. orig is still called, so the damage
                // lands as usual and the target's health can be checked too.
                hook = (orig, self, info) => { if (self == target) hits.Add(info); orig(self, info); };
                // The handler goes on a global hook. It must be removed in Dispose, or later tests
                // would keep recording into this list.
                On.RoR2.HealthComponent.TakeDamage += hook;
            }
            /// <summary>
            /// Sums the damage field of each recorded DamageInfo as handed to TakeDamage.
            /// </summary>
            public float Total => hits.Sum(h => h.damage);
            public void Dispose() => On.RoR2.HealthComponent.TakeDamage -= hook;
        }

        // ---- job 8: Rasengan ----

        [Fact]
        public void RasenganChargesDashesGrindsAndFinishesWithABlast()
        {
            var body = Host.Ready();
            var weapon = Host.Machine(body, "Weapon");
            var pool = body.GetComponent<ResourcePool>();
            // The enemy's 1e6 health keeps it alive through every hit, so all the hits can be
            // counted.
            var enemy = Host.Enemy(new Vector3(0f, 0f, 10f), 1e6f);
            using var log = new HitLog(enemy.healthComponent);
            float full = pool.current;
            Host.Hold(KeyCode.Mouse1);
            Host.Step(0.6f);
            Assert.IsType<RasenganCharge>(weapon.state);
            // After 0.6 s of charging, more than RasenganCost + 5 must be gone, which covers the
            // up-front cost plus the per-second drain.
            Assert.True(full - pool.current > NarutoTuning.RasenganCost.Value + 5f);   // up front + per second
            Host.Release(KeyCode.Mouse1);
            Assert.True(Host.Until(() => weapon.state is RasenganDash, 0.5f));
            float charge = ((RasenganDash)weapon.state).chargeTime;
            Assert.InRange(charge, 0.4f, 0.7f);
            Assert.True(Host.Until(() => log.hits.Count >= 6, 2f));
            // Of the hits counted, exactly five carry Stun1s.
            Assert.Equal(5, log.hits.Count(h => (h.damageType.damageType & DamageType.Stun1s) != 0));
            // For example, with a body damage of 12, RasenganDamage 4, a per-second value of 2 and
            // a charge of 0.6, the hits must sum to 12 × 5.2 = 62.4.
            float total = body.damage * (NarutoTuning.RasenganDamage.Value + NarutoTuning.RasenganDamagePerChargeSecond.Value * charge);
            Assert.Equal(total, log.Total, 1);
            Assert.True(Host.Until(() => weapon.IsInMainState(), 1f));
        }

        [Fact]
        public void RasenganPressedAgainDuringTheDashFizzlesOnTheGround()
        {
            var body = Host.Ready();
            var weapon = Host.Machine(body, "Weapon");
            var enemy = Host.Enemy(new Vector3(0f, 0f, 15f), 1e6f);
            Host.Tap(KeyCode.Mouse1);
            Assert.True(Host.Until(() => weapon.state is RasenganDash, 0.5f));
            Host.Step(Host.Frame);
            // The second press comes one frame into the dash. The weapon must be back in its main
            // state within 0.5 s, with the enemy at z 15 untouched and the body short of z 10.
            Host.Tap(KeyCode.Mouse1);
            Assert.True(Host.Until(() => weapon.IsInMainState(), 0.5f));
            Host.Step(0.5f);
            Assert.Equal(enemy.healthComponent.fullHealth, enemy.healthComponent.health);
            Assert.True(body.transform.position.z < 10f);
        }

        // ---- job 9: Shunshin dodge ----

        [Theory]
        [InlineData(0, false)]
        [InlineData(3, true)]
        public void DodgeSpendsChakraAndDashesBackwardsWithAYellowFlashFromForm3(int form, bool flash)
        {
            var body = Host.Ready();
            // ApplyServer sets the form straight on the server, and one frame lets it apply before
            // the dodge.
            body.GetComponent<FormController>().ApplyServer(form);
            Host.Step(Host.Frame);
            var pool = body.GetComponent<ResourcePool>();
            float before = pool.current;
            EffectManager.StandInSpawned.Clear();
            Host.Tap(KeyCode.LeftShift);
            Host.Step(Host.Frame);
            Assert.IsType<NarutoDodge>(Host.Machine(body, "Body").state);
            Assert.Equal(before - NarutoTuning.DodgeChakraCost.Value, pool.current, 0.5);  // less a frame of regen
            Assert.True(body.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            // Only form 3 multiplies the dodge speed by DodgeFlashSpeedMult. The NarutoFlash
            // effect must appear in the same case and not in form 0.
            float speed = NarutoTuning.DodgeTravelSpeed.Value * (flash ? NarutoTuning.DodgeFlashSpeedMult.Value : 1f);
            // Backwards is -z, and the speed must fall between 90% and 100% of the expected value.
            Assert.InRange(-body.characterMotor.velocity.z, 0.9f * speed, speed);  // backwards, less a frame of the motor
            Assert.Equal(flash, EffectManager.StandInSpawned.Contains("NarutoFlash"));
            Assert.True(Host.Until(() => Host.Machine(body, "Body").state is NarutoMain, 1f));
            Assert.True(body.transform.position.z < -5f);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DodgeOnAWallGlidesAlongItWithInputAndPushesOffWithout(bool glide)
        {
            var body = Host.Ready();
            var walker = body.GetComponent<SurvivorFramework.Movement.SurfaceWalker>();
            // The body starts 1.5 m from the wall's face, so the run reaches it quickly.
            body.transform.position = new Vector3(6f, 1f, 0f);
            CameraRigController.StandInAimDirection = Vector3.right;              // facing the wall at x = 7.5
            Host.Hold(KeyCode.W);
            Assert.True(Host.Until(() => walker.onWall, 2f));
            Host.Release(KeyCode.W);
            if (glide) Host.Hold(KeyCode.A);                                      // along the wall (+z)
            Host.Step(0.1f);
            Vector3 from = body.transform.position;
            Host.Tap(KeyCode.LeftShift);
            Host.Step(0.2f);
            Vector3 moved = body.transform.position - from;
            Assert.Equal(glide, walker.onWall);
            // The glide must carry the body over 4 m along +z in 0.2 s while it stays attached.
            // Without input, the dodge throws it over 4 m off the wall toward -x.
            Assert.True(glide ? moved.z > 4f : moved.x < -4f);
        }

        // ---- job 10: Substitution ----

        [Fact]
        public void SubstitutionNegatesTheNextHitSwapsAndStartsItsCooldownAtTheSwap()
        {
            var body = Host.Ready();
            var utility = body.skillLocator.utility;
            Equip(utility, "NarutoSubstitution");
            Host.Tap(KeyCode.LeftShift);
            Assert.IsType<SubstitutionSign>(Host.Machine(body, "Weapon2").state);
            Host.Step(1f);
            Assert.Equal(0, utility.stock);
            Assert.Equal(0f, utility.rechargeStopwatch);       // armed: the cooldown waits for the swap
            var enemy = Host.Enemy(new Vector3(0f, 0f, 3f));
            Vector3 from = body.footPosition;
            float hp = body.healthComponent.health;
            // The attacker and the hit position are given, so the hit looks like an enemy strike
            // at the body's feet.
            body.healthComponent.TakeDamage(new DamageInfo { damage = 50f, attacker = enemy.gameObject, position = from });
            Host.Step(Host.Frame);
            Assert.Equal(hp, body.healthComponent.health);
            float moved = Vector3.Distance(from, body.footPosition);
            // The swap distance must fall within SubTeleportMinDist to SubTeleportMaxDist, with
            // 0.5 m of slack either side.
            Assert.InRange(moved, NarutoTuning.SubTeleportMinDist.Value - 0.5f, NarutoTuning.SubTeleportMaxDist.Value + 0.5f);
            Assert.True(body.HasBuff(RoR2Content.Buffs.HiddenInvincibility));
            Assert.Contains(StandInHost.SceneObjects, g => g.name == "SubstitutionLog" && Vector3.Distance(g.transform.position, from) < 1f);
            Host.Step(1f);
            // The stopwatch passes 0.9 a second after the swap, so the cooldown began at the swap
            // and not at the cast.
            Assert.True(utility.rechargeStopwatch > 0.9f);
            Host.Step(1f);
            body.healthComponent.TakeDamage(new DamageInfo { damage = 50f, attacker = enemy.gameObject, position = body.footPosition });
            Assert.Equal(hp - 50f, body.healthComponent.health, 1); // disarmed after one swap
        }

        // ---- job 11: Rasenshuriken ----

        [Fact]
        public void RasenshurikenThrownFollowsTheAimAndDetonatesOnPressIntoATickingBlast()
        {
            var body = Host.Ready();
            var weapon = Host.Machine(body, "Weapon");
            // The enemy stands 5 m off to +x, so the shuriken reaches it only by steering.
            var enemy = Host.Enemy(new Vector3(5f, 0f, 14f), 1e6f);
            using var log = new HitLog(enemy.healthComponent);
            Host.Hold(KeyCode.R);
            Host.Step(1f);
            Assert.IsType<RasenshurikenCharge>(weapon.state);
            Assert.Contains(body.modelLocator.modelTransform.GetComponentsInChildren<Transform>(), t => t.name == "RasenshurikenHeld");
            Host.Release(KeyCode.R);
            Assert.True(Host.Until(() => RasenshurikenProjectile.live.Count == 1, 1f));
            var shuriken = RasenshurikenProjectile.live[0];
            // The aim turns about 16.7° toward +x (0.3 across per 1 forward), and within 0.2 s the
            // shuriken's forward must follow it.
            CameraRigController.StandInAimDirection = new Vector3(0.3f, 0f, 1f).normalized;
            Host.Step(0.2f);
            Assert.True(shuriken.transform.forward.x > 0.05f);                 // turns toward the aim
            Assert.True(Host.Until(() => shuriken.transform.position.z > 12f, 1f));
            // No hits may land before the detonating press, so flying through or near the target
            // deals nothing.
            Assert.Empty(log.hits);
            Host.Tap(KeyCode.R);
            Assert.True(Host.Until(() => log.hits.Count >= 10, 2f));
            Host.Step(0.5f);
            // Another 0.5 s with no new hits shows the blast stops at exactly 10 ticks. The
            // shuriken must then have left the live list.
            Assert.Equal(10, log.hits.Count);
            // held ~0.4 s past the 0.6 s form time of a 2 s max charge: per tick lerp(2.2, 5.8, ~0.2) x damage
            float Tick(float c) => body.damage * Mathf.Lerp(NarutoTuning.RasenshurikenTickDamageMin.Value, NarutoTuning.RasenshurikenTickDamageMax.Value, c);
            // For example, lerp(2.2, 5.8, 0.2) gives 2.92 per tick before it is scaled by body
            // damage.
            Assert.All(log.hits, h => Assert.InRange(h.damage, Tick(0.15f), Tick(0.21f)));
            Assert.Empty(RasenshurikenProjectile.live);
        }

        // ---- job 12: explosive kunai ----

        [Fact]
        public void ExplosiveKunaiFliesAndExplodesOnTheEnemy()
        {
            var body = Host.Ready();
            Equip(body.skillLocator.special, "NarutoExplosiveKunai");
            var enemy = Host.Enemy(new Vector3(0f, 0f, 20f), 1e6f);
            var beside = Host.Enemy(new Vector3(NarutoTuning.KunaiRadius.Value * 0.8f, 0f, 20f), 1e6f);   // off the flight line, in the blast
            using var log = new HitLog(enemy.healthComponent);
            Host.Tap(KeyCode.R);
            // The bomb is thrown from the Weapon2 machine, which runs beside the primary Weapon
            // machine.
            Assert.IsType<ThrowBomb>(Host.Machine(body, "Weapon2").state);
            Assert.True(Host.Until(() => log.hits.Count > 0, 1.5f));
            // The main target takes exactly one KunaiDamage hit, and the enemy beside it is hurt
            // only through the blast radius.
            Assert.Equal(body.damage * NarutoTuning.KunaiDamage.Value, log.Total, 1);
            Assert.True(beside.healthComponent.health < beside.healthComponent.fullHealth);
        }

        // ---- job 13: kunai throw with charges ----

        [Fact]
        public void KunaiThrowSpendsOneOfThreeChargesPerThrowAndHitsOneTarget()
        {
            var body = Host.Ready();
            var special = body.skillLocator.special;
            Equip(special, "NarutoKunai");
            Assert.Equal(NarutoTuning.ThrowCharges.Value, special.stock);
            var enemy = Host.Enemy(new Vector3(0f, 0f, 20f), 1e6f);
            var beside = Host.Enemy(new Vector3(2f, 0f, 20f), 1e6f);
            using var log = new HitLog(enemy.healthComponent);
            // The three throws come 0.5 s apart and empty the stock. The fourth tap, at zero
            // stock, adds no throw, so exactly three hits land.
            for (int i = 0; i < 3; i++) { Host.Tap(KeyCode.R); Host.Step(0.5f); }
            Assert.Equal(0, special.stock);
            Host.Tap(KeyCode.R);
            Assert.True(Host.Until(() => log.hits.Count >= 3, 1f));
            Host.Step(0.5f);
            Assert.Equal(3, log.hits.Count);
            Assert.Equal(3 * body.damage * NarutoTuning.ThrowDamage.Value, log.Total, 1);
            Assert.Equal(beside.healthComponent.fullHealth, beside.healthComponent.health);   // single target, no blast
        }

        // ---- rules ----

        [Fact]
        public void RasenganMaxChargeAndSizeGrowWithChargeAndTotalMastery()
        {
            var body = Host.Ready();
            var chakra = body.GetComponent<NarutoChakraController>();
            float rate = NarutoTuning.RasenganSizeGrowthRate.Value, maxSize = NarutoTuning.RasenganMaxSize.Value;
            // SizeFor grows as exp(rate × charge), so MaxChargeFor is the time at which it reaches
            // maxSize: ln(maxSize)/rate. For example, a rate of 0.5 and a max of 3 give about 2.2
            // s.
            Assert.Equal(Mathf.Log(maxSize) / rate, RasenganCharge.MaxChargeFor(chakra), 3);  // total mastery 1
            Assert.Equal(Mathf.Exp(rate * 1f), RasenganCharge.SizeFor(1f, chakra), 3);
            Assert.Equal(maxSize, RasenganCharge.SizeFor(60f, chakra), 3);                     // capped
            Assert.Equal(1f, RasenganCharge.SizeFor(-1f, chakra), 3);
            // the largest ball grows evenly to x MaxSizeMult at total mastery MaxSizeMastery (30)
            chakra.mastery.Unlock(1, NarutoTuning.RasenganMaxSizeMastery.Value - 1);
            float top = maxSize * NarutoTuning.RasenganMaxSizeMult.Value;
            Assert.Equal(Mathf.Log(top) / rate, RasenganCharge.MaxChargeFor(chakra), 3);
            Assert.Equal(top, RasenganCharge.SizeFor(60f, chakra), 3);
        }

        [Theory]
        [InlineData(2f, 100f, 60f)]    // the multiplier raises the cost
        [InlineData(0.5f, 100f, 80f)]  // never below the base cost
        [InlineData(2f, 30f, 0f)]      // affordable at base but not multiplied: the rest of the pool goes
        [InlineData(1f, 10f, 10f)]     // short pool: not ready, nothing spent
        public void ResourceSkillCostUsesTheMultiplierAndAShortPoolIsNotReady(float mult, float have, float left)
        {
            var body = Host.Ready();
            var pool = body.GetComponent<ResourcePool>();
            // The pool is spent down to have before the dodge is tried.
            pool.TrySpend(pool.current - have);
            // costMultiplier is static and shared by every ResourceSkillDef, so the saved delegate
            // is put back in finally.
            var saved = ResourceSkillDef.costMultiplier;
            ResourceSkillDef.costMultiplier = slot => mult;
            try
            {
                Host.Tap(KeyCode.LeftShift);
                Host.Step(Host.Frame);
                // The rows imply a base dodge cost of 20. With a multiplier of 2, the cost is 40,
                // which leaves 60 of 100. With 0.5, the cost stays at 20. With 30 in the pool, 20
                // is affordable but 40 is not, so all 30 go. With 10, nothing is spent.
                Assert.Equal(left, pool.current, 0.5);
                // The dodge starts exactly when the pool covers the base cost, whatever the
                // multiplier.
                Assert.Equal(have >= NarutoTuning.DodgeChakraCost.Value, Host.Machine(body, "Body").state is NarutoDodge);
            }
            finally { ResourceSkillDef.costMultiplier = saved; }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SubstitutionNegatesDamageOverTimeOnlyWhenConfigured(bool negateDot)
        {
            var body = Host.Ready();
            Equip(body.skillLocator.utility, "NarutoSubstitution");
            Host.Set("Substitution", "Negate Damage Over Time", negateDot.ToString());
            try
            {
                // One frame passes after the setting changes, before the sign is cast.
                Host.Step(Host.Frame);
                Host.Tap(KeyCode.LeftShift);
                float hp = body.healthComponent.health;
                Vector3 from = body.footPosition;
                // The burn hit carries a dotIndex and no attacker.
                body.healthComponent.TakeDamage(new DamageInfo { damage = 20f, dotIndex = DotController.DotIndex.Burn, position = from });
                Host.Step(Host.Frame);
                Assert.Equal(negateDot ? hp : hp - 20f, body.healthComponent.health, 1);
                // When negated, the 20 damage is avoided and the body swaps more than 5 m away.
                // Otherwise it loses 20 health and stays put.
                Assert.Equal(negateDot, Vector3.Distance(from, body.footPosition) > 5f);
            }
            finally { Host.Set("Substitution", "Negate Damage Over Time", "true"); }
        }
    }
}
