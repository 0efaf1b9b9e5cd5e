// Jobs 40-53: disguise, revive, camera zoom, HUD, radial menu, aura, wall-feet glow, cloak/cloth/spring bones,
// skins, network messages, live tuning, tokens, AI master, anim sync.
using System;
using System.Collections.Generic;
using System.Linq;
using NarutoMod.Survivors.Naruto;
using NarutoMod.Survivors.Naruto.Clones;
using NarutoMod.Survivors.Naruto.Components;
using NarutoMod.Survivors.Naruto.SkillStates;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.UI;
using SurvivorFramework.Forms;
using SurvivorFramework.Mastery;
using SurvivorFramework.Resources;
using SurvivorFramework.UI;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace NarutoMod.Tests
{
    /// <summary>
    /// Each test builds its scene with Host.Ready or Host.Start and drives the game with key taps
    /// and holds and Host.Step. Tests that change a live setting put the usual value back in a
    /// finally block, so a failing assertion can't leave the setting changed for later tests.
    /// </summary>
    public class MiscTests
    {
        /// <summary>
        /// The form is unlocked on NarutoFormController before it is requested on FormController.
        /// The check after a 0.1 s step makes the helper fail at once if the form does not take, so
        /// callers never go on in the wrong form.
        /// </summary>
        static void EnterForm(CharacterBody body, int form)
        {
            body.GetComponent<NarutoFormController>().Unlock(form);
            body.GetComponent<FormController>().Request(form);
            Host.Step(0.1f);
            Assert.Equal(form, body.GetComponent<FormController>().ActiveForm);
        }

        /// <summary>
        /// Every mesh, animator and skin lookup below searches under this model root rather than
        /// under the body object.
        /// </summary>
        static Transform Model(CharacterBody body) => body.modelLocator.modelTransform;

        [Fact]
        public void DisguiseCopiesTheTargetAndAnAttackBreaksItWithAnAmbush()
        {
            var body = Host.Ready();
            var enemy = Host.Enemy(new Vector3(0f, 0f, 2.5f), 5000f);
            var pool = body.GetComponent<ResourcePool>();
            // Filling the pool to max makes the spend exact. After the tap the pool must read max
            // minus DisguiseCost, within 0.5 for the regen of the 0.1 s step.
            pool.Add(pool.max);
            var disguise = body.GetComponent<NarutoDisguise>();
            Host.Tap(KeyCode.T);
            Host.Step(0.1f);
            Assert.True(disguise.Disguised);
            Assert.Equal(pool.max - NarutoTuning.DisguiseCost.Value, pool.current, 0.5f);
            // The disguise shows up in the scene as an object named NarutoDisguise.
            Assert.Contains(StandInHost.SceneObjects, g => g.name == "NarutoDisguise");
            Host.Tap(KeyCode.Mouse0);
            // Damage must show on the enemy within 1 s of the swing, and that same hit must
            // already have ended the disguise.
            Assert.True(Host.Until(() => enemy.healthComponent.health < enemy.healthComponent.fullHealth, 1f));
            Assert.False(disguise.Disguised);
            float ambushHit = enemy.healthComponent.fullHealth - enemy.healthComponent.health;

            // The plain enemy stands on the same spot with the same 5000 health, so the two swings
            // differ only by the ambush. The first enemy is zeroed and destroyed, and 1.5 s pass,
            // so it cannot take the second swing.
            var plain = Host.Enemy(new Vector3(0f, 0f, 2.5f), 5000f);
            enemy.healthComponent.health = 0f;
            UnityEngine.Object.Destroy(enemy.gameObject);
            Host.Step(1.5f);
            float before = plain.healthComponent.health;
            Host.Tap(KeyCode.Mouse0);
            Assert.True(Host.Until(() => plain.healthComponent.health < before, 1f));
            // The ambush hit over the plain hit must equal 1 + DisguiseAmbushBonus to one decimal
            // place. For example, with a bonus of 0.5, a plain hit of 100 and an ambush hit of 150
            // give a ratio of 1.5.
            Assert.Equal(1f + NarutoTuning.DisguiseAmbushBonus.Value, ambushHit / (before - plain.healthComponent.health), 1);
        }

        [Fact]
        public void NineTailsRevivesOnceIntoFormOneThenDeathIsFinal()
        {
            var body = Host.Ready();
            var master = body.master;
            body.healthComponent.Suicide();
            // The master must hold a new body, a different object from the one that died, within 4
            // s.
            Assert.True(Host.Until(() => master.GetBody() && master.GetBody() != body, 4f));
            var risen = master.GetBody();
            Assert.True(Host.Until(() => Host.Machine(risen, "Body").state is NarutoReviveRise, 1f));
            // The risen body starts in form 1, with form 1 unlocked on the chakra controller's
            // mastery.
            Assert.Equal(1, risen.GetComponent<FormController>().ActiveForm);
            Assert.True(risen.GetComponent<NarutoChakraController>().mastery.IsUnlocked(1));
            Assert.Contains(Chat.StandInMessages, m => m.Contains("Nine-Tails"));
            // NarutoReviveState is looked up from the master, not from the body. The used flag
            // therefore outlives the first body and makes the second death final.
            Assert.True(NarutoReviveState.Of(master).used);
            // The second death comes 1.6 s after the rise is seen. The final check then allows 3
            // s, and it passes only if the master has no body or a dead one.
            Host.Step(1.6f);
            risen.healthComponent.Suicide();
            Host.Step(3f);
            Assert.False(master.GetBody() && master.GetBody().healthComponent.alive);
        }

        [Fact]
        public void CameraZoomPullsBackForTheAvatarCappedByAvatarCameraMax()
        {
            var body = Host.Ready();
            var ctp = body.GetComponent<CameraTargetParams>();
            Vector3 normal = ctp.currentCameraParamsData.idealLocalCameraPos.value;
            try
            {
                // Camera Max scales the normal camera offset. With 5 and a normal z of -10, the
                // avatar's ideal z must read -50 to two decimals.
                Host.Set("Kurama Avatar", "Camera Max", "5");
                body.GetComponent<NarutoFormController>().Unlock(4);
                var pool = body.GetComponent<ResourcePool>();
                pool.Add(pool.max);
                // The avatar is applied and removed through ApplyServer directly, after form 4 is
                // unlocked and the pool is filled.
                NarutoKuramaAvatar.Of(body.gameObject).ApplyServer(true);
                Host.Step(0.2f);
                Assert.Equal((normal * 5f).z, ctp.currentCameraParamsData.idealLocalCameraPos.value.z, 2);
                NarutoKuramaAvatar.Of(body.gameObject).ApplyServer(false);
                // After the avatar ends, 0.8 s are allowed for the camera to come back to the z it
                // had before.
                Host.Step(0.8f);
                Assert.Equal(normal.z, ctp.currentCameraParamsData.idealLocalCameraPos.value.z, 2);
            }
            finally { Host.Set("Kurama Avatar", "Camera Max", "14"); }
        }

        [Fact]
        public void HudShowsTheChakraRowFormAndCloneIconsAndTheStatusLine()
        {
            var body = Host.Ready();
            EnterForm(body, 1);
            Host.Step(0.1f);
            var pool = body.GetComponent<ResourcePool>();
            // Inactive children are included, so the activeSelf checks below really test whether
            // the status line and clone icon are shown, not merely whether they were found.
            var texts = Host.Hud.GetComponentsInChildren<HGTextMeshProUGUI>(true);
            var label = texts.First(t => t.name == "Label");
            // The label reads the pool's current value floored and its max rounded, with two
            // spaces after "Chakra". For example, 49.7 of 100 must start "Chakra  49 / 100".
            Assert.StartsWith("Chakra  " + Mathf.FloorToInt(pool.current) + " / " + Mathf.RoundToInt(pool.max), label.text);
            var status = texts.First(t => t.name == "Status");
            Assert.True(status.gameObject.activeSelf);
            Assert.StartsWith("[V] ", status.text);
            Assert.NotNull(NarutoFormSkillIcon.Shown);
            // The form icon must point at the very GenericSkill on this body whose skillName is
            // NarutoFormAbility.SkillName, not at an equal copy.
            Assert.Same(body.GetComponents<GenericSkill>().First(g => g.skillName == NarutoFormAbility.SkillName),
                NarutoFormSkillIcon.Shown.GetComponent<SkillIcon>().targetSkill);
            var clone = Host.Hud.GetComponentsInChildren<SkillIcon>(true).First(i => i.name == "NarutoCloneSkillIcon");
            Assert.True(clone.gameObject.activeSelf);
            Assert.Equal(NarutoCloneSkillIcon.SkillDef, clone.targetSkill.skillDef);
            // "X" is the default Clone Summon Key, the value the tokens test restores after
            // changing it.
            Assert.Equal("X", clone.transform.Find("SkillKeyText").GetComponent<HGTextMeshProUGUI>().text);
        }

        [Fact]
        public void RadialMenuPicksByMouseAngleAndCentreAndDrawsLabels()
        {
            Host.Start();
            var menu = new RadialMenu
            {
                items = new[] { new RadialMenu.Item { label = "Up" }, new RadialMenu.Item { label = "Mid" }, new RadialMenu.Item { label = "Right" }, new RadialMenu.Item { label = "Down" }, new RadialMenu.Item { label = "Left" } },
                centerItem = 1,
            };
            // A fresh MPEventSystem is put on the first local user, and its opener count is read
            // before Open. Open must raise that count by one, and Close must bring it back.
            var events = LocalUserManager.GetFirstLocalUser().eventSystem = new GameObject("Events").AddComponent<MPEventSystem>();
            int cursors = events.cursorOpenerCount;
            menu.Open();
            Assert.Equal(cursors + 1, events.cursorOpenerCount);
            // The mouse positions are taken relative to (960, 540) as the menu's centre.
            var c = new Vector3(960f, 540f, 0f);
            // A point 300 px right and 10 px up picks item 2, "Right". One 300 px down picks item
            // 3, "Down". One about 28 px out picks centerItem 1, "Mid". Whatever the angle, a
            // point that close to the centre picks the centre item.
            Input.StandInSetMousePosition(c + new Vector3(300f, 10f, 0f));
            Assert.Equal(2, menu.UpdatePick());
            Input.StandInSetMousePosition(c + new Vector3(-5f, -300f, 0f));
            Assert.Equal(3, menu.UpdatePick());
            Input.StandInSetMousePosition(c + new Vector3(20f, 20f, 0f));
            Assert.Equal(1, menu.UpdatePick());
            // The labels are cleared first, so only labels from this Draw call are checked.
            GUI.StandInLabels.Clear();
            menu.Draw();
            Assert.Contains(GUI.StandInLabels, l => l.Contains("Right"));
            Assert.Contains(GUI.StandInLabels, l => l.Contains("Mid"));
            menu.Close();
            Assert.Equal(cursors, events.cursorOpenerCount);
        }

        static float FlameRate(CharacterBody body)
        {
            var root = body.transform.Find("NarutoChakraAura");
            // A missing aura root reads as rate 0. "No aura built" and "aura not burning"
            // therefore both pass the first zero check in the aura test.
            return root ? root.Find("Flames").GetComponent<ParticleSystem>().emission.rateOverTimeMultiplier : 0f;
        }

        [Fact]
        public void ChakraAuraBurnsWhileChargingAndTakesTheFormPalette()
        {
            var body = Host.Ready();
            Assert.Equal(0f, FlameRate(body));
            Host.Hold(KeyCode.C);
            Host.Step(0.5f);
            Assert.True(FlameRate(body) > 0f);
            // The same Flames system is fetched once and read again after the form change. The
            // palette must therefore be recoloured in place, not swapped for a new object.
            var flames = body.transform.Find("NarutoChakraAura/Flames").GetComponent<ParticleSystem>();
            Assert.Equal(NarutoChakraAura.Light, flames.main.startColor.colorMin);
            Host.Release(KeyCode.C);
            Host.Step(1f);
            Assert.Equal(0f, FlameRate(body));
            // In form 1 the flames burn 0.5 s after entering the form, with C released, and they
            // take FormLight(1) instead of Light.
            EnterForm(body, 1);
            Host.Step(0.5f);
            Assert.True(FlameRate(body) > 0f);
            Assert.Equal(NarutoChakraAura.FormLight(1), flames.main.startColor.colorMin);
        }

        // A skinned body mesh with a ring of sole vertices under each ankle, bound to the model's bones (the stand-in
        // bundle carries no mesh data).
        static Mesh FeetMesh(SkinnedMeshRenderer smr, string[] boneNames)
        {
            var model = smr.transform.parent;
            // Bones are found by name under the model, inactive ones included, in the order given.
            // Index 0 (the head) carries no vertex; 1 and 3 are the ankles, and 2 and 4 the toes.
            var bones = boneNames.Select(n => model.GetComponentsInChildren<Transform>(true).First(t => t.name == n)).ToArray();
            var verts = new List<Vector3>();
            var weights = new List<BoneWeight>();
            // f is 1 for the left foot and 2 for the right. Bone f*2-1 is the ankle and f*2 the
            // toe, so f=1 uses bones 1 and 2, and f=2 uses bones 3 and 4.
            for (int f = 1; f <= 2; f++)
                for (int i = 0; i < 12; i++)
                {
                    Vector3 ankle = model.InverseTransformPoint(bones[f * 2 - 1].position), toe = model.InverseTransformPoint(bones[f * 2].position);
                    // Twelve vertices per foot at 30° steps (π/6) trace an ellipse 0.05 m across x
                    // and 0.08 m along z around the ankle. The ring sits at the toe's height,
                    // level with the sole.
                    float a = i * Mathf.PI / 6f;
                    verts.Add(new Vector3(ankle.x + 0.05f * Mathf.Cos(a), toe.y, ankle.z + 0.08f * Mathf.Sin(a)));
                    // Each ring vertex is fully weighted to its own ankle bone, so the ring
                    // follows that ankle.
                    weights.Add(new BoneWeight { boneIndex0 = f * 2 - 1, weight0 = 1f });
                }
            smr.bones = bones;
            // The vertices are in model space, so each bind pose is the bone's world-to-local
            // matrix times the model's local-to-world matrix. BoneWeight indices refer to
            // smr.bones as set just above.
            return new Mesh { vertices = verts.ToArray(), boneWeights = weights.ToArray(), bindposes = bones.Select(b => b.localToWorldMatrix.inverse * model.localToWorldMatrix).ToArray() };
        }

        [Fact]
        public void WallFeetGlowCirclesTheSolesOnAWall()
        {
            var body = Host.Ready();
            var smr = Model(body).Find("meshNarutoBody").GetComponent<SkinnedMeshRenderer>();
            smr.sharedMesh = FeetMesh(smr, new[] { "bone_Head", "bone_LeftAnkle", "bone_LeftToe", "bone_RightAnkle", "bone_RightToe" });
            var line = body.GetComponentsInChildren<LineRenderer>(true).First(l => l.name == "NarutoSoleLine");
            Host.Step(0.2f);
            // On the ground the sole line is off. It must turn on once the walker reports onWall,
            // with at least three points so the line can encircle the soles.
            Assert.False(line.enabled);
            var walker = body.GetComponent<SurvivorFramework.Movement.SurfaceWalker>();
            Host.Hold(KeyCode.D);
            Assert.True(Host.Until(() => walker.onWall, 4f));
            Host.Step(0.2f);
            Assert.True(line.enabled);
            Assert.True(line.positionCount >= 3);
            Host.Release(KeyCode.D);
        }

        [Fact]
        public void CloakClothAndSpringBonesWorkOnTheModel()
        {
            var body = Host.Ready();
            var model = Model(body);
            Assert.True(model.GetComponent<NarutoSpringBones>() && model.GetComponent<NarutoCloakPhysics>());

            // the cloth pusher: a cloak vertex inside the left thigh is pushed out of it
            var prefabModel = Model(BodyCatalog.FindBodyPrefab("NarutoBody").GetComponent<CharacterBody>());
            // The cloak mesh is replaced on an instantiated copy of the prefab model, so the
            // prefab that later spawns use is left as it was.
            var copy = UnityEngine.Object.Instantiate(prefabModel.gameObject).transform;
            var smr = copy.Find("meshNarutoDecal_Sage_Cloak").GetComponent<SkinnedMeshRenderer>();
            Transform upper = copy.GetComponentsInChildren<Transform>().First(t => t.name == "bone_LeftLegUpper");
            smr.bones = new[] { upper };
            // The test vertex sits 0.03 m along x and 0.2 m below the upper-leg bone, in the
            // copy's model space: inside the thigh.
            Vector3 inside = copy.InverseTransformPoint(upper.position) + new Vector3(0.03f, -0.2f, 0f);
            // The mesh is one triangle. Vertex 0 is the one inside the thigh, and the other two
            // lie 0.5 m forward and back. All three vertices weigh fully on bone index 0, the
            // upper leg.
            smr.sharedMesh = new Mesh { vertices = new[] { inside, inside + Vector3.forward * 0.5f, inside + Vector3.back * 0.5f }, triangles = new[] { 0, 1, 2 },
                boneWeights = new[] { new BoneWeight { weight0 = 1f }, new BoneWeight { weight0 = 1f }, new BoneWeight { weight0 = 1f } },
                bindposes = new[] { upper.localToWorldMatrix.inverse * copy.localToWorldMatrix } };
            smr.gameObject.SetActive(true);
            Host.Step(0.1f);
            // The pusher draws through a separate MeshRenderer object named with the "_Pushed"
            // suffix. Vertex 0 of its mesh must have moved more than 0.05 m out of the thigh.
            var proxy = copy.Find("meshNarutoDecal_Sage_Cloak_Pushed");
            Assert.True(proxy.GetComponent<MeshRenderer>().enabled);
            Vector3 pushed = proxy.GetComponent<MeshFilter>().sharedMesh.vertices[0];
            Assert.True((pushed - inside).magnitude > 0.05f);
        }

        [Fact]
        public void LoadoutSkinSwitchesTheWearableMeshes()
        {
            Host.Ready();
            var prefab = BodyCatalog.FindBodyPrefab("NarutoBody");
            var skins = Model(prefab.GetComponent<CharacterBody>()).GetComponent<ModelSkinController>().skins;
            // The NARUTO_PREFIX is stripped before the compare, so both the order and the count of
            // the four skins are checked.
            Assert.Equal(new[] { "DEFAULT_SKIN", "SKIN_DMG_NAME", "SKIN_WRAP_NAME", "SKIN_SAGE_NAME" }, skins.Select(s => s.nameToken.Replace(NarutoSurvivor.NARUTO_PREFIX, "")).ToArray());
            // Index 3 is the Sage skin in the order just checked. The skin is then checked on a
            // body respawned after the player's death.
            Host.Player.loadout.bodyLoadoutManager.SetSkinIndex(BodyCatalog.FindBodyIndex(prefab), 3);
            Host.Player.GetBody().healthComponent.Suicide();
            Host.Step(0.1f);
            var body = Host.Player.Respawn(Vector3.zero, Quaternion.identity);
            Host.Step(0.1f);
            var model = Model(body);
            // The Sage skin shows its body and cloak meshes and hides both the plain and the
            // damaged body meshes.
            Assert.True(model.Find("meshNarutoBody_Sage").gameObject.activeSelf);
            Assert.True(model.Find("meshNarutoDecal_Sage_Cloak").gameObject.activeSelf);
            Assert.False(model.Find("meshNarutoBody").gameObject.activeSelf);
            Assert.False(model.Find("meshNarutoBody_Dmg").gameObject.activeSelf);
        }

        [Fact]
        public void EachNetworkMessageArrivesAndActs()
        {
            var body = Host.Ready();
            var id = body.netId;
            var pool = body.GetComponent<ResourcePool>();
            var mastery = body.GetComponent<MasteryTracker>();
            // Each entry pairs a message with the check of its effect. The order matters: the
            // avatar is switched on before off, and two clones are summoned before the mimic,
            // dismiss and refund messages that act on them. The last entry passes only if a
            // ChakraChargeBroadcast is the most recent delivery after the charge message.
            var checks = new List<(INetMessage msg, Func<bool> acted)>
            {
                (new SurvivorFramework.Net.KillCreditMessage(id, true, true), () => mastery.GetXpFraction(0) > 0f),
                (new SurvivorFramework.Defense.SubstitutionMessage(id, new Vector3(3f, 0f, 3f)), () => (body.transform.position - new Vector3(3f, 0f, 3f)).magnitude < 1.5f),
                (new FormRequestMessage(id, 2), () => body.GetComponent<FormController>().ActiveForm == 2),
                (new NineTailsUnlockedMessage(id), () => NarutoReviveState.Of(body.master).blocked),
                (new AvatarRequestMessage(id, true), () => body.HasBuff(NarutoBuffs.avatarBuff)),
                (new AvatarRequestMessage(id, false), () => !body.HasBuff(NarutoBuffs.avatarBuff)),
                (new CloneSummonMessage(id, 2, 0f), () => NarutoClones.CountAll() == 2),
                (new CloneMimicMessage(id, new NarutoClones.MimicInput { buttons = 5 }), () => NarutoClones.TryGetMimic(body, out var m) && m.buttons == 5),
                (new CloneCommandMessage(id, CloneCommand.Dismiss, NetworkInstanceId.Invalid, NetworkInstanceId.Invalid), () => { var l = new List<CharacterMaster>(); NarutoClones.ClonesOf(body.master, l); return l.All(m => !m.GetBody() || !m.GetBody().healthComponent.alive); }),
                (new CloneRefundMessage(id, 15f), () => pool.current >= 49f),
                (new DisguiseMessage(id, NarutoDisguise.Kind.Body, (int)Host.Enemy(new Vector3(0f, 0f, 20f)).bodyIndex, false), () => body.GetComponent<NarutoDisguise>().Disguised),
                (new NarutoReviveMessage(id), () => Host.Machine(body, "Body").state is NarutoReviveRise && pool.current == pool.max),
                (new ChakraChargeMessage(id, true), () => NetworkingAPI.StandInDelivered.Last() == nameof(ChakraChargeBroadcast)),
            };
            // Form 2 is unlocked before the loop, so FormRequestMessage(id, 2) can take effect.
            body.GetComponent<NarutoFormController>().Unlock(2);
            foreach (var (msg, acted) in checks)
            {
                // Spending current minus 35 leaves the pool at 35 before every message. The refund
                // check therefore expects 35 + 15 = 50, with one point of slack at 49.
                pool.TrySpend(pool.current - 35f);
                msg.Send(NetworkDestination.Server);
                // Each effect gets only 0.1 s, and the message type's name is the failure text, so
                // a failure names the message that did not act.
                Assert.True(Host.Until(acted, 0.1f), msg.GetType().Name);
            }
        }

        [Fact]
        public void LiveTuningReachesSkillDefsStatsAndTooltips()
        {
            var body = Host.Ready();
            try
            {
                Host.Set("Rasengan", "Cost", "35");
                Host.Set("Body", "Damage", "20");
                // The skill def's cost must change with no step in between. Base damage is checked
                // only after a 0.1 s step.
                Assert.Equal(35f, ((SurvivorFramework.Skills.ResourceSkillDef)body.skillLocator.secondary.skillDef).resourceCost);
                Host.Step(0.1f);
                Assert.Equal(20f, body.baseDamage);
                // The description token is rebuilt from the live cost, so it must now quote "35
                // chakra".
                Assert.Contains("35 chakra", Language.GetString(NarutoSurvivor.NARUTO_PREFIX + "SECONDARY_RASENGAN_DESCRIPTION"));
            }
            finally { Host.Set("Rasengan", "Cost", "20"); Host.Set("Body", "Damage", "12"); }
        }

        [Fact]
        public void TokensAreRebuiltWithTheKeyBinds()
        {
            Host.Ready();
            string token = NarutoSurvivor.NARUTO_PREFIX + "DESCRIPTION";
            Assert.Equal("Naruto", Language.GetString(NarutoSurvivor.NARUTO_PREFIX + "NAME"));
            Assert.Contains("Hold <style=cIsUtility>X</style> to summon shadow clones", Language.GetString(token));
            try
            {
                Host.Set("Controls", "Clone Summon Key", "B");
                // The description is read again straight after the key change, with no step in
                // between, so the rebuild happens on the setting change itself.
                Assert.Contains("Hold <style=cIsUtility>B</style> to summon shadow clones", Language.GetString(token));
            }
            finally { Host.Set("Controls", "Clone Summon Key", "X"); }
        }

        [Fact]
        public void MonsterNarutoMasterFightsAnEnemyOfTheOtherTeam()
        {
            var player = Host.Ready();
            var prefab = MasterCatalog.FindMasterPrefab("NarutoMonsterMaster");
            // The monster master carries five AI skill drivers.
            Assert.Equal(5, prefab.GetComponents<RoR2.CharacterAI.AISkillDriver>().Length);
            // Perform returns the summoned master, and GetBody its body. TeamIndex.Monster sets it
            // against the player, who stands 30 m away.
            var ai = new MasterSummon { masterPrefab = prefab, position = new Vector3(0f, 1f, 30f), teamIndexOverride = TeamIndex.Monster }.Perform().GetBody();
            Assert.True(Host.Until(() => RasenshurikenProjectile.AnyOwnedBy(ai.gameObject), 5f));   // thrown from range, a fresh press after the spawn
            // After the throw, the player must lose health within 2 s.
            Assert.True(Host.Until(() => player.healthComponent.health < player.healthComponent.fullHealth, 2f));
        }

        [Fact]
        public void AnimSyncPlaysTheChargePoseAndSendsIt()
        {
            var body = Host.Ready();
            var animator = Model(body).GetComponent<Animator>();
            // Deliveries are cleared first, so the AnimSyncMessage check counts only messages sent
            // by this charge.
            NetworkingAPI.StandInDelivered.Clear();
            Host.Hold(KeyCode.C);
            Host.Step(0.1f);
            Host.Release(KeyCode.C);
            Assert.Contains(nameof(SurvivorFramework.Net.AnimSyncMessage), NetworkingAPI.StandInDelivered);
            int layer = animator.GetLayerIndex("Arms, Override");
            int want = Animator.StringToHash("ChakraCharge");
            // Either the current state or the state being blended into counts. After 0.1 s the
            // charge pose may still be transitioning in on the "Arms, Override" layer.
            Assert.True(animator.GetCurrentAnimatorStateInfo(layer).shortNameHash == want || animator.GetNextAnimatorStateInfo(layer).shortNameHash == want);
        }
    }
}
