/*
 * Builds the playable survivor: asset and prefab names, base stats read from NarutoTuning config
 * entries, the renderer-to-material mapping, entity state machines, skill slots and SkillDefs,
 * skins, the AI master, the added body components and a stat hook. Initialize runs first: it loads
 * tuning, subscribes ApplySkillTuning to NarutoTuning.Changed, installs the helper components'
 * hooks and registers network message types, then calls base.Initialize. InitializeCharacter then
 * builds everything on the body prefab in a fixed order, because skills name state machines that
 * must already exist, and skins and clone prefabs need the finished body. Private static SkillDef
 * fields link the instance setup code to the static ApplySkillTuning, which rewrites cooldowns and
 * costs whenever tuning changes.
 */
using System.Collections.Generic;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using NarutoMod.Modules.Characters;
using EntityStates;
using R2API;
using NarutoMod.Survivors.Naruto.SkillStates;
using NarutoMod.Modules;
using SurvivorFramework.Skills;
using System.Linq;

namespace NarutoMod.Survivors.Naruto
{
    /// <summary>
    /// Supplies the overrides SurvivorBase asks for; most are fixed names, while bodyInfo,
    /// customRendererInfos and itemDisplays build fresh objects each time they are read, so each
    /// read loads assets again.
    /// </summary>
    public class NarutoSurvivor : SurvivorBase<NarutoSurvivor>
    {
        //used to load the assetbundle for this character. must be unique
        public override string assetBundleName => "narutobundle";

        //the name of the prefab we will create of this character - see Modules.CharacterHelpers for more information
        public override string bodyName => "NarutoBody";

        //name of the ai master for vengeance and goobo. use a name that doesn't already exist in the game for your own ai masters
        public override string masterName => "NarutoMonsterMaster";

        //the names of the prefabs you set up in unity that we will use to build your character
        public override string modelPrefabName => "mdlNaruto";
        public override string displayPrefabName => "NarutoDisplay";

        /// <summary>
        /// Kept as a public const, unlike survivorTokenPrefix, so static code and other classes can
        /// reach it; every language token here is this prefix plus a suffix, and
        /// NarutoClones.CreatePrefabs also receives it.
        /// </summary>
        public const string NARUTO_PREFIX = "BRILEREL_NARUTO_";

        //a token prefix used for displayed language tokens in the Language folder - UPPER_CASE_ONLY
        public override string survivorTokenPrefix => NARUTO_PREFIX;

        //the info regarding body stats, audio, and display. see Modules.CharacterHelpers for more information
        public override BodyInfo bodyInfo => new BodyInfo
        {
            bodyName = bodyName,
            //the token prefix is used here
            bodyNameToken = NARUTO_PREFIX + "NAME",
            subtitleNameToken = NARUTO_PREFIX + "SUBTITLE",

            characterPortrait = assetBundle.LoadAsset<Texture>("texNarutoPortrait") ?? assetBundle.LoadAsset<Texture>("texHenryIcon"),
            bodyColor = Color.white,

            sortPosition = 100,

            //styles your crosshair in-game
            crosshair = Asset.LoadCrosshair("Standard"),
            podPrefab = null,

            //stats
            maxHealth = NarutoTuning.BodyHp.Value,
            healthGrowth = NarutoTuning.BodyHpPerLevel.Value,
            healthRegen = NarutoTuning.BodyRegen.Value,
            regenGrowth = NarutoTuning.BodyRegenPerLevel.Value,
            damage = NarutoTuning.BodyDamage.Value,
            damageGrowth = NarutoTuning.BodyDamagePerLevel.Value,
            moveSpeed = NarutoTuning.BodySpeed.Value,
            armor = NarutoTuning.BodyArmor.Value,

            autoCalculateLevelStats = false,
            jumpCount = NarutoTuning.BodyJumps.Value,
        };

        //be sure to use LoadMaterial from Modules.Materials, as it does all of the shader work for you
        public override CustomRendererInfo[] customRendererInfos
        {
            // Picks one of two material layouts by whether the bundle holds matNarutoBody, and
            // builds a new array, loading each material again, on every read.
            get
            {
                // Without matNarutoBody the model is dressed as four separate pieces, each with
                // its own material, and no skin or form part entries are added in this case.
                if (assetBundle.LoadAsset<Material>("matNarutoBody") == null)
                {
                    return new CustomRendererInfo[]
                    {
                        new CustomRendererInfo { childName="Model",       material=Materials.LoadMaterial(assetBundle, "matNarutoTop") },
                        new CustomRendererInfo { childName="BottomModel", material=Materials.LoadMaterial(assetBundle, "matNarutoBottom") },
                        new CustomRendererInfo { childName="HeadModel",   material=Materials.LoadMaterial(assetBundle, "matNarutoHead") },
                        new CustomRendererInfo { childName="ShoeModel",   material=Materials.LoadMaterial(assetBundle, "matNarutoShoe") },
                    };
                }

                // With matNarutoBody present, the fixed body, eyes and mouth entries come first,
                // and the skin and form part entries follow in the order those helpers return
                // them.
                return new CustomRendererInfo[]
                {
                    new CustomRendererInfo { childName="Model",       material=Materials.LoadMaterial(assetBundle, "matNarutoBody") },
                    new CustomRendererInfo { childName="HeadModel",   material=Materials.LoadMaterial(assetBundle, "matNarutoEyes") },
                    new CustomRendererInfo { childName="meshNarutoMouth" },     // the mouths keep their own materials
                    new CustomRendererInfo { childName="meshNarutoMouthNT" },
                }
                .Concat(SkinRendererInfos())
                .Concat(FormRendererInfos())
                .ToArray();
            }
        }

        // every wearable mesh part that has a matNaruto<Part> material gets it;
        // base parts use matNarutoBody
        private CustomRendererInfo[] SkinRendererInfos()
        {
            // Walks NarutoFormVisuals.SkinParts in order and yields one entry per part whose
            // material exists, so a part without one gets no entry at all. For example, a part
            // named Body_X maps to matNarutoBody on child meshNarutoBody_X, while a part named X
            // maps to matNarutoX on meshNarutoX.
            List<CustomRendererInfo> rendererInfos = new List<CustomRendererInfo>();
            foreach (string part in Components.NarutoFormVisuals.SkinParts)
            {
                bool isBase = part.StartsWith("Body_");
                string matName = isBase ? "matNarutoBody" : "matNaruto" + part;
                // The raw LoadAsset result serves only as an existence test through Unity's
                // object-to-bool check; the material actually used comes from
                // Materials.LoadMaterial on the next line.
                if (!assetBundle.LoadAsset<Material>(matName)) continue;
                Material material = Materials.LoadMaterial(assetBundle, matName);
                // Base parts keep matNarutoBody exactly as loaded; only wearables get the cutout
                // changes.
                if (!isBase)
                {
                    // wearables render in cutout, drawn on both sides
                    material.EnableKeyword("CUTOUT");
                    // Each property is written only when the shader declares it, so materials on
                    // shaders without these properties are left unchanged; a _Cull value of 0 is
                    // Unity's CullMode.Off.
                    if (material.HasProperty("_EnableCutout")) material.SetFloat("_EnableCutout", 1);
                    if (material.HasProperty("_Cull")) material.SetInt("_Cull", 0);
                }
                // The child name is built from the same part string, so a part's mesh object has
                // to be named meshNaruto followed by that part for the entry to match it.
                rendererInfos.Add(new CustomRendererInfo
                {
                    childName = "meshNaruto" + part,
                    material = material
                });
            }
            return rendererInfos.ToArray();
        }

        // each form part meshNaruto<X> is its own renderer; a missing material for a
        // part ending in "B" falls back to the name without it
        private CustomRendererInfo[] FormRendererInfos()
        {
            // Walks every entry of NarutoFormVisuals.AllFormParts, keeping only the parts for
            // which some material is found.
            List<CustomRendererInfo> rendererInfos = new List<CustomRendererInfo>();
            foreach (string part in Components.NarutoFormVisuals.AllFormParts)
            {
                string matName = "matNaruto" + part;
                // Only one trailing B is dropped, and only when the full name is missing: for part
                // XB, matNarutoXB is tried first and then matNarutoX, while the child stays
                // meshNarutoXB either way, so two meshes can share one material.
                if (!assetBundle.LoadAsset<Material>(matName) && part.EndsWith("B"))
                    matName = matName.Substring(0, matName.Length - 1);
                // If the shortened name is missing too, or the part does not end in B, the part is
                // skipped.
                if (!assetBundle.LoadAsset<Material>(matName)) continue;
                rendererInfos.Add(new CustomRendererInfo
                {
                    childName = "meshNaruto" + part,
                    material = Materials.LoadMaterial(assetBundle, matName)
                });
            }
            return rendererInfos.ToArray();
        }

        /// <summary>
        /// Just returns what NarutoUnlockables holds, so it has its value only after
        /// NarutoUnlockables.Init has run in InitializeCharacter.
        /// </summary>
        public override UnlockableDef characterUnlockableDef => NarutoUnlockables.characterUnlockableDef;

        /// <summary>
        /// A new NarutoItemDisplays object is made on every read.
        /// </summary>
        public override ItemDisplaysBase itemDisplays => new NarutoItemDisplays();
        //the asset bundle to load the assets from
        public override AssetBundle assetBundle { get; protected set; }

        //the gameobject of your character to build from
        public override GameObject bodyPrefab { get; protected set; }

        //the character body component
        public override CharacterBody prefabCharacterBody { get; protected set; }

        //the gameobject of the model for your character
        public override GameObject characterModelObject { get; protected set; }

        //the model base for your character
        public override CharacterModel prefabCharacterModel { get; protected set; }

        //same thing here
        public override GameObject displayPrefab { get; protected set; }

        // loads a sprite, falling back to another when the first is missing
        private Sprite Icon(string name, string fallback)
        {
            // Unity's object-to-bool check treats a missing sprite as false, so the fallback is
            // loaded instead; if the fallback is missing too, the result is null.
            Sprite icon = assetBundle.LoadAsset<Sprite>(name);
            return icon ? icon : assetBundle.LoadAsset<Sprite>(fallback);
        }

        // live cooldown/cost edits reach the SkillDefs and refresh the skill tooltips
        public static void ApplySkillTuning()
        {
            // Subscribed to NarutoTuning.Changed in Initialize, before InitializeSkills has filled
            // these static fields, so every def is null-checked and a change arriving that early
            // is skipped for that def. Only cooldowns, chakra costs and the throw stock count are
            // rewritten; every other SkillDef setting stays as created.
            if (rasenganDef)
            {
                rasenganDef.resourceCost = NarutoTuning.RasenganCost.Value;
                rasenganDef.baseRechargeInterval = NarutoTuning.RasenganCooldown.Value;
            }
            if (substitutionDef) substitutionDef.baseRechargeInterval = NarutoTuning.SubCooldown.Value;
            if (dodgeDef)
            {
                dodgeDef.baseRechargeInterval = NarutoTuning.DodgeRecharge.Value;
                dodgeDef.resourceCost = NarutoTuning.DodgeChakraCost.Value;
            }
            if (kunaiDef) kunaiDef.baseRechargeInterval = NarutoTuning.KunaiCooldown.Value;
            if (rasenshurikenDef)
            {
                rasenshurikenDef.baseRechargeInterval = NarutoTuning.RasenshurikenCooldown.Value;
                rasenshurikenDef.resourceCost = NarutoTuning.RasenshurikenCost.Value;
            }
            if (throwKunaiDef)
            {
                throwKunaiDef.baseRechargeInterval = NarutoTuning.ThrowCooldown.Value;
                // Changing baseMaxStock alters how many throws can be banked; for example, with
                // ThrowCharges at 3 and ThrowCooldown at 4, up to three throws are stored and one
                // returns every 4 seconds.
                throwKunaiDef.baseMaxStock = NarutoTuning.ThrowCharges.Value;
            }
            // the Kurama avatar's skills (the claw has no cooldown)
            SkillDef roarDef = Components.NarutoKuramaAvatar.roarDef, avatarDashDef = Components.NarutoKuramaAvatar.dashDef;
            // The avatar defs are read from NarutoKuramaAvatar's static fields, which
            // AddAvatarSkills fills, and each is null-checked the same way.
            SkillDef avatarShurikenDef = Components.NarutoKuramaAvatar.rasenshurikenDef, bombDef = Components.NarutoKuramaAvatar.bombDef;
            if (roarDef) roarDef.baseRechargeInterval = NarutoTuning.AvatarRoarCooldown.Value;
            if (avatarDashDef) avatarDashDef.baseRechargeInterval = NarutoTuning.AvatarDashCooldown.Value;
            // The avatar's rasenshuriken shares RasenshurikenCooldown with the special-slot skill,
            // so one tuning value moves both.
            if (avatarShurikenDef) avatarShurikenDef.baseRechargeInterval = NarutoTuning.RasenshurikenCooldown.Value;
            if (bombDef) bombDef.baseRechargeInterval = NarutoTuning.AvatarBombCooldown.Value;
            // Kunai tuning that lives outside the SkillDefs is handed on to NarutoAssets.
            NarutoAssets.ApplyKunaiTuning();
            // the custom tooltips are generated from tuning — refresh them
            NarutoTokens.AddNarutoTokens();
        }

        /// <summary>
        /// Tuning is loaded and ApplySkillTuning subscribed first, then the components' static
        /// hooks and the network message types are set up, and base.Initialize comes last.
        /// </summary>
        public override void Initialize()
        {
            // Init precedes the subscription and every read of NarutoTuning values in this class,
            // including the bodyInfo stats and the skill cooldowns.
            NarutoTuning.Init();
            NarutoTuning.Changed += ApplySkillTuning;
            NarutoMod.Survivors.Naruto.Components.NarutoChakraController.InstallHooks();
            NarutoMod.Survivors.Naruto.Components.NarutoRevive.InstallHooks();
            // Message types are registered once at startup so they are known before any of them is
            // sent or received.
            R2API.Networking.NetworkingAPI.RegisterMessageType<NarutoMod.Survivors.Naruto.Components.NarutoReviveMessage>();
            R2API.Networking.NetworkingAPI.RegisterMessageType<NarutoMod.Survivors.Naruto.Components.NineTailsUnlockedMessage>();
            NarutoMod.Survivors.Naruto.Clones.NarutoClones.InstallHooks();
            NarutoMod.Survivors.Naruto.Components.NarutoFlightTilt.InstallHooks();
            NarutoMod.Survivors.Naruto.Components.NarutoDisguise.InstallHooks();
            NarutoMod.Survivors.Naruto.Components.NarutoFormSkillIcon.InstallHooks();
            NarutoMod.Survivors.Naruto.Components.NarutoCloneSkillIcon.InstallHooks();
            NarutoMod.Survivors.Naruto.Components.NarutoFormAbility.InstallHooks();
            // The clone controller installs an input hook, unlike the InstallHooks calls around
            // it.
            NarutoMod.Survivors.Naruto.Components.NarutoCloneController.InstallInputHook();
            NarutoMod.Survivors.Naruto.Components.NarutoKuramaAvatar.InstallHooks();
            R2API.Networking.NetworkingAPI.RegisterMessageType<NarutoMod.Survivors.Naruto.SkillStates.RasenshurikenDetonateMessage>();
            R2API.Networking.NetworkingAPI.RegisterMessageType<NarutoMod.Survivors.Naruto.Components.ChakraChargeMessage>();
            R2API.Networking.NetworkingAPI.RegisterMessageType<NarutoMod.Survivors.Naruto.Components.ChakraChargeBroadcast>();

            // The base call follows all hooks and registrations, so they are in place whatever it
            // does next.
            base.Initialize();
        }

        /// <summary>
        /// Builds the character in dependency order; the order of the steps below matters and
        /// should be kept when steps are added.
        /// </summary>
        public override void InitializeCharacter()
        {
            // Runs before the base call, the earliest point in this method, so
            // characterUnlockableDef already has its value by then.
            NarutoUnlockables.Init();

            // Every later step works on the body prefab and its model, so they all come after this
            // call.
            base.InitializeCharacter();

            NarutoConfig.Init();

            NarutoStates.Init();
            NarutoTokens.Init();
            // The asset bundle is handed to each module that loads its own assets.
            NarutoAssets.Init(assetBundle);
            NarutoBuffs.Init(assetBundle);

            // Stored in a static field, so it is shared by every NarutoFormVisuals instance,
            // including the one added to the body later in AdditionalBodySetup.
            NarutoMod.Survivors.Naruto.Components.NarutoFormVisuals.assetBundle = assetBundle;
            NarutoMod.Survivors.Naruto.Components.NarutoSageSense.LoadAssets(assetBundle);
            // State machines come before skills because the SkillDefs name the Body, Weapon and
            // Weapon2 machines; skins follow skills and work on the model prepared by the base
            // call.
            InitializeEntityStateMachines();
            InitializeSkills();
            InitializeSkins();

            InitializeCharacterMaster();
            // Adds the hitboxes and all runtime components to the body once skills, skins and the
            // AI master exist.
            AdditionalBodySetup();
            // load the jutsu visuals from the bundle
            SkillStates.RasenganVisuals.Init(assetBundle);
            Components.NarutoChakraAura.Init(assetBundle);
            SkillStates.RasenshurikenVisuals.Init(assetBundle);
            SkillStates.FormFx.Init(assetBundle);
            // clone prefabs built once from the body
            Clones.NarutoClones.CreatePrefabs(bodyPrefab, NARUTO_PREFIX);

            // Runs last, after the clone prefabs are made from a body that already carries every
            // component and skill; it subscribes the stat hook once per InitializeCharacter call,
            // so running this method twice would add the armor bonus twice.
            AddHooks();
        }

        //additional behavior
        private void AdditionalBodySetup()
        {
            // Hitboxes go on the model first; the components added below are placed on the prefab,
            // so each spawned body gets its own instances.
            AddHitboxes();
            bodyPrefab.AddComponent<Components.NarutoWeaponComponent>();
            bodyPrefab.AddComponent<SurvivorFramework.Movement.SurfaceWalker>();
            bodyPrefab.AddComponent<SurvivorFramework.Resources.ResourcePool>();
            bodyPrefab.AddComponent<SurvivorFramework.Mastery.MasteryTracker>();
            bodyPrefab.AddComponent<Components.NarutoChakraController>();
            bodyPrefab.AddComponent<SurvivorFramework.Forms.FormController>();
            bodyPrefab.AddComponent<NarutoMod.Survivors.Naruto.Components.NarutoFormController>();
            bodyPrefab.AddComponent<Components.NarutoFormVisuals>();
            bodyPrefab.AddComponent<Components.NarutoCloneController>();
            bodyPrefab.AddComponent<Components.NarutoFlightTilt>();
            bodyPrefab.AddComponent<Components.NarutoSageSense>();
            bodyPrefab.AddComponent<Components.NarutoDisguise>();
            bodyPrefab.AddComponent<Components.NarutoCameraZoom>();
            bodyPrefab.AddComponent<Components.NarutoChakraAura>();
            bodyPrefab.AddComponent<Components.NarutoWallFeetGlow>();
            bodyPrefab.AddComponent<Components.NarutoFormAbility>();
            bodyPrefab.AddComponent<Components.NarutoKuramaAvatar>();
            bodyPrefab.AddComponent<SkillStates.RasenshurikenDetonator>();
            // Naruto's own death state instead of the default
            var naruDeath = bodyPrefab.GetComponent<RoR2.CharacterDeathBehavior>();
            // Only the state type is swapped, and only when the prefab has a
            // CharacterDeathBehavior; without one, nothing changes here.
            if (naruDeath) naruDeath.deathState = new EntityStates.SerializableEntityStateType(typeof(NarutoDeath));
            // Substitution Jutsu tuning
            var subCtrl = bodyPrefab.AddComponent<SurvivorFramework.Defense.SubstitutionController>();
            // These four values are copied from tuning once, at setup; ApplySkillTuning does not
            // revisit them, so later tuning changes leave this controller's settings as they were.
            subCtrl.minDistance = NarutoTuning.SubTeleportMinDist.Value;
            subCtrl.maxDistance = NarutoTuning.SubTeleportMaxDist.Value;
            subCtrl.invulnSeconds = NarutoTuning.SubInvulnSeconds.Value;
            subCtrl.negateDamageOverTime = NarutoTuning.SubNegateDamageOverTime.Value;
        }

        public void AddHitboxes()
        {
            // Builds one hitbox group named SwordGroup on the model, holding a single hitbox name,
            // SwordHitbox.
            Prefabs.SetupHitBoxGroup(characterModelObject, "SwordGroup", new string[] { "SwordHitbox" });
        }

        public override void InitializeEntityStateMachines()
        {
            // Existing machines are removed first, so Body, Weapon and Weapon2 built here are the
            // only ones.
            Prefabs.ClearEntityStateMachines(bodyPrefab);

            // The Body machine is created with NarutoMain as its main state; its initial state is
            // then replaced below.
            Prefabs.AddMainEntityStateMachine(bodyPrefab, "Body", typeof(NarutoMain), typeof(SpawnTeleporterState));
            // spawn in a puff of smoke
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>())
            {
                // Matched by customName, the same Body name the dodge SkillDef targets.
                if (machine.customName == "Body")
                    machine.initialStateType = new SerializableEntityStateType(typeof(NarutoSpawnSmoke));
            }
            // The CharacterBody's preferred initial state is set too, so both places agree on
            // NarutoSpawnSmoke.
            bodyPrefab.GetComponent<CharacterBody>().preferredInitialStateType = new SerializableEntityStateType(typeof(NarutoSpawnSmoke));

            // Two weapon machines let Weapon2 skills such as substitution and the kunai throws run
            // alongside a Weapon skill such as the rasengan, since each machine holds one state at
            // a time.
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon", null, null, true, true);
            Prefabs.AddEntityStateMachine(bodyPrefab, "Weapon2", null, null, true, true);
        }

        #region skills
        // kept for live tuning
        private static ResourceSkillDef rasenganDef;
        /// <summary>
        /// Static so the static ApplySkillTuning can reach them; each Add*Skills method writes its
        /// def here through the fully qualified class name because its local variable has the same
        /// name. They stay null until InitializeSkills runs.
        /// </summary>
        private static SkillDef substitutionDef;
        private static ResourceSkillDef dodgeDef;
        private static SkillDef kunaiDef;
        private static SkillDef throwKunaiDef;
        private static ResourceSkillDef rasenshurikenDef;

        /// <summary>
        /// Existing GenericSkills are cleared, then slots are added in order: passive, primary,
        /// secondary, utility, special, form and clone; AddAvatarSkills creates no slot and only
        /// fills NarutoKuramaAvatar's static fields.
        /// </summary>
        public override void InitializeSkills()
        {
            NarutoMod.Modules.Skills.ClearGenericSkills(bodyPrefab);
        AddPassiveSkill();
        AddPrimarySkills();
        AddSecondarySkills();
        AddUtilitySkills();
        AddSpecialSkills();
            AddFormSkill();
            AddCloneSkill();
            AddAvatarSkills();
        }

        // the Kurama avatar's skill bar: overrides of the four slots while the avatar is up
        private void AddAvatarSkills()
        {
            // Local factory so the five avatar skills differ only in name, state, cooldown and key
            // press; the name feeds the skill name, both tokens and the icon, so Roar yields
            // NarutoAvatarRoar, the prefix plus AVATAR_ROAR_NAME, and texNarutoAvatarRoarIcon.
            SkillDef Avatar(string name, System.Type state, float cooldown, bool keyPress) => Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "NarutoAvatar" + name,
                skillNameToken = NARUTO_PREFIX + "AVATAR_" + name.ToUpperInvariant() + "_NAME",
                skillDescriptionToken = NARUTO_PREFIX + "AVATAR_" + name.ToUpperInvariant() + "_DESCRIPTION",
                skillIcon = Icon("texNarutoAvatar" + name + "Icon", "texNarutoPassiveIcon"),
                activationState = new SerializableEntityStateType(state),
                activationStateMachineName = "Weapon",
                interruptPriority = keyPress ? InterruptPriority.Skill : InterruptPriority.Any,   // the held claw (no key press) must not restart itself every tick
                baseRechargeInterval = cooldown,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = keyPress,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false
            });
            // The claw alone has zero cooldown and no key press, so it keeps firing while the key
            // is held, and ApplySkillTuning leaves it untouched.
            Components.NarutoKuramaAvatar.clawDef = Avatar("Claw", typeof(KuramaClaw), 0f, false);
            // The other four start from their tuning cooldowns and are rewritten by
            // ApplySkillTuning when tuning changes.
            Components.NarutoKuramaAvatar.roarDef = Avatar("Roar", typeof(KuramaRoar), NarutoTuning.AvatarRoarCooldown.Value, true);
            Components.NarutoKuramaAvatar.dashDef = Avatar("Dash", typeof(KuramaChakraDash), NarutoTuning.AvatarDashCooldown.Value, true);
            Components.NarutoKuramaAvatar.rasenshurikenDef = Avatar("Rasenshuriken", typeof(KuramaRasenshuriken), NarutoTuning.RasenshurikenCooldown.Value, true);
            Components.NarutoKuramaAvatar.bombDef = Avatar("Bomb", typeof(KuramaBeastBomb), NarutoTuning.AvatarBombCooldown.Value, true);
        }

        // the form ability: one SkillDef per form, the slot starts on the first
        private void AddFormSkill()
        {
            // All six defs are built, but the slot's family receives only the NONE def; the full
            // array is stored on NarutoFormAbility.SkillDefs for that component.
            GenericSkill formSlot = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, "FormTechnique", true);

            SkillDef[] defs = new SkillDef[6];
            // formKeys and formIcons are matched with defs by index, and index i is also the form
            // number passed to NarutoFormAbility.Cooldown.
            string[] formKeys = new string[] { "NONE", "NT", "SAGE", "TBB", "TBB2", "SP" };
            string[] formIcons = new string[] { "texNarutoPassiveIcon", "texNarutoFormNTIcon", "texNarutoFormSageIcon", "texNarutoFormTBBIcon", "texNarutoFormTBB2Icon", "texNarutoFormSPIcon" };
            for (int i = 0; i < 6; i++)
            {
                // Index 0 gets no cooldown; each later form takes NarutoFormAbility.Cooldown(i),
                // so i = 3 builds NarutoFormTechniqueTBB with the cooldown from Cooldown(3).
                defs[i] = Skills.CreateSkillDef(new SkillDefInfo
                {
                    skillName = "NarutoFormTechnique" + formKeys[i],
                    skillNameToken = NARUTO_PREFIX + "FORMTECH_" + formKeys[i] + "_NAME",
                    skillDescriptionToken = NARUTO_PREFIX + "FORMTECH_" + formKeys[i] + "_DESCRIPTION",
                    skillIcon = Icon(formIcons[i], "texNarutoPassiveIcon"),
                    activationStateMachineName = "Weapon",
                    baseRechargeInterval = i == 0 ? 0f : Components.NarutoFormAbility.Cooldown(i),
                    baseMaxStock = 1,
                    rechargeStock = 1,
                    requiredStock = 1,
                    stockToConsume = 1,
                    fullRestockOnAssign = false,
                    dontAllowPastMaxStocks = true,
                    mustKeyPress = true,
                    isCombatSkill = true,
                    canceledFromSprinting = false,
                    cancelSprintingOnActivation = false
                });
                // The NONE def also hides its cooldown display.
                if (i == 0) defs[i].hideCooldown = true;
            }

            // Only defs[0] goes in the family, so the slot starts on NONE.
            Skills.AddSkillsToFamily(formSlot.skillFamily, new SkillDef[] { defs[0] });
            Components.NarutoFormAbility.SkillDefs = defs;
        }

        // the shadow clone skill, in its own slot
        private void AddCloneSkill()
        {
            GenericSkill cloneSlot = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, "ShadowClone", true);
            // With requiredStock and stockToConsume at zero, a press is never blocked by stock and
            // spends none, so the zero recharge interval never comes into play.
            SkillDef cloneDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "NarutoShadowCloneJutsu",
                skillNameToken = NARUTO_PREFIX + "SHADOWCLONE_SKILL_NAME",
                skillDescriptionToken = NARUTO_PREFIX + "SHADOWCLONE_SKILL_DESCRIPTION",
                skillIcon = Icon("texNarutoCloneIcon", "texNarutoPassiveIcon"),
                activationStateMachineName = "Weapon",
                baseRechargeInterval = 0f,
                baseMaxStock = 1,
                rechargeStock = 0,
                requiredStock = 0,
                stockToConsume = 0,
                fullRestockOnAssign = false,
                dontAllowPastMaxStocks = false,
                mustKeyPress = true,
                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false
            });
            cloneDef.hideCooldown = true;
            Skills.AddSkillsToFamily(cloneSlot.skillFamily, new SkillDef[] { cloneDef });
            // The def is handed to NarutoCloneSkillIcon, whose hook is installed in Initialize.
            Components.NarutoCloneSkillIcon.SkillDef = cloneDef;
        }

        private void AddPassiveSkill()
        {
            // The passive slot holds a single def with only its name, tokens and icon set.
            GenericSkill passiveSlot = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, "PassiveSkill", false);
            SkillDef passiveDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "NarutoPassive",
                skillNameToken = NARUTO_PREFIX + "PASSIVE_NAME",
                skillDescriptionToken = NARUTO_PREFIX + "PASSIVE_DESCRIPTION",
                skillIcon = Icon("texNarutoPassiveIcon", "texPassiveIcon")
            });
            Skills.AddSkillsToFamily(passiveSlot.skillFamily, new SkillDef[] { passiveDef });
        }

        private void AddPrimarySkills()
        {
            GenericSkill slashSlot = Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Primary);
            // Built as NarutoComboSkillDef, a SteppedSkillDef type, running SlashCombo on the
            // Weapon machine.
            SteppedSkillDef slashBase = Skills.CreateSkillDef<NarutoComboSkillDef>(new SkillDefInfo(
               "NarutoSlash",
               NARUTO_PREFIX + "PRIMARY_SLASH_NAME",
               NARUTO_PREFIX + "PRIMARY_SLASH_DESCRIPTION",
               Icon("texNarutoPrimaryIcon", "texPrimaryIcon"),
               new SerializableEntityStateType(typeof(SlashCombo)),
               "Weapon", true));
            // The combo cycles through four steps; a pause longer than the 0.5-second grace period
            // sends it back to the first step.
            slashBase.stepCount = 4;
            slashBase.stepGraceDuration = 0.5f;

            Skills.AddPrimarySkills(bodyPrefab, new SkillDef[] { slashBase });
        }

        private void AddSecondarySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Secondary);
            // Chakra cost is set through resourceCost after creation, and the local is then copied
            // into the static field for live tuning.
            ResourceSkillDef rasenganDef = Skills.CreateSkillDef<ResourceSkillDef>(new SkillDefInfo
            {
                skillName = "NarutoRasengan",
                skillNameToken = NARUTO_PREFIX + "SECONDARY_RASENGAN_NAME",
                skillDescriptionToken = NARUTO_PREFIX + "SECONDARY_RASENGAN_DESCRIPTION",
                skillIcon = Icon("texNarutoSecondaryIcon", "texSecondaryIcon"),
                activationState = new SerializableEntityStateType(typeof(RasenganCharge)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = NarutoTuning.RasenganCooldown.Value,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false
            });
            rasenganDef.resourceCost = NarutoTuning.RasenganCost.Value;
            NarutoMod.Survivors.Naruto.NarutoSurvivor.rasenganDef = rasenganDef;

            Skills.AddSecondarySkills(bodyPrefab, new SkillDef[] { rasenganDef });
        }

        private void AddUtilitySkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Utility);
            // Substitution runs on Weapon2, apart from the slash and rasengan on Weapon.
            SkillDef substitutionDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "NarutoSubstitution",
                skillNameToken = NARUTO_PREFIX + "UTILITY_SUBSTITUTION_NAME",
                skillDescriptionToken = NARUTO_PREFIX + "UTILITY_SUBSTITUTION_DESCRIPTION",
                skillIcon = Icon("texNarutoSubstitutionIcon", "texUtilityIcon"),
                activationState = new SerializableEntityStateType(typeof(SubstitutionSign)),
                activationStateMachineName = "Weapon2",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = NarutoTuning.SubCooldown.Value,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false
            });
            NarutoMod.Survivors.Naruto.NarutoSurvivor.substitutionDef = substitutionDef;
            // dodge roll; its chakra cost is tunable
            ResourceSkillDef dodgeDef = Skills.CreateSkillDef<ResourceSkillDef>(new SkillDefInfo
            {
                skillName = "NarutoDodgeFlip",
                skillNameToken = NARUTO_PREFIX + "UTILITY_DODGE_NAME",
                skillDescriptionToken = NARUTO_PREFIX + "UTILITY_DODGE_DESCRIPTION",
                skillIcon = Icon("texNarutoDodgeIcon", "texUtilityIcon"),
                activationState = new SerializableEntityStateType(typeof(NarutoDodge)),
                activationStateMachineName = "Body",
                interruptPriority = InterruptPriority.PrioritySkill,
                baseRechargeInterval = NarutoTuning.DodgeRecharge.Value,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
                isCombatSkill = false,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false,
                forceSprintDuringState = false
            });
            // The dodge runs on the Body machine rather than a weapon one, with PrioritySkill as
            // its interrupt priority, and carries its own tunable chakra cost.
            dodgeDef.resourceCost = NarutoTuning.DodgeChakraCost.Value;
            NarutoMod.Survivors.Naruto.NarutoSurvivor.dodgeDef = dodgeDef;
            // Both utility defs share one family, dodge listed first, so a loadout holds one of
            // them in this slot.
            Skills.AddUtilitySkills(bodyPrefab, new SkillDef[] { dodgeDef, substitutionDef });
        }

        private void AddSpecialSkills()
        {
            Skills.CreateGenericSkillWithSkillFamily(bodyPrefab, SkillSlot.Special);

            // Three special defs share one family, in this order: rasenshuriken, explosive kunai,
            // kunai throw.
            ResourceSkillDef rasenshurikenDef = Skills.CreateSkillDef<ResourceSkillDef>(new SkillDefInfo
            {
                skillName = "NarutoRasenshuriken",
                skillNameToken = NARUTO_PREFIX + "SPECIAL_RASENSHURIKEN_NAME",
                skillDescriptionToken = NARUTO_PREFIX + "SPECIAL_RASENSHURIKEN_DESCRIPTION",
                skillIcon = Icon("texNarutoRasenshurikenIcon", "texSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(RasenshurikenCharge)),
                activationStateMachineName = "Weapon",
                interruptPriority = InterruptPriority.Skill,
                baseRechargeInterval = NarutoTuning.RasenshurikenCooldown.Value,
                baseMaxStock = 1,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                mustKeyPress = true,
                isCombatSkill = true,
                canceledFromSprinting = false,
                cancelSprintingOnActivation = false
            });
            rasenshurikenDef.resourceCost = NarutoTuning.RasenshurikenCost.Value;
            NarutoMod.Survivors.Naruto.NarutoSurvivor.rasenshurikenDef = rasenshurikenDef;

            // Only a few fields are set, and any field left out keeps SkillDefInfo's default;
            // mustKeyPress is false, so holding the key throws again each time the cooldown ends.
            SkillDef kunaiDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "NarutoExplosiveKunai",
                skillNameToken = NARUTO_PREFIX + "SPECIAL_KUNAI_NAME",
                skillDescriptionToken = NARUTO_PREFIX + "SPECIAL_KUNAI_DESCRIPTION",
                skillIcon = Icon("texNarutoExplosiveKunaiIcon", "texSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(ThrowBomb)),
                activationStateMachineName = "Weapon2",
                interruptPriority = InterruptPriority.Skill,
                baseMaxStock = 1,
                baseRechargeInterval = NarutoTuning.KunaiCooldown.Value,
                isCombatSkill = true,
                mustKeyPress = false
            });
            NarutoMod.Survivors.Naruto.NarutoSurvivor.kunaiDef = kunaiDef;

            // Banks ThrowCharges stocks: each press spends one and one returns per ThrowCooldown.
            SkillDef throwKunaiDef = Skills.CreateSkillDef(new SkillDefInfo
            {
                skillName = "NarutoKunai",
                skillNameToken = NARUTO_PREFIX + "SPECIAL_THROWKUNAI_NAME",
                skillDescriptionToken = NARUTO_PREFIX + "SPECIAL_THROWKUNAI_DESCRIPTION",
                skillIcon = Icon("texNarutoKunaiIcon", "texSpecialIcon"),
                activationState = new SerializableEntityStateType(typeof(ThrowKunai)),
                activationStateMachineName = "Weapon2",
                interruptPriority = InterruptPriority.Any,
                baseMaxStock = NarutoTuning.ThrowCharges.Value,
                rechargeStock = 1,
                requiredStock = 1,
                stockToConsume = 1,
                baseRechargeInterval = NarutoTuning.ThrowCooldown.Value,
                isCombatSkill = true,
                mustKeyPress = true
            });
            NarutoMod.Survivors.Naruto.NarutoSurvivor.throwKunaiDef = throwKunaiDef;

            Skills.AddSpecialSkills(bodyPrefab, new SkillDef[] { rasenshurikenDef, kunaiDef, throwKunaiDef });
        }
        #endregion skills

        //called in SurvivorBase.Initialize()
        public override void InitializeSkins()
        {
            // Every skin built here shares the model's baseRendererInfos; skins differ only in
            // which wearable objects they switch on.
            var skinController = prefabCharacterModel.gameObject.AddComponent<ModelSkinController>();
            ChildLocator childLocator = prefabCharacterModel.GetComponent<ChildLocator>();

            CharacterModel.RendererInfo[] defaultRendererinfos = prefabCharacterModel.baseRendererInfos;

            //the creation of the default skin, using the default renderers
            List<SkinDef> skinDefs = new List<SkinDef>();
            SkinDef defaultSkin = Skins.CreateSkinDef("DEFAULT_SKIN",
                assetBundle.LoadAsset<Sprite>("texMainSkin"),
                defaultRendererinfos,
                prefabCharacterModel.gameObject);

            skinDefs.Add(defaultSkin);

            // each skin switches on its own wearable meshes and switches off every other one
            List<GameObject> wearableObjects = new List<GameObject>();
            // Local function that reads wearableObjects at call time, so it has to run only after
            // the loop below fills the list; called earlier it would return an empty array.
            SkinDefParams.GameObjectActivation[] Activations(int skin)
            {
                List<SkinDefParams.GameObjectActivation> list = new List<SkinDefParams.GameObjectActivation>();
                // Each wearable gets an entry whether on or off; for example, an object whose
                // SkinOf is 2 is active only in the skin built for index 2.
                foreach (GameObject wo in wearableObjects)
                    list.Add(new SkinDefParams.GameObjectActivation { gameObject = wo,
                        shouldActivate = Components.NarutoFormVisuals.SkinOf(wo.name) == skin });
                return list.ToArray();
            }

            // Wearables are found by renderer name prefix, and null renderers are skipped.
            foreach (CharacterModel.RendererInfo rendererInfo in defaultRendererinfos)
            {
                if (!rendererInfo.renderer) continue;
                // every wearable mesh part
                if (rendererInfo.renderer.name.StartsWith("meshNarutoBody") ||
                    rendererInfo.renderer.name.StartsWith("meshNarutoDecal"))
                    wearableObjects.Add(rendererInfo.renderer.gameObject);
            }

            // The default skin is index 0, so it shows only the wearables that SkinOf maps to 0.
            defaultSkin.skinDefParams.gameObjectActivations = Activations(0);

            // skinNames and skinIcons are indexed by the same skin number as
            // NarutoFormVisuals.SkinSuffix; entry 0 is null because the default skin is built
            // above, and the arrays need an entry for every index the loop reaches.
            string[] skinNames = { null, NARUTO_PREFIX + "SKIN_DMG_NAME", NARUTO_PREFIX + "SKIN_WRAP_NAME", NARUTO_PREFIX + "SKIN_SAGE_NAME" };
            string[] skinIcons = { null, "texSkinDmg", "texSkinWrap", "texSkinSage" };
            for (int i = 1; i < Components.NarutoFormVisuals.SkinSuffix.Length; i++)
            {
                bool any = false;
                foreach (GameObject wo in wearableObjects) if (Components.NarutoFormVisuals.SkinOf(wo.name) == i) { any = true; break; }
                // Skins whose suffix has no matching wearable are left out of the skin list.
                if (!any) continue;   // a suffix with no wearables gets no empty skin
                // A missing skin icon falls back to texMainSkin.
                SkinDef look = Skins.CreateSkinDef(skinNames[i],
                    assetBundle.LoadAsset<Sprite>(skinIcons[i]) ?? assetBundle.LoadAsset<Sprite>("texMainSkin"),
                    defaultRendererinfos,
                    prefabCharacterModel.gameObject);
                look.skinDefParams.gameObjectActivations = Activations(i);
                skinDefs.Add(look);
            }

            // The default skin, created with texMainSkin, switches to texSkinBase when the bundle
            // has it.
            Sprite baseIcon = assetBundle.LoadAsset<Sprite>("texSkinBase");
            if (baseIcon) defaultSkin.icon = baseIcon;

            // Skins are listed default first, then in suffix order with empty suffixes skipped, so
            // a skin's position in this array need not equal its suffix number.
            skinController.skins = skinDefs.ToArray();

            // Each physics helper is added only if the model lacks it, so one already on the model
            // prefab is kept and none is added twice.
            if (!prefabCharacterModel.GetComponent<Components.NarutoSpringBones>())
                prefabCharacterModel.gameObject.AddComponent<Components.NarutoSpringBones>();
            if (!prefabCharacterModel.GetComponent<Components.NarutoCloakPhysics>())
                prefabCharacterModel.gameObject.AddComponent<Components.NarutoCloakPhysics>();
            if (!prefabCharacterModel.GetComponent<Components.NarutoClothPusher>())
                prefabCharacterModel.gameObject.AddComponent<Components.NarutoClothPusher>();
            // the lobby display model gets the same treatment
            CharacterModel displayModel = displayPrefab ? displayPrefab.GetComponentInChildren<CharacterModel>() : null;
            // The display model, found among the display prefab's children, gets the same SkinDefs
            // only when it has no skin controller yet; one that already has a controller keeps its
            // own skins.
            if (displayModel && !displayModel.GetComponent<ModelSkinController>())
                displayModel.gameObject.AddComponent<ModelSkinController>().skins = skinDefs.ToArray();
            if (displayModel && !displayModel.GetComponent<Components.NarutoSpringBones>())
                displayModel.gameObject.AddComponent<Components.NarutoSpringBones>();
            if (displayModel && !displayModel.GetComponent<Components.NarutoCloakPhysics>())
                displayModel.gameObject.AddComponent<Components.NarutoCloakPhysics>();
            if (displayModel && !displayModel.GetComponent<Components.NarutoClothPusher>())
                displayModel.gameObject.AddComponent<Components.NarutoClothPusher>();
        }

        //Creates a prefab that can be used to spawn an ai for your character
        public override void InitializeCharacterMaster()
        {
            // The AI master is built by NarutoAI from the finished body under masterName.
            NarutoAI.Init(bodyPrefab, masterName);
        }

        private void AddHooks()
        {
            R2API.RecalculateStatsAPI.GetStatCoefficients += RecalculateStatsAPI_GetStatCoefficients;
        }

        //a simple stat hooking example
        private void RecalculateStatsAPI_GetStatCoefficients(CharacterBody sender, R2API.RecalculateStatsAPI.StatHookEventArgs args)
        {
            // The hook runs for every body whose stats are recalculated, not only this survivor,
            // so any body holding armorBuff gets the bonus.
            if (sender.HasBuff(NarutoBuffs.armorBuff))
            {
                // Flat 300 armor; under the game's armor rule, damage taken is scaled by 100 /
                // (100 + armor), so 300 armor leaves 100 / 400, a quarter of incoming damage.
                args.armorAdd += 300;
            }
        }
    }
}
