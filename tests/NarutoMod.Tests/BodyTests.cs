// Jobs 1-7 (plug-in start, spawn smoke, death, primary combo, sprint kick, dive punch, air axe kick)
// and the rules they rest on: combo steps and finisher, chakra leech, dive target selection.
using System.Collections.Generic;
using System.Linq;
using Example;
using NarutoMod.Survivors.Naruto;
using NarutoMod.Survivors.Naruto.Clones;
using NarutoMod.Survivors.Naruto.SkillStates;
using RoR2;
using RoR2.ContentManagement;
using SurvivorFramework.Forms;
using SurvivorFramework.Mastery;
using SurvivorFramework.Resources;
using UnityEngine;
using Xunit;

namespace NarutoMod.Tests
{
    /// <summary>
    /// Tests drive a fresh Naruto with simulated keys, step time in Host.Frame slices, and compare
    /// enemy health lost or chakra against values read from NarutoTuning.
    /// </summary>
    public class BodyTests
    {
        // A fresh Naruto in his main state, never critting (so damage compares exactly).
        static CharacterBody Ready()
        {
            var body = Host.Ready();
            // Base and per-level crit are both zeroed so no level gives crit back, and
            // RecalculateStats carries the change into the body's current stats.
            body.baseCrit = body.levelCrit = 0f;
            body.RecalculateStats();
            return body;
        }

        static float Lost(CharacterBody enemy) => enemy.healthComponent.fullHealth - enemy.healthComponent.health;

        // Puts the body at pos in the air, at rest.
        static void Lift(CharacterBody body, Vector3 pos)
        {
            body.characterMotor.Motor.SetPosition(pos);
            body.characterMotor.velocity = Vector3.zero;
            // Two frames pass so the motor has taken the new position and zero velocity before the
            // test acts.
            Host.Step(Host.Frame * 2);
        }

        [Fact]
        public void PluginStartRegistersTheSurvivorBodySkillsStatesBuffsAndTokens()
        {
            var body = Host.Start();
            // Finds the content pack whose survivor defs include a body prefab named NarutoBody;
            // the skill, state and buff checks run against that pack.
            var pack = ContentManager.StandInPacks.First(p => p.survivorDefs.Any(s => s.bodyPrefab && s.bodyPrefab.name == "NarutoBody"));
            Assert.Equal(NarutoTuning.BodyHp.Value, body.baseMaxHealth);
            Assert.Equal(NarutoTuning.BodyDamage.Value, body.baseDamage);
            Assert.Equal(NarutoTuning.BodySpeed.Value, body.baseMoveSpeed);
            Assert.Equal(NarutoTuning.BodyJumps.Value, body.baseJumpCount);
            Assert.Equal("NarutoSlash", body.skillLocator.primary.skillDef.skillName);
            Assert.IsType<NarutoComboSkillDef>(body.skillLocator.primary.skillDef);
            Assert.Contains(pack.skillDefs, d => d == body.skillLocator.primary.skillDef);
            Assert.Contains(typeof(SlashCombo), pack.entityStateTypes);
            Assert.Contains(typeof(NarutoAirKick), pack.entityStateTypes);
            Assert.Contains(pack.buffDefs, b => b == NarutoBuffs.armorBuff);
            Assert.NotNull(body.GetComponent<ResourcePool>());
            // A token that resolves to itself has no language string, so the name token and every
            // skill's name and description tokens must translate.
            Assert.NotEqual(NarutoSurvivor.NARUTO_PREFIX + "NAME", Language.GetString(NarutoSurvivor.NARUTO_PREFIX + "NAME"));
            Assert.All(pack.skillDefs, d => Assert.NotEqual(d.skillNameToken, Language.GetString(d.skillNameToken)));   // the avatar's too
            Assert.All(pack.skillDefs, d => Assert.NotEqual(d.skillDescriptionToken, Language.GetString(d.skillDescriptionToken)));
        }

        [Fact]
        public void SpawnPlaysTheSmokeHidesBrieflyThenGoesToMain()
        {
            EffectManager.StandInSpawned.Clear();
            var body = Host.Start();
            var model = body.modelLocator.modelTransform.GetComponent<CharacterModel>();
            Assert.IsType<NarutoSpawnSmoke>(Host.Machine(body, "Body").state);
            Assert.Contains(NarutoClones.Smoke().name, EffectManager.StandInSpawned);
            // Right after start the body is in the spawn smoke state, the smoke effect has been
            // spawned, and the model is hidden exactly once.
            Assert.Equal(1, model.invisibilityCount);
            Host.Step(0.25f);
            Assert.Equal(0, model.invisibilityCount);
            // At 0.25 s the model is visible again but the body is still in the smoke state; it
            // must reach NarutoMain within 0.4 s more.
            Assert.IsType<NarutoSpawnSmoke>(Host.Machine(body, "Body").state);
            Assert.True(Host.Until(() => Host.Machine(body, "Body").state is NarutoMain, 0.4f));
        }

        [Fact]
        public void DeathEntersNarutoDeathAndDismissesTheOwnersClones()
        {
            var body = Ready();
            Assert.Equal(2, NarutoClones.ServerSummon(body, 2));
            var clones = new List<CharacterMaster>();
            NarutoClones.ClonesOf(body.master, clones);
            var cloneBodies = clones.Select(m => m.GetBody()).ToList();
            // b && … makes a destroyed body count as not alive instead of failing on it.
            Assert.Equal(2, cloneBodies.Count(b => b && b.healthComponent.alive));

            body.healthComponent.Suicide();
            Host.Step(Host.Frame * 2);

            Assert.IsType<NarutoDeath>(Host.Machine(body, "Body").state);
            // Every clone body must be dead or destroyed two frames after the owner's death.
            Assert.All(cloneBodies, b => Assert.False(b && b.healthComponent.alive));
        }

        [Fact]
        public void PrimaryLungesAtAFarEnemyHitsItAndLeechesChakra()
        {
            var body = Ready();
            var pool = body.GetComponent<ResourcePool>();
            var enemy = Host.Enemy(new Vector3(0f, 0f, 7f));
            // Regen is turned off and the pool emptied by adding -max, so afterwards the pool
            // holds only what the hit leeched.
            pool.regenProvider = () => 0f;
            pool.Add(-pool.max);
            Host.Tap(KeyCode.Mouse0);
            Assert.True(Host.Until(() => Lost(enemy) > 0f, 0.6f));
            // The enemy is 7 ahead, so being past z 2.5 when the hit lands shows the primary
            // lunged toward it.
            Assert.True(body.transform.position.z > 2.5f, "lunged to " + body.transform.position.z);
            Assert.Equal(NarutoTuning.M1HitDamage.Value * body.damage, Lost(enemy), 2);
            // One hit on one enemy leeches max × M1ChakraLeech, checked to 3 places.
            Assert.Equal(pool.max * NarutoTuning.M1ChakraLeech.Value, pool.current, 3);
        }

        [Fact]
        public void SprintKickDashesAndKicks()
        {
            var body = Ready();
            // 2000 health keeps the enemy alive, so the full kick damage can be read back.
            var enemy = Host.Enemy(new Vector3(0f, 0f, 4f), 2000f);
            Host.Hold(KeyCode.W);
            // Holding W and LeftControl together makes Naruto sprint; the kick needs sprint when
            // Mouse0 is tapped.
            Host.Hold(KeyCode.LeftControl);
            Assert.True(Host.Until(() => body.isSprinting, 0.5f));
            float z = body.transform.position.z;
            Host.Tap(KeyCode.Mouse0);
            Host.Release(KeyCode.W);
            Host.Release(KeyCode.LeftControl);
            Assert.IsType<NarutoSprintKick>(Host.Machine(body, "Weapon").state);
            Assert.True(Host.Until(() => !(Host.Machine(body, "Weapon").state is NarutoSprintKick), 1f));
            Assert.Equal(NarutoTuning.SprintkickDamage.Value * body.damage, Lost(enemy), 2);
            Assert.False(body.isSprinting);
            // The kick ends sprint and must carry Naruto at least SprintkickDashDistance forward.
            Assert.True(body.transform.position.z - z >= NarutoTuning.SprintkickDashDistance.Value, "dashed " + (body.transform.position.z - z));
        }

        [Fact]
        public void AirPrimaryDivesOntoALevelTarget()
        {
            var body = Ready();
            // A world-layer ledge is placed under the enemy at y 5, the height Naruto is lifted
            // to, so the target is level with him.
            Program.Box("Ledge", new Vector3(0f, 4.5f, 3f), new Vector3(2f, 1f, 2f), LayerIndex.world.intVal);
            var enemy = Host.Enemy(new Vector3(0f, 5f, 3f));
            Lift(body, new Vector3(0f, 5f, 0f));
            Host.Tap(KeyCode.Mouse0);
            Assert.True(Host.Until(() => Host.Machine(body, "Weapon").state is NarutoDivePunch, 0.1f));
            Assert.True(Host.Until(() => Lost(enemy) > 0f, 0.5f));
            Assert.Equal(NarutoTuning.DivepunchDamage.Value * body.damage, Lost(enemy), 2);
        }

        [Fact]
        public void AirPrimaryAxeKicksALowerTarget()
        {
            var body = Ready();
            var enemy = Host.Enemy(new Vector3(0f, 0f, 1.5f));
            // Naruto hangs at y 3 with the enemy on the ground 1.5 ahead, and the aim is pointed
            // down at it, so the target is lower and the air primary becomes an axe kick.
            Lift(body, new Vector3(0f, 3f, 0f));
            CameraRigController.StandInAimDirection = (enemy.corePosition - body.inputBank.aimOrigin).normalized;
            Host.Tap(KeyCode.Mouse0);
            Assert.True(Host.Until(() => Host.Machine(body, "Weapon").state is NarutoAirKick, 0.1f));
            Assert.True(Host.Until(() => Lost(enemy) > 0f, 2f));
            Assert.Equal(NarutoTuning.AirkickDamage.Value * body.damage, Lost(enemy), 2);
        }

        // ---- rules ----

        [Fact]
        public void ComboStepsAdvanceAndTheFourthHitIsTheFinisher()
        {
            var body = Ready();
            var enemy = Host.Enemy(new Vector3(0f, 0f, 2f), 5000f);
            var hits = new List<float>();
            var lift = new List<float>();
            // no step-in: the stand-in's motor does not collide with bodies, so steps would carry Naruto through the enemy
            string stepIn = NarutoTuning.M1StepInScale.Value.ToString(System.Globalization.CultureInfo.InvariantCulture);
            Host.Set("Primary", "Step In Scale", "0");
            try
            {
                float last = enemy.healthComponent.health;
                Host.Hold(KeyCode.Mouse0);
                // Steps one frame at a time for at most 3 s, stopping after 4 hits; each drop in
                // health is one hit, rounded to 3 places, and the enemy's upward velocity on that
                // frame is stored as its lift.
                for (float t = 0f; t < 3f && hits.Count < 4; t += Host.Frame)
                {
                    Host.Step(Host.Frame);
                    float now = enemy.healthComponent.health;
                    if (now < last) { hits.Add((float)System.Math.Round(last - now, 3)); lift.Add(enemy.characterMotor.velocity.y); }
                    last = now;
                }
            }
            finally { Host.Set("Primary", "Step In Scale", stepIn); }
            float hit = NarutoTuning.M1HitDamage.Value * body.damage;
            // Three equal hits of M1HitDamage × damage, then a fourth multiplied by
            // M1FinisherMult.
            Assert.Equal(new[] { hit, hit, hit, hit * NarutoTuning.M1FinisherMult.Value }, hits);
            // The fourth hit must throw the enemy upward, and harder than the third did.
            Assert.True(lift[3] > 0f && lift[3] > lift[2], "finisher knock-up " + string.Join(", ", lift));
        }

        [Fact]
        public void GroundSwingStepsInByItsStepTimesTheScale()
        {
            var body = Ready();
            Host.Tap(KeyCode.Mouse0);
            Assert.True(Host.Until(() => !(Host.Machine(body, "Weapon").state is SlashCombo), 1.5f));
            float step = 0.35f * NarutoTuning.M1StepInScale.Value;   // the first swing's step, spread over whole frames
            // With a scale of 2, for example, the swing must end 0.7 forward, within 0.1.
            Assert.InRange(body.transform.position.z, step - 0.1f, step + 0.1f);
        }

        [Fact]
        public void LeechScalesWithEnemiesHitAndClonesGetNone()
        {
            var body = Ready();
            var pool = body.GetComponent<ResourcePool>();
            pool.regenProvider = () => 0f;
            pool.Add(-pool.max);
            // Two enemies 0.6 either side of the line, 1.8 ahead, so one swing hits both.
            Host.Enemy(new Vector3(-0.6f, 0f, 1.8f));
            Host.Enemy(new Vector3(0.6f, 0f, 1.8f));
            Host.Tap(KeyCode.Mouse0);
            Host.Step(0.4f);
            // Two enemies hit give twice the single-hit leech.
            Assert.Equal(pool.max * NarutoTuning.M1ChakraLeech.Value * 2f, pool.current, 3);

            Assert.Equal(1, NarutoClones.ServerSummon(body, 1));
            var clones = new List<CharacterMaster>();
            NarutoClones.ClonesOf(body.master, clones);
            float ownerBefore = pool.current;
            ChakraLeech.OnHits(clones[0].GetBody().gameObject, 3);   // a clone's hits feed no pool, its owner's included
            Assert.Equal(ownerBefore, pool.current);
        }

        [Theory]
        [InlineData(0.3f, false, true)]   // within the height tolerance below: dive
        [InlineData(0.4f, false, false)]  // further below: no dive target
        [InlineData(0.4f, true, true)]    // flying: any height
        public void DiveTargetMustBeWithinTheHeightToleranceUnlessFlying(float above, bool flying, bool found)
        {
            var body = Ready();
            var enemy = Host.Enemy(new Vector3(0f, 0f, 2f));
            NarutoAirFlags.Of(body.gameObject).SetFlying(body.characterMotor, flying);
            // The aim ray starts 1 up at the origin and faces +z; the last argument lies `above`
            // over the enemy's core, so the enemy sits that far below it: 0.3 is within the
            // tolerance, 0.4 is not unless Naruto is flying.
            var aim = new Ray(new Vector3(0f, 1f, 0f), Vector3.forward);
            var target = NarutoDivePunch.FindTarget(body.gameObject, TeamIndex.Player, aim, enemy.corePosition + Vector3.up * above);
            // target && … is false when FindTarget returns null or a different body.
            Assert.Equal(found, target && target.healthComponent == enemy.healthComponent);
        }

        [Fact]
        public void OneDivePerAirtimeRestockedOnLanding()
        {
            var body = Ready();
            Program.Box("Ledge", new Vector3(0f, 4.5f, 3f), new Vector3(2f, 1f, 2f), LayerIndex.world.intVal);
            var enemy = Host.Enemy(new Vector3(0f, 5f, 3f), 5000f);
            var air = NarutoAirFlags.Of(body.gameObject);
            Lift(body, new Vector3(0f, 5f, 0f));
            Host.Tap(KeyCode.Mouse0);
            Assert.True(Host.Until(() => Host.Machine(body, "Weapon").state is NarutoDivePunch, 0.1f));
            Assert.True(Host.Until(() => !(Host.Machine(body, "Weapon").state is NarutoDivePunch), 1f));
            // The first dive marks divePunchUsed for this airtime.
            Assert.True(air.divePunchUsed);
            Lift(body, new Vector3(0f, 5f, 0f));
            Host.Tap(KeyCode.Mouse0);
            Host.Step(Host.Frame);
            // A second tap in the same airtime gives the ground combo, SlashCombo, instead of a
            // dive.
            Assert.IsType<SlashCombo>(Host.Machine(body, "Weapon").state);
            Assert.True(Host.Until(() => body.characterMotor.isGrounded, 2f));
            Host.Step(Host.Frame * 2);
            // Two frames after landing, the flag is cleared so the next airtime may dive again.
            Assert.False(air.divePunchUsed);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FlyingDiveIsAFreeDashOnlyWhenSprinting(bool sprint)
        {
            var body = Ready();
            body.GetComponent<MasteryTracker>().Unlock(5, 1);
            // Unlocks and requests form 5, whose double jump starts flight.
            body.GetComponent<FormController>().Request(5);
            Host.Tap(KeyCode.Space);
            Host.Step(0.05f);
            // Two Space taps 0.05 s apart, then 0.3 s holding W, with or without sprint, must
            // leave Naruto flying.
            Host.Tap(KeyCode.Space);
            Host.Hold(KeyCode.W);
            if (sprint) Host.Hold(KeyCode.LeftControl);
            Host.Step(0.3f);
            Assert.True(NarutoAirFlags.Of(body.gameObject).flying);
            float z = body.transform.position.z;
            Host.Tap(KeyCode.Mouse0);
            Host.Release(KeyCode.W);
            Host.Release(KeyCode.LeftControl);
            Host.Step(Host.Frame);
            // The tap must start a dive only when sprinting; without sprint the test ends here.
            Assert.Equal(sprint, Host.Machine(body, "Weapon").state is NarutoDivePunch);
            if (!sprint) return;
            Assert.True(Host.Until(() => !(Host.Machine(body, "Weapon").state is NarutoDivePunch), 1f));
            // The sprinting dive carries Naruto FlightDashDistance forward within 1 and ends his
            // sprint.
            Assert.InRange(body.transform.position.z - z, NarutoTuning.FlightDashDistance.Value - 1f, NarutoTuning.FlightDashDistance.Value + 1f);
            Assert.False(body.isSprinting);
        }
    }
}
