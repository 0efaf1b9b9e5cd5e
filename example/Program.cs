// The example host: does the game's part and no more. It builds a small scene, loads the plug-in as
// BepInEx would, lets the game collect the content pack, spawns the player's Naruto through a
// CharacterMaster with a local user, a camera direction and a HUD, then reads commands from standard
// input (one a line) and steps the stand-in game at a fixed 1/60 s.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx;
using NarutoMod.Survivors.Naruto.Clones;
using RoR2;
using RoR2.UI;
using SurvivorFramework.Forms;
using SurvivorFramework.Mastery;
using SurvivorFramework.Resources;
using UnityEngine;

namespace Example
{
    static class Program
    {
        /// <summary>
        /// Every step is cut into ticks of this length, so one simulated second is 60 ticks of
        /// StandInHost.
        /// </summary>
        const float Frame = 1f / 60f;
        static BaseUnityPlugin plugin;
        internal static CharacterMaster player;
        /// <summary>
        /// Gives enemies the names Enemy1, Enemy2 and so on, and is never reset.
        /// </summary>
        static int enemyCount;

        static void Main()
        {
            BuildScene();
            // These three calls keep this order: the plug-in registers its content in Awake, the
            // catalogs are filled after that, and SpawnPlayer then looks NarutoBody up in the body
            // catalog and throws if it is missing.
            plugin = LoadPlugin(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config"));
            RoR2.ContentManagement.ContentManager.StandInLoadAll();
            SpawnPlayer();
            // the spawn-in plays out before the player gets control, as in the game
            var bodyMachine = EntityStateMachine.FindByCustomName(player.GetBodyObject(), "Body");
            // At least one frame is always stepped (i == 0). After that the loop runs while the
            // Body machine exists and is not yet in its main state, up to 600 frames, which is 10
            // s. If there is no Body machine, it stops after the first frame.
            for (int i = 0; i < 600 && (i == 0 || bodyMachine && !bodyMachine.IsInMainState()); i++) Step(Frame);
            Console.WriteLine("Naruto is in. Commands: hold/release/tap KEY, mouse X Y, aim X Y Z, wait SECONDS, enemy X Y Z [HP], hit DAMAGE [dot], spawn MASTER X Y Z, skill SLOT VARIANT, skin SKIN, set SECTION KEY VALUE, status, quit");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // A null separator splits on any whitespace, and RemoveEmptyEntries drops runs of
                // spaces, so "  tap   Q " gives two tokens.
                var t = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (t.Length == 0) continue;
                if (t[0] == "quit") break;
                // Only FormatException is caught. All input helpers report bad input that way, so
                // a typo prints an error and the loop goes on, while any other exception ends the
                // program.
                try { Command(t); }
                catch (FormatException e) { Console.WriteLine("error: " + e.Message); }
            }
        }

        // The stage: a floor, a wall to the right, and a pool of water (Unity's Water layer 4) to the left.
        static void BuildScene()
        {
            // The floor spans x -20 to 40 and z -30 to 30, and its top is at y 0, where the player
            // spawns.
            Box("Floor", new Vector3(10f, -0.5f, 0f), new Vector3(60f, 1f, 60f), LayerIndex.world.intVal);
            // The wall covers x 7.5 to 8.5 and y 0 to 10.
            Box("Wall", new Vector3(8f, 5f, 0f), new Vector3(1f, 10f, 30f), LayerIndex.world.intVal);
            // The pool lies at x -35 to -20. Its bottom is at y -3, and the water box fills y -3
            // to 0, so the surface is level with the floor top.
            Box("PoolBottom", new Vector3(-27.5f, -3.5f, 0f), new Vector3(15f, 1f, 60f), LayerIndex.world.intVal);
            Box("Water", new Vector3(-27.5f, -1.5f, 0f), new Vector3(15f, 3f, 60f), LayerIndex.water.intVal);
            new GameObject("Run").AddComponent<RoR2.Run>();
            new GameObject("Stage").AddComponent<Stage>();
        }

        internal static void Box(string name, Vector3 center, Vector3 size, int layer)
        {
            var go = new GameObject(name) { layer = layer };
            go.transform.position = center;
            go.AddComponent<BoxCollider>().size = size;
        }

        // BepInEx's chain loader: find the plug-in class, put it on a kept object; AddComponent runs its Awake.
        internal static BaseUnityPlugin LoadPlugin(string configPath)
        {
            // This must be set before AddComponent, because the plug-in's Awake runs inside that
            // call.
            Paths.ConfigPath = configPath;
            // First throws if no such type exists. If several qualify, the first one in GetTypes
            // order is used.
            Type type = Assembly.Load("NarutoMod").GetTypes()
                .First(x => x.IsSubclassOf(typeof(BaseUnityPlugin)) && !x.IsAbstract && x.IsDefined(typeof(BepInPlugin), false));
            var manager = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(manager);
            return (BaseUnityPlugin)manager.AddComponent(type);
        }

        internal static HUD SpawnPlayer()
        {
            // The null-coalescing throw stops start-up with a clear message when the plug-in did
            // not register this body name.
            GameObject prefab = BodyCatalog.FindBodyPrefab("NarutoBody") ?? throw new InvalidOperationException("NarutoBody is not in the body catalog");
            var masterObject = new GameObject("PlayerMaster");
            player = masterObject.AddComponent<CharacterMaster>();
            masterObject.AddComponent<Inventory>();
            var pcmc = masterObject.AddComponent<PlayerCharacterMasterController>();
            player.bodyPrefab = prefab;
            player.teamIndex = TeamIndex.Player;
            // The local user ties together the master controller, an event system and a network
            // user. StandInSetFirst makes it the user that GetFirstLocalUser returns in Status.
            var user = new LocalUser { cachedMasterController = pcmc, eventSystem = new GameObject("MPEventSystem").AddComponent<MPEventSystem>() };
            var networkUser = new GameObject("NetworkUser").AddComponent<NetworkUser>();
            networkUser.localUser = user;
            pcmc.networkUser = user.currentNetworkUser = networkUser;
            LocalUserManager.StandInSetFirst(user);
            // The aim direction is set before Respawn, so the new body starts aiming along +z.
            CameraRigController.StandInAimDirection = Vector3.forward;
            player.Respawn(Vector3.zero, Quaternion.identity);
            var hud = new GameObject("HUD").AddComponent<HUD>();
            hud.localUserViewer = user;
            // The camera rig is built after Respawn because its target is the body object, which
            // exists only from then on.
            var rig = new GameObject("CameraRig").AddComponent<CameraRigController>();
            rig.target = player.GetBodyObject();
            rig.hud = hud;
            rig.localUserViewer = user;
            rig.sceneCam = new GameObject("SceneCamera").AddComponent<Camera>();
            user.cameraRigController = rig;
            return hud;
        }

        static void Step(float seconds)
        {
            // The time is rounded to whole frames and is never below one. For example, 0.5 s gives
            // 30 frames, while 0 s or 0.001 s gives 1 frame.
            for (int i = Math.Max(1, (int)Math.Round(seconds / Frame)); i > 0; i--) StandInHost.Step(Frame);
        }

        static float F(string s)
        {
            // Invariant culture makes "1.5" parse the same everywhere. NaN and infinities are
            // rejected as well.
            if (!float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float f) || float.IsNaN(f) || float.IsInfinity(f))
                throw new FormatException("bad number '" + s + "'");
            return f;
        }

        static KeyCode Key(string s)
        {
            // The letter check matters because Enum.TryParse also accepts plain numbers such as
            // "5" as a KeyCode. Names like Alpha1 still pass. The token is never empty, since the
            // split drops empty entries.
            if (!char.IsLetter(s[0]) || !Enum.TryParse(s, true, out KeyCode k)) throw new FormatException("unknown key '" + s + "'");
            return k;
        }

        static void Need(string[] t, int n, string usage)
        {
            // The count includes the command word itself, so "hold KEY" needs 2 tokens.
            if (t.Length < n) throw new FormatException("usage: " + usage);
        }

        static void Command(string[] t)
        {
            switch (t[0])
            {
                case "hold": Need(t, 2, "hold KEY"); Input.StandInSetKey(Key(t[1]), true); break;
                case "release": Need(t, 2, "release KEY"); Input.StandInSetKey(Key(t[1]), false); break;
                // The key is down for exactly one frame. The release is not stepped here and takes
                // effect with the next command that steps.
                case "tap":
                    Need(t, 2, "tap KEY");
                    KeyCode k = Key(t[1]);
                    Input.StandInSetKey(k, true);
                    Step(Frame);
                    Input.StandInSetKey(k, false);
                    break;
                case "mouse": Need(t, 3, "mouse X Y"); Input.StandInSetMousePosition(new Vector3(F(t[1]), F(t[2]), 0f)); break;
                case "aim":
                    Need(t, 4, "aim X Y Z");
                    var aim = new Vector3(F(t[1]), F(t[2]), F(t[3]));
                    // A zero vector cannot be normalized. The bound is on the squared length, so
                    // this rejects lengths below 1e-4.
                    if (aim.sqrMagnitude < 1e-8f) throw new FormatException("aim needs a non-zero direction");
                    CameraRigController.StandInAimDirection = aim.normalized;
                    break;
                case "wait":
                    Need(t, 2, "wait SECONDS");
                    float s = F(t[1]);
                    // 600 s is the upper limit, which is 36000 frames.
                    if (s < 0f || s > 600f) throw new FormatException("wait takes 0 to 600 seconds");
                    Step(s);
                    Status();
                    break;
                case "enemy":
                    Need(t, 4, "enemy X Y Z [HP]");
                    var foot = new Vector3(F(t[1]), F(t[2]), F(t[3]));
                    // Without a fourth number the enemy gets 200 HP. Enemy rejects values of 0 or
                    // less.
                    float hp = t.Length > 4 ? F(t[4]) : 200f;
                    Console.WriteLine(Enemy(foot, hp).name + " at " + V(foot) + " with " + hp + " HP");
                    break;
                // Only an exact third token "dot" makes a burn tick. Any other extra token gives a
                // plain hit.
                case "hit": Need(t, 2, "hit DAMAGE [dot]"); Hit(F(t[1]), t.Length > 2 && t[2] == "dot"); break;
                case "spawn":
                    Need(t, 5, "spawn MASTER X Y Z");
                    var at = new Vector3(F(t[2]), F(t[3]), F(t[4]));
                    var summoned = new MasterSummon
                    {
                        masterPrefab = MasterCatalog.FindMasterPrefab(t[1]) ?? throw new FormatException("no master '" + t[1] + "' in the master catalog"),
                        position = at + Vector3.up, teamIndexOverride = TeamIndex.Monster, ignoreTeamMemberLimit = true,
                    }.Perform();
                    // Perform may give no master, or a master without a body, and both cases are
                    // printed rather than thrown.
                    Console.WriteLine(t[1] + " spawned " + (summoned && summoned.GetBody() ? summoned.GetBody().name : "no body") + " at " + V(at));
                    break;
                // The variant and skin names may hold spaces, so the remaining tokens are joined
                // back together.
                case "skill": Need(t, 3, "skill SLOT VARIANT"); Skill(t[1], string.Join(" ", t, 2, t.Length - 2)); break;
                case "skin": Need(t, 2, "skin SKIN"); Skin(string.Join(" ", t, 1, t.Length - 1)); break;
                case "set": Set(t); break;
                case "status": Status(); break;
                default: throw new FormatException("unknown command '" + t[0] + "'");
            }
        }

        // A config value as the in-game options would set it. Sections and keys may hold spaces
        // ("set Chakra Pool Base 200"): the first split that names a bound entry wins.
        static void Set(string[] t)
        {
            Need(t, 4, "set SECTION KEY VALUE");
            // Each split is tried with the shortest section first, then the shortest key. The
            // value always keeps at least the last token. For "set Chakra Pool Base 200", the pair
            // [Chakra] "Pool" with value "Base 200" is tried first, then [Chakra] "Pool Base" with
            // value "200".
            for (int i = 2; i < t.Length - 1; i++)
                for (int j = i + 1; j < t.Length; j++)
                {
                    string section = string.Join(" ", t, 1, i - 1), key = string.Join(" ", t, i, j - i), value = string.Join(" ", t, j, t.Length - j);
                    BepInEx.Configuration.ConfigEntryBase entry;
                    // The indexer throws KeyNotFoundException when a pair is not bound, which here
                    // just moves on to the next split.
                    try { entry = plugin.Config[section, key]; } catch (KeyNotFoundException) { continue; }
                    // A value that cannot be parsed becomes a FormatException. The line printed
                    // after it reads the value back, so it shows what is stored, which can differ
                    // from the typed value after clamping.
                    try { entry.SetSerializedValue(value); }
                    catch (Exception) { throw new FormatException("bad value '" + value + "' for " + section + "." + key); }
                    Console.WriteLine("[" + section + "] " + key + " = " + entry.GetSerializedValue());
                    return;
                }
            // The message leaves out the last token, since that one could only have been the
            // value.
            throw new FormatException("no config entry in '" + string.Join(" ", t, 1, t.Length - 2) + "'");
        }

        // The nearest living enemy hits Naruto through TakeDamage, as a monster's attack (or its burn tick) would.
        static void Hit(float damage, bool dot)
        {
            CharacterBody b = player ? player.GetBody() : null;
            if (!b) throw new FormatException("Naruto has no body");
            // Dead enemies and other teams are skipped, and the nearest enemy is chosen by squared
            // distance. With no enemy the hit is refused, since the damage needs an attacker.
            var enemy = CharacterBody.readOnlyInstancesList.Where(e => e.teamComponent && e.teamComponent.teamIndex == TeamIndex.Monster && e.healthComponent && e.healthComponent.alive)
                .OrderBy(e => (e.transform.position - b.transform.position).sqrMagnitude).FirstOrDefault() ?? throw new FormatException("no enemy to hit Naruto");
            b.healthComponent.TakeDamage(new DamageInfo
            {
                damage = damage, attacker = enemy.gameObject, inflictor = enemy.gameObject, position = b.corePosition,
                dotIndex = dot ? DotController.DotIndex.Burn : DotController.DotIndex.None,
            });
            Console.WriteLine(enemy.name + " hits Naruto for " + N(damage) + (dot ? " (burn)" : "") + ": health " + N(b.healthComponent.health) + "/" + N(b.healthComponent.fullHealth));
        }

        // The lobby's loadout panel: the pick goes into the player master's loadout, and the body is
        // respawned where it stands so it takes effect, as a new stage would.
        static void Skill(string slotName, string variant)
        {
            // The slots are read from the master's body prefab, not from the live body, because
            // the loadout is keyed to that prefab's body index.
            GameObject prefab = player.bodyPrefab;
            var locator = prefab.GetComponent<SkillLocator>();
            GenericSkill slot = slotName switch
            {
                "primary" => locator.primary, "secondary" => locator.secondary, "utility" => locator.utility, "special" => locator.special,
                _ => throw new FormatException("unknown slot '" + slotName + "' (primary, secondary, utility, special)"),
            };
            var variants = slot.skillFamily.variants;
            // A name matches either the internal skill name or the displayed name, ignoring case.
            // If neither matches, a number is taken as an index, so "skill primary 1" picks the
            // second variant unless some variant is named "1".
            int pick = Array.FindIndex(variants, v => string.Equals(v.skillDef.skillName, variant, StringComparison.OrdinalIgnoreCase)
                || string.Equals(Language.GetString(v.skillDef.skillNameToken), variant, StringComparison.OrdinalIgnoreCase));
            if (pick < 0 && (!int.TryParse(variant, out pick) || pick < 0 || pick >= variants.Length))
                throw new FormatException("no variant '" + variant + "' for " + slotName + " (" + string.Join(", ", variants.Select(v => Language.GetString(v.skillDef.skillNameToken))) + ")");
            // The slot index is the slot's position among the prefab's GenericSkill components,
            // not its place in the primary-to-special order.
            player.loadout.bodyLoadoutManager.SetSkillVariant(BodyCatalog.FindBodyIndex(prefab), Array.IndexOf(prefab.GetComponents<GenericSkill>(), slot), (uint)pick);
            Console.WriteLine(slotName + " = " + Language.GetString(variants[pick].skillDef.skillNameToken));
            RespawnInPlace();
        }

        static void Skin(string name)
        {
            GameObject prefab = player.bodyPrefab;
            // Skins come from the prefab model's ModelSkinController. As with skills, a displayed
            // name is tried first, then an index.
            var skins = prefab.GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins;
            int pick = Array.FindIndex(skins, d => string.Equals(Language.GetString(d.nameToken), name, StringComparison.OrdinalIgnoreCase));
            if (pick < 0 && (!int.TryParse(name, out pick) || pick < 0 || pick >= skins.Length))
                throw new FormatException("no skin '" + name + "' (" + string.Join(", ", skins.Select(d => Language.GetString(d.nameToken))) + ")");
            player.loadout.bodyLoadoutManager.SetSkinIndex(BodyCatalog.FindBodyIndex(prefab), (uint)pick);
            Console.WriteLine("skin = " + Language.GetString(skins[pick].nameToken));
            RespawnInPlace();
        }

        static void RespawnInPlace()
        {
            CharacterBody b = player.GetBody();
            // Without a body, Respawn uses the origin with no rotation.
            player.Respawn(b ? b.footPosition : Vector3.zero, b ? b.transform.rotation : Quaternion.identity);
        }

        /// <summary>
        /// Built on first use by Enemy and then shared by every enemy.
        /// </summary>
        static GameObject enemyPrefab;

        // A plain monster-team body from a catalogued prefab: capsule, motor, health, a model with a renderer,
        // and one bullseye hurt box on the entityPrecise layer.
        internal static CharacterBody Enemy(Vector3 foot, float hp)
        {
            // HP is checked before the prefab is built or anything is spawned.
            if (hp <= 0f) throw new FormatException("HP must be above 0");
            if (!enemyPrefab) enemyPrefab = EnemyPrefab();
            var body = UnityEngine.Object.Instantiate(enemyPrefab, foot + Vector3.up, Quaternion.identity).GetComponent<CharacterBody>();
            // The counter goes up before use, so the first enemy is Enemy1, and the name doubles
            // as its name token.
            body.name = body.baseNameToken = "Enemy" + ++enemyCount;
            body.baseMaxHealth = hp;
            // The HP set just before only reaches maxHealth through this recalculation.
            body.RecalculateStats();
            return body;
        }

        static GameObject EnemyPrefab()
        {
            var go = new GameObject("EnemyBody") { layer = LayerIndex.enemyBody.intVal };
            StandInHost.MarkPrefab(go);
            go.AddComponent<CapsuleCollider>();
            var body = go.AddComponent<CharacterBody>();
            body.baseMaxHealth = 1f;
            // With no per-level health and no regen, an enemy keeps exactly the HP it was given,
            // and damage stays visible in Status.
            body.levelMaxHealth = body.baseRegen = body.levelRegen = 0f;
            var health = go.AddComponent<HealthComponent>();
            go.AddComponent<TeamComponent>().teamIndex = TeamIndex.Monster;
            go.AddComponent<CharacterMotor>();
            var model = new GameObject("mdl" + go.name);
            model.transform.SetParent(go.transform, false);
            var group = model.AddComponent<HurtBoxGroup>();
            var box = new GameObject("HurtBox") { layer = LayerIndex.entityPrecise.intVal };
            box.transform.SetParent(model.transform, false);
            box.AddComponent<CapsuleCollider>();
            var hurtBox = box.AddComponent<HurtBox>();
            hurtBox.healthComponent = health;
            hurtBox.hurtBoxGroup = group;
            // The single hurt box is at once the main box and the only bullseye, at index 0. The
            // group's array and counts below must agree with this.
            hurtBox.isBullseye = true;
            hurtBox.indexInGroup = 0;
            group.hurtBoxes = new[] { hurtBox };
            group.mainHurtBox = hurtBox;
            group.bullseyeCount = 1;
            model.AddComponent<MeshRenderer>();
            go.AddComponent<ModelLocator>().modelTransform = model.transform;
            BodyCatalog.StandInRegister(go);
            return go;
        }

        /// <summary>
        /// Two decimals per axis, for example (1.50, 0.00, -3.25).
        /// </summary>
        static string V(Vector3 v) => string.Format(CultureInfo.InvariantCulture, "({0:0.00}, {1:0.00}, {2:0.00})", v.x, v.y, v.z);
        /// <summary>
        /// At most one decimal with no trailing zero, so 12.34 prints as "12.3" and 5 prints as
        /// "5".
        /// </summary>
        static string N(float f) => f.ToString("0.#", CultureInfo.InvariantCulture);

        static void Status()
        {
            Console.WriteLine("--- t=" + Time.time.ToString("0.00", CultureInfo.InvariantCulture) + "s");
            CharacterBody b = player ? player.GetBody() : null;
            if (!b) { Console.WriteLine("naruto   no body"); }
            else
            {
                var motor = b.characterMotor;
                Console.WriteLine("naruto   pos " + V(b.transform.position) + "  vel " + V(motor ? motor.velocity : Vector3.zero)
                    + "  health " + N(b.healthComponent.health) + "/" + N(b.healthComponent.fullHealth));
                var pool = b.GetComponent<ResourcePool>();
                var forms = b.GetComponent<FormController>();
                var mastery = b.GetComponent<MasteryTracker>();
                // The pool, form and mastery parts each print "none" or "-" when the body lacks
                // that component. Mastery shows GetLevel for indices 0 to 5.
                Console.WriteLine("chakra   " + (pool ? N(pool.current) + "/" + N(pool.max) + " (reserved " + N(pool.reserved) + ")" : "none")
                    + "  form " + (forms ? forms.ActiveForm.ToString() : "-")
                    + "  mastery " + (mastery ? string.Join(" ", Enumerable.Range(0, 6).Select(mastery.GetLevel)) + " (total " + mastery.totalMastery + ")" : "-"));
                var skins = b.modelLocator.modelTransform.GetComponent<ModelSkinController>();
                var user = LocalUserManager.GetFirstLocalUser();
                var cam = user.cameraRigController.sceneCam;
                // A skin index below 0 prints "-" instead of indexing the array.
                Console.WriteLine("look     skin " + (skins && skins.currentSkinIndex >= 0 ? Language.GetString(skins.skins[skins.currentSkinIndex].nameToken) : "-")
                    + "  camera " + N((cam.transform.position - b.transform.position).magnitude) + " m" + (user.isUIFocused ? "  cursor shown" : "")
                    + "  buffs " + string.Join(", ", Enumerable.Range(0, BuffCatalog.buffCount).Where(i => b.HasBuff((BuffIndex)i)).Select(i => BuffCatalog.GetBuffDef((BuffIndex)i).name).DefaultIfEmpty("-")));
                var cm = b.modelLocator.modelTransform.GetComponent<CharacterModel>();
                // Only renderers whose objects are active in the hierarchy are listed, so hidden
                // model parts drop out.
                Console.WriteLine("parts    " + (cm ? string.Join(" ", cm.baseRendererInfos.Where(r => r.renderer && r.renderer.gameObject.activeInHierarchy).Select(r => r.renderer.name)) : "-"));
                Console.WriteLine("states   " + string.Join("  ", b.GetComponents<EntityStateMachine>()
                    .Select(m => m.customName + "=" + (m.state != null ? m.state.GetType().Name : "-"))));
                var sl = b.skillLocator;
                if (sl)
                    Console.WriteLine("skills   " + string.Join(" | ", new[] { sl.primary, sl.secondary, sl.utility, sl.special }.Where(s => s)
                        .Select(s => (s.skillDef ? Language.GetString(s.skillDef.skillNameToken) : "-") + " " + s.stock + "/" + s.maxStock + " cd " + s.cooldownRemaining.ToString("0.0", CultureInfo.InvariantCulture))));
            }
            var clones = new List<CharacterMaster>();
            // ClonesOf fills the list that is passed in.
            NarutoClones.ClonesOf(player, clones);
            Console.WriteLine("clones   " + clones.Count + (clones.Count > 0 ? ": " + string.Join(", ", clones.Select(Order)) : ""));
            var enemies = CharacterBody.readOnlyInstancesList.Where(e => e.teamComponent && e.teamComponent.teamIndex == TeamIndex.Monster).ToList();
            Console.WriteLine("enemies  " + (enemies.Count == 0 ? "none" : string.Join(" | ", enemies.Select(e =>
                e.name + " " + V(e.transform.position) + " " + N(e.healthComponent ? e.healthComponent.health : 0f) + "/" + N(e.maxHealth)
                + string.Concat(e.GetComponents<EntityStateMachine>().Select((m, i) => (i == 0 ? " " : "/") + (m.state != null ? m.state.GetType().Name : "-")))))));
            var chat = Chat.StandInMessages;
            // Only the last three chat messages are shown. With five messages, the first two are
            // skipped.
            Console.WriteLine("chat     " + (chat.Count == 0 ? "-" : string.Join(" / ", chat.Skip(Math.Max(0, chat.Count - 3)))));
        }

        // A clone's standing order, read from its brain (any member of type CloneCommand).
        static string Order(CharacterMaster m)
        {
            // The brain is found by its type name. A first field of type CloneCommand is read if
            // there is one, otherwise a first non-indexed property, and "clone" is printed when
            // neither exists.
            var brain = m.GetComponents<MonoBehaviour>().FirstOrDefault(c => c.GetType().Name == "NarutoCloneBrain");
            if (!brain) return "clone";
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            object cmd = brain.GetType().GetFields(all).FirstOrDefault(f => f.FieldType == typeof(CloneCommand))?.GetValue(brain)
                ?? brain.GetType().GetProperties(all).FirstOrDefault(p => p.PropertyType == typeof(CloneCommand) && p.GetIndexParameters().Length == 0)?.GetValue(brain);
            return cmd != null ? cmd.ToString() : "clone";
        }
    }
}
