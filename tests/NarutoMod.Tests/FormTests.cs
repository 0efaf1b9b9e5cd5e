// Jobs 14-25 (chakra, charge, mastery, forms, form techniques, form visuals, sage sensing) and the rules they rest on.
using System;
using System.Linq;
using NarutoMod.Survivors.Naruto;
using NarutoMod.Survivors.Naruto.Components;
using NarutoMod.Survivors.Naruto.SkillStates;
using R2API.Networking;
using RoR2;
using SurvivorFramework.Forms;
using SurvivorFramework.Mastery;
using SurvivorFramework.Resources;
using UnityEngine;
using Xunit;

namespace NarutoMod.Tests
{
    /// <summary>
    /// Drives a player Naruto through the test host by pressing keys and stepping frames, then
    /// checks chakra, mastery, form and form-technique behaviour against the numbers asserted. Each
    /// test starts from Host.Ready, which builds a fresh scene and waits for the body's main state,
    /// and reaches the body's ResourcePool, MasteryTracker and FormController through the three
    /// lookup helpers. EnterForm, CastTechnique and WithConfig bundle the call orders the tests
    /// repeat: unlock before request, request before filling the pool, and restoring a config value
    /// once the body has run. Time passes only through Host.Step and Host.Until, so every effect is
    /// checked after whole 1/60 s frames.
    /// </summary>
    public class FormTests
    {
        /// <summary>
        /// Each lookup is a plain GetComponent, which gives null if the body lacks the component;
        /// the tests rely on a body from Host.Ready carrying all three.
        /// </summary>
        static ResourcePool Pool(CharacterBody b) => b.GetComponent<ResourcePool>();
        static MasteryTracker Mastery(CharacterBody b) => b.GetComponent<MasteryTracker>();
        static FormController Forms(CharacterBody b) => b.GetComponent<FormController>();

        // Unlocks the form, enters it through the FormController and fills the pool.
        static void EnterForm(CharacterBody b, int form)
        {
            // Each call is followed by one frame step, so the order is unlock, tick, request,
            // tick, fill.
            Mastery(b).Unlock(form, 1);
            Host.Step(Host.Frame);
            Forms(b).Request(form);
            Host.Step(Host.Frame);
            // The pool is filled only after the switch, and 1000 overshoots every max these tests
            // reach, leaving the pool to cap it at its usable max as job 14 checks.
            Pool(b).Add(1000f);
            // Guards every caller: if the request was refused, the test fails here rather than in
            // a later assert.
            Assert.Equal(form, Forms(b).ActiveForm);
        }

        /// <summary>
        /// Sets one config entry while body runs and restores the saved value afterward, even when
        /// an assert inside throws; nested calls restore innermost first.
        /// </summary>
        static void WithConfig(string section, string key, string value, Action body)
        {
            // The config can only be read once the plug-in is loaded, and Host.Start loads it on
            // first use; the bool test is Unity's, so a destroyed plug-in also counts as missing.
            if (!Host.Plugin) Host.Start(); // loads the plug-in
            // The old value is kept in serialized form so it goes back through the same
            // SetSerializedValue path that Host.Set uses.
            string old = Host.Plugin.Config[section, key].GetSerializedValue();
            Host.Set(section, key, value);
            try { body(); } finally { Host.Set(section, key, old); }
        }

        static float Hp(CharacterBody e) => e.healthComponent.health;

        // Holds V for the given time in the form, releases, and waits for the technique to end.
        static void CastTechnique(CharacterBody b, float hold)
        {
            // The hold time counts from the moment the Weapon machine enters any IFormTechnique
            // state, not from the key press, and the cast fails the test if that takes over half a
            // second. It returns right after the release, so each caller polls for the state or
            // damage it expects.
            Host.Hold(KeyCode.V);
            Assert.True(Host.Until(() => Host.Machine(b, "Weapon").state is IFormTechnique, 0.5f));
            Host.Step(hold);
            Host.Release(KeyCode.V);
        }

        // An enemy whose model has a CharacterModel with one renderer, as game enemies have.
        static Renderer Outlinable(Vector3 foot)
        {
            // Host.Enemy gives a plain body, so a renderer with a single named material is built
            // by hand under its model transform.
            var model = Host.Enemy(foot).modelLocator.modelTransform;
            var renderer = new GameObject("meshEnemy").AddComponent<MeshRenderer>();
            renderer.transform.SetParent(model, false);
            renderer.sharedMaterial = new Material((Shader)null) { name = "matEnemy" };
            // Listing the renderer as the model's only base renderer lets code that walks
            // baseRendererInfos find it; job 25 counts its sharedMaterials to see an outline
            // added.
            model.gameObject.AddComponent<CharacterModel>().baseRendererInfos = new[] { new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = renderer.sharedMaterial } };
            return renderer;
        }

        // ---- jobs ----

        [Fact] // job 14
        public void ChakraPoolGrowsWithMasteryReservesForClonesAndPaysAndLeeches()
        {
            var body = Host.Ready();
            var pool = Pool(body);
            // A fresh body starts with a full 100-point pool.
            Assert.Equal(100f, pool.max, 3);
            Assert.Equal(pool.max, pool.current, 3);
            // Base level 1 plus forms 2 and 4 at level 1 each gives the total of 3 used in the
            // next assert.
            Mastery(body).Unlock(2, 1);
            Mastery(body).Unlock(4, 1);
            Host.Step(Host.Frame);
            Assert.Equal(130f, pool.max, 3); // 100 + 15 x (total 3 - 1)
            // Leaves 70 of 130, so a full second of regen (4 by the comment's 3 + 0.5 x 2) stays
            // well under the cap.
            pool.TrySpend(60f);
            float before = pool.current;
            Host.Step(1f);
            Assert.Equal(before + 4f, pool.current, 0); // regen 3 + 0.5 x 2
            // 100000 hp keeps the enemy alive, so the hit lands without a kill.
            Host.Enemy(new Vector3(0f, 0f, 2f), 100000f);
            before = pool.current;
            Host.Tap(KeyCode.Mouse0); // a combo hit leeches 2.5% of max per enemy hit
            Host.Step(0.5f);
            // At least 2 from half a second of regen (4/s x 0.5) plus 3.2, just under one hit's
            // 2.5% of 130 = 3.25.
            Assert.True(pool.current >= before + 2f + 3.2f, $"{before} -> {pool.current}");
            Host.Hold(KeyCode.X); // clones: 5 reserved each
            Host.Step(0.5f);
            Host.Release(KeyCode.X);
            var clones = body.GetComponent<NarutoCloneController>();
            Assert.True(Host.Until(() => clones.aliveCount > 0, 2f));
            Host.Step(Host.Frame); // the pool reads the clone count on its next tick
            // Five per live clone, and the usable max shrinks by the same amount.
            Assert.Equal(5f * clones.aliveCount, pool.reserved, 3);
            Assert.Equal(pool.max - pool.reserved, pool.usableMax, 3);
            // Waits up to a second for the Weapon machine to go idle; the result is not asserted.
            Host.Until(() => Host.Machine(body, "Weapon").state is EntityStates.Idle, 1f);
            pool.Add(1000f);
            Host.Hold(KeyCode.Mouse1); // Rasengan pays its cost of 20 when it starts
            Host.Step(Host.Frame * 2);
            // The cost of 20 must show within two frames, with 1 point of slack for regen.
            Assert.True(pool.current <= pool.usableMax - 19f, $"{pool.usableMax} -> {pool.current}");
            Host.Release(KeyCode.Mouse1);
        }

        [Fact] // job 15
        public void HoldingCChargesChakraSlowerWithSkillsBlocked()
        {
            var body = Host.Ready();
            var pool = Pool(body);
            // Leaves 20 of 100, so 20 + 23 after one second stays under the cap.
            pool.TrySpend(80f);
            float speed = body.moveSpeed;
            // Clears recorded network messages so the Contains check below sees only what this
            // charge sends.
            NetworkingAPI.StandInDelivered.Clear();
            Host.Hold(KeyCode.C);
            Host.Step(0.1f);
            var ctl = body.GetComponent<NarutoChakraController>();
            Assert.True(ctl.isCharging);
            float before = pool.current;
            Host.Step(1f);
            // Precision 0 tolerates frame rounding over the 60 steps.
            Assert.Equal(before + 23f, pool.current, 0); // +20/s charge, +3/s regen
            // Charging slows movement below 70% of the speed measured before it.
            Assert.True(body.moveSpeed < speed * 0.7f);
            // Skills are blocked: a Rasengan tap while charging must leave the Weapon machine
            // idle.
            Host.Tap(KeyCode.Mouse1);
            Host.Step(0.1f);
            Assert.IsType<EntityStates.Idle>(Host.Machine(body, "Weapon").state);
            Assert.True(NarutoChakraAura.Of(body.gameObject).ChargingNow);
            Assert.Contains("ChakraChargeBroadcast", NetworkingAPI.StandInDelivered); // the host sends the broadcast
            Host.Release(KeyCode.C);
            Host.Step(0.1f);
            Assert.False(ctl.isCharging);
            // Releasing C restores the exact speed.
            Assert.Equal(speed, body.moveSpeed, 3);
        }

        [Fact] // job 16
        public void FormTimeAndKillsEarnThatFormsXp()
        {
            var body = Host.Ready();
            EnterForm(body, 2);
            var mastery = Mastery(body);
            // Base-form xp is recorded to show that time in a form credits only that form.
            float baseXp = mastery.GetXpFraction(0);
            Host.Step(1.5f);
            // 1.5 s in Sage gives 1.5/150 of a level, 150 being the first level's cost in
            // MasteryLevelCurve.
            Assert.Equal(1.5f / 150f, mastery.GetXpFraction(2), 3);
            Assert.Equal(baseXp, mastery.GetXpFraction(0));
            // A 1-hp enemy dies to the single 100-damage hit.
            var enemy = Host.Enemy(new Vector3(0f, 0f, 2f), 1f);
            NetworkingAPI.StandInDelivered.Clear();
            float xp = mastery.GetXpFraction(2);
            // The attacker is set to the body so the kill is credited to Naruto.
            enemy.healthComponent.TakeDamage(new DamageInfo { damage = 100f, attacker = body.gameObject, position = enemy.corePosition });
            Assert.False(enemy.healthComponent.alive);
            Assert.Contains("KillCreditMessage", NetworkingAPI.StandInDelivered);
            // A kill in Sage adds 4/150 of a level, that is 4 xp, on top of the time already
            // earned.
            Assert.Equal(xp + 4f / 150f, mastery.GetXpFraction(2), 3);
        }

        [Fact] // job 17
        public void MasteryUnlocksSageAndFTapsInAndOutWithItsBonuses()
        {
            var body = Host.Ready();
            var mastery = Mastery(body);
            // Both credits land while the per-kill value is 1000; WithConfig restores it
            // afterward.
            WithConfig("Mastery", "Xp Per Kill", "1000", () => { mastery.ReceiveKillCredit(false, false); mastery.ReceiveKillCredit(false, false); });
            Assert.True(mastery.totalMastery >= 6); // 2000 xp: base level 7
            // The unlock waits for the next frame step.
            Assert.False(mastery.IsUnlocked(2));
            Host.Step(Host.Frame);
            Assert.True(mastery.IsUnlocked(2));
            Assert.Contains(Chat.StandInMessages, m => m.Contains("Sage Mode unlocked"));
            float armor = body.armor, damage = body.damage;
            // A tap toggles Sage on: +35 armor and x1.25 damage while the form buff is on.
            Host.Tap(KeyCode.F);
            Host.Step(0.1f);
            Assert.Equal(2, Forms(body).ActiveForm);
            Assert.True(body.HasBuff(NarutoBuffs.formBuffs[2]));
            Assert.Equal(armor + 35f, body.armor, 2);
            Assert.Equal(damage * 1.25f, body.damage, 2);
            // A second tap returns to form 0 and drops the armor bonus.
            Host.Tap(KeyCode.F);
            Host.Step(0.1f);
            Assert.Equal(0, Forms(body).ActiveForm);
            Assert.Equal(armor, body.armor, 2);
            // hold: the wheel opens; the mouse straight below the centre picks the second of two options (Sage)
            Input.StandInSetMousePosition(new Vector3(960f, 240f, 0f));
            // Holding 0.4 s opens the wheel but changes nothing; the choice applies on release.
            Host.Hold(KeyCode.F);
            Host.Step(0.4f);
            Assert.Equal(0, Forms(body).ActiveForm);
            Host.Release(KeyCode.F);
            Host.Step(0.1f);
            Assert.Equal(2, Forms(body).ActiveForm);
        }

        [Fact] // job 18
        public void FormTechniquePaysItsCostShowsItsIconAndCoolsDown()
        {
            var body = Host.Ready();
            EnterForm(body, 1);
            Host.Enemy(new Vector3(0f, 0f, 4f), 100000f); // something to dash into, so the technique ends
            // The form ability is looked up on the body's object.
            var ability = NarutoFormAbility.Of(body.gameObject);
            // One frame lets the ability take form 1's skill def.
            Host.Step(Host.Frame);
            Assert.Same(NarutoFormAbility.SkillDefs[1], ability.Skill.skillDef);
            Assert.Equal(1, ability.Skill.stock);
            float before = Pool(body).current;
            Host.Tap(KeyCode.V);
            Host.Step(Host.Frame);
            Assert.IsType<NineTailsRasenganCharge>(Host.Machine(body, "Weapon").state);
            // At least 49 gone: the technique's cost with 1 point of slack.
            Assert.True(Pool(body).current <= before - 49f, $"{before} -> {Pool(body).current}");
            // The failure message prints the state and position if the dash never ends within 4 s.
            Assert.True(Host.Until(() => !(Host.Machine(body, "Weapon").state is IFormTechnique), 4f), Host.Machine(body, "Weapon").state + " " + body.transform.position);
            Host.Step(Host.Frame * 2);
            // Stock 0 two frames after the end shows the skill is cooling down.
            Assert.Equal(0, ability.Skill.stock);
            Pool(body).Add(1000f);
            before = Pool(body).current;
            // With no stock, a second tap starts no technique and takes at most 1 point of chakra.
            Host.Tap(KeyCode.V);
            Host.Step(Host.Frame);
            Assert.False(Host.Machine(body, "Weapon").state is IFormTechnique);
            Assert.True(Pool(body).current >= before - 1f);
        }

        [Fact] // job 19
        public void NineTailsRasenganDashesIntoTheEnemy()
        {
            var body = Host.Ready();
            EnterForm(body, 1);
            // The enemy stands 6 m ahead, on the dash's line.
            var enemy = Host.Enemy(new Vector3(0f, 0f, 6f), 100000f);
            CastTechnique(body, 0.6f);
            Assert.True(Host.Until(() => Host.Machine(body, "Weapon").state is NineTailsRasenganDash, 0.5f));
            Assert.True(Host.Until(() => Hp(enemy) < enemy.healthComponent.fullHealth, 2f));
        }

        [Fact] // job 20
        public void SageBigBallRasenganSpawnsPuppetsAndHits()
        {
            var body = Host.Ready();
            EnterForm(body, 2);
            var enemy = Host.Enemy(new Vector3(0f, 0f, 6f), 100000f);
            CastTechnique(body, 0.1f);
            // Two puppets exist as soon as the short hold is released.
            Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<FormFx.Puppet>().Length);
            Host.Step(0.6f);
            Assert.True(Host.Until(() => Host.Machine(body, "Weapon").state is SageDualRasenganDash, 0.5f));
            Assert.True(Host.Until(() => Hp(enemy) < enemy.healthComponent.fullHealth, 2f));
        }

        [Fact] // job 21
        public void TailedBeastRasenganFlashStepsToAFarEnemy()
        {
            var body = Host.Ready();
            EnterForm(body, 3);
            // A far target, 30 m ahead, to test the flash step.
            var enemy = Host.Enemy(new Vector3(0f, 0f, 30f), 100000f);
            EffectManager.StandInSpawned.Clear();
            CastTechnique(body, 0.6f);
            Assert.True(Host.Until(() => Host.Machine(body, "Weapon").state is TailedBeastRasenganDash, 0.5f));
            Host.Step(0.3f);
            // 0.3 s into the dash the body must already be past z = 20.
            Assert.True(body.transform.position.z > 20f, "flash step should cover most of 30 m at once: " + body.transform.position);
            Assert.True(Host.Until(() => Hp(enemy) < enemy.healthComponent.fullHealth, 2f));
        }

        [Fact] // job 22
        public void TailedBeastBallRaisesTheHeadAndFiresTheBall()
        {
            var body = Host.Ready();
            EnterForm(body, 4);
            var enemy = Host.Enemy(new Vector3(0f, 0f, 12f), 100000f);
            CastTechnique(body, 1f);
            // The head effect exists once the one-second hold is released.
            Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<KuramaHeadFx>());
            Assert.True(Host.Until(() => Hp(enemy) < enemy.healthComponent.fullHealth, 3f));
        }

        [Fact] // job 23
        public void SixPathsBarrageFansPuppetsAndThrowsNineShuriken()
        {
            var body = Host.Ready();
            for (int f = 1; f <= 4; f++) Mastery(body).Unlock(f, 1); // total 6: pool 175 covers the cost 160
            EnterForm(body, 5);
            var enemy = Host.Enemy(new Vector3(0f, 0f, 12f), 100000f);
            CastTechnique(body, 0.8f);
            // Eight puppets fan out for the barrage.
            Assert.Equal(8, UnityEngine.Object.FindObjectsOfType<FormFx.Puppet>().Length);
            Assert.True(Host.Until(() => Hp(enemy) < enemy.healthComponent.fullHealth, 3f));
        }

        [Fact] // job 24
        public void FormChangeSwapsMaterialsMeshGroupsAndBursts()
        {
            var body = Host.Ready();
            var model = body.modelLocator.modelTransform.GetComponent<CharacterModel>();
            // First throws when no renderer has the name, so a missing mesh fails the test.
            Material Mat(string r) => model.baseRendererInfos.First(i => i.renderer.name == r).defaultMaterial;
            GameObject Part(string r) => model.baseRendererInfos.First(i => i.renderer.name == r).renderer.gameObject;
            string baseEyes = Mat("meshNarutoEyes").name;
            // The KCM1 body mesh is hidden in the base form.
            Assert.False(Part("meshNarutoKCM1_Body").activeSelf);
            // Cleared so the NotEmpty check sees only what the form change spawns.
            EffectManager.StandInSpawned.Clear();
            EnterForm(body, 3);
            Host.Step(Host.Frame);
            Assert.True(Part("meshNarutoKCM1_Body").activeSelf);
            Assert.False(Part("meshNarutoBody").activeSelf);
            Assert.NotEmpty(EffectManager.StandInSpawned);
            // From form 3 to Sage: the base body returns, the eyes material changes and a burst
            // effect spawns.
            Forms(body).Request(2);
            Host.Step(Host.Frame * 2);
            Assert.False(Part("meshNarutoKCM1_Body").activeSelf);
            Assert.True(Part("meshNarutoBody").activeSelf);
            Assert.NotEqual(baseEyes, Mat("meshNarutoEyes").name);
            Assert.Contains("NarutoChakraBurst", EffectManager.StandInSpawned);
            Assert.True(Part("meshNarutoMouth").activeSelf);
            EnterForm(body, 1); // Nine-Tails swaps the mouth
            Host.Step(Host.Frame);
            Assert.True(Part("meshNarutoMouthNT").activeSelf);
            Assert.False(Part("meshNarutoMouth").activeSelf);
            EnterForm(body, 5); // Six Paths: the cloak shows while fighting (charging counts)
            Host.Step(0.2f);
            // Idle for 0.2 s, the cloak stays hidden.
            Assert.False(Part("meshNarutoSP_Cloak").activeSelf);
            Host.Hold(KeyCode.C);
            Host.Step(0.3f);
            Assert.True(Part("meshNarutoSP_Cloak").activeSelf);
            Host.Release(KeyCode.C);
        }

        [Fact] // job 25
        public void SageSensingOutlinesEnemiesInRange()
        {
            var body = Host.Ready();
            // One enemy at 20 m and one at 80 m, the sensing range lying between them.
            Renderer near = Outlinable(new Vector3(0f, 0f, 20f)), far = Outlinable(new Vector3(0f, 0f, 80f));
            int nearMats = near.sharedMaterials.Length;
            EnterForm(body, 2);
            // 0.3 s gives sensing time to run.
            Host.Step(0.3f);
            // The near renderer gains exactly one material; the far one none.
            Assert.Equal(nearMats + 1, near.sharedMaterials.Length);
            Assert.Equal(nearMats, far.sharedMaterials.Length);
            // Leaving Sage removes the extra material.
            Forms(body).Request(0);
            Host.Step(0.3f);
            Assert.Equal(nearMats, near.sharedMaterials.Length);
        }

        // ---- rules ----

        [Fact] // ResourcePool: a reserve locks capacity and clamps current; a pool without authority neither spends nor gains
        public void PoolReserveAndAuthority()
        {
            var body = Host.Ready();
            var pool = Pool(body);
            // A reserve of 30 leaves a usable max of 70 and pulls current down from 100 to 70.
            pool.reserveProvider = () => 30f;
            Host.Step(Host.Frame);
            Assert.Equal(70f, pool.usableMax, 3);
            Assert.Equal(70f, pool.current, 3);
            // Spending more than current fails; spending exactly current succeeds.
            Assert.False(pool.TrySpend(71f));
            Assert.True(pool.TrySpend(70f));
            // A pool on a bare GameObject, with no body behind it.
            var loose = new GameObject("NoBody").AddComponent<ResourcePool>(); // no body: no authority
            Host.Step(Host.Frame);
            Assert.Equal(0f, loose.current);
            loose.Add(10f);
            Assert.Equal(0f, loose.current);
            // Even a zero spend fails without authority.
            Assert.False(loose.TrySpend(0f));
        }

        [Theory] // level L -> L+1 costs xpBase * growth^(L-1): 150, 195, 253.5 ...
        [InlineData(149.9f, 1)]
        [InlineData(150f, 2)]
        [InlineData(345f, 3)]
        public void MasteryLevelCurve(float xp, int level)
        {
            // Xp per second 0 keeps spawn time from adding xp, so the one kill is the only xp:
            // 149.9 falls short of 150, and 345 = 150 + 195 reaches level 3 exactly.
            // InvariantCulture keeps the decimal point in the value for every locale.
            WithConfig("Mastery", "Xp Per Second", "0", () =>
            WithConfig("Mastery", "Xp Per Kill", xp.ToString(System.Globalization.CultureInfo.InvariantCulture), () =>
            {
                var body = Host.Ready();
                Mastery(body).ReceiveKillCredit(false, false);
                Assert.Equal(level, Mastery(body).GetLevel(0));
            }));
        }

        [Theory] // forms unlock when total mastery reaches FormInfo.unlockMastery (forms 1 and 3 together)
        [InlineData(5, new int[0])]
        [InlineData(6, new[] { 2 })]
        [InlineData(13, new[] { 2 })]
        [InlineData(14, new[] { 1, 2, 3 })]
        [InlineData(24, new[] { 1, 2, 3, 4 })]
        [InlineData(35, new[] { 1, 2, 3, 4 })]
        [InlineData(36, new[] { 1, 2, 3, 4, 5 })]
        public void FormsUnlockAtTheirMasteryThresholds(int total, int[] unlocked)
        {
            // Base 1 and growth 1 make every level cost 1 xp, so total - 1 xp from one kill lifts
            // the base form from level 1 to level total.
            WithConfig("Mastery", "New Form Start Level", "0", () => // new forms add nothing, so the total stays put
            WithConfig("Mastery", "Xp Base", "1", () =>
            WithConfig("Mastery", "Xp Growth", "1", () =>
            WithConfig("Mastery", "Xp Per Second", "0", () =>
            WithConfig("Mastery", "Xp Per Kill", (total - 1).ToString(), () =>
            {
                var body = Host.Ready();
                var mastery = Mastery(body);
                mastery.ReceiveKillCredit(false, false);
                // Two frames give the unlocks time to register.
                Host.Step(Host.Frame * 2);
                Assert.Equal(total, mastery.totalMastery);
                // Compares the unlocked form indices 1..5 in ascending order with the expected
                // set.
                Assert.Equal(unlocked, Enumerable.Range(1, 5).Where(mastery.IsUnlocked).ToArray());
            })))));
        }

        /// <summary>
        /// Level 8: 6 x (1 - 7/14) = 3. Level 20: 1 - 19/14 is negative, so max gives 0.
        /// </summary>
        [Theory] // drain = baseDrain x max(0, 1 - (level-1)/(zeroAt-1)); Sage: 6/s, zero at level 15
        [InlineData(8, 3f)]
        [InlineData(20, 0f)]
        public void FormDrainFallsWithFormLevel(int level, float drain)
        {
            var body = Host.Ready();
            Mastery(body).Unlock(2, level);
            // With regen off, only drain moves the pool.
            WithConfig("Form", "Chakra Regen In Forms", "false", () =>
            {
                EnterForm(body, 2);
                // Spending 50 keeps the pool below its cap, so a gain or loss would show.
                Pool(body).TrySpend(50f);
                float before = Pool(body).current;
                Host.Step(1f);
                // Precision 1 allows for frame rounding over the second.
                Assert.Equal(before - drain, Pool(body).current, 1);
            });
        }

        [Fact] // running dry ends a draining form; a form with no drain left stays
        public void FormAutoExitsWhenChakraRunsOut()
        {
            var body = Host.Ready();
            WithConfig("Form", "Chakra Regen In Forms", "false", () =>
            {
                EnterForm(body, 2);
                // With 1 point left and Sage at level 1 draining 6/s, the pool empties in about a
                // sixth of a second, well inside the 0.5 s wait.
                Pool(body).TrySpend(Pool(body).current - 1f);
                Assert.True(Host.Until(() => Forms(body).ActiveForm == 0, 0.5f));
                // Host.Ready builds a fresh scene and body, so b2 starts clean.
                var b2 = Host.Ready();
                // Level 15 is Sage's zero point: 1 - 14/14 = 0 drain.
                Mastery(b2).Unlock(2, 15);
                EnterForm(b2, 2);
                Pool(b2).TrySpend(Pool(b2).current);
                Host.Step(0.5f);
                // An empty pool with no drain leaves the form active.
                Assert.Equal(2, Forms(b2).ActiveForm);
            });
        }
    }
}
