/*
 * Gives each form a hotkey technique with a chakra cost, a cooldown and an entity state. The form
 * comes from FormController, or while the Kurama avatar is active, from the avatar's slot 6 or 7.
 * Update runs only for the player-controlled body with authority and checks the key, cooldown,
 * life, chakra locks and the weapon machine's state. It then spends chakra and puts the technique
 * state on the "Weapon" machine. The ability stays active until that machine leaves an
 * IFormTechnique state, and only then does the cooldown start. DriveSkill mirrors this on a
 * GenericSkill named "FormTechnique", and Status supplies the HUD text.
 */
using System;
using System.Linq;
using BepInEx;
using EntityStates;
using On.RoR2.Skills;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoMod.Survivors.Naruto.Components
{
    public class NarutoFormAbility : MonoBehaviour
    {
        /// <summary>
        /// While this is null, DriveSkill and RefreshCooldowns do nothing; only entries up to 5 are
        /// shown on the icon.
        /// </summary>
        public static RoR2.Skills.SkillDef[] SkillDefs;   // index = technique id; 0 unused
        public const string SkillName = "FormTechnique";
        public GenericSkill Skill => skill;
        GenericSkill skill;
        /// <summary>
        /// These slots apply only while the Kurama avatar is active, and they are shown with the
        /// defs of slots 4 and 5.
        /// </summary>
        public const int AvatarTbb = 6, AvatarYinYang = 7;
        /// <summary>
        /// Indexed by slot; its length of 8 sets the upper bound of valid slots in Status and
        /// Update.
        /// </summary>
        public static readonly string[] Names = {
            "", "Nine-Tails Rasengan", "Super Big Ball Rasengan", "Tailed Beast Ball",
            "Tailed Beast Ball", "Super Tailed Beast Rasenshuriken",
            "Tailed Beast Bomb Barrage", "Yin-Yang Rasenshuriken" };

        CharacterBody body;
        SurvivorFramework.Forms.FormController forms;
        NarutoChakraController ctl;
        EntityStateMachine weapon;
        /// <summary>
        /// Remaining seconds per slot; index 0 is unused.
        /// </summary>
        readonly float[] cooldown = new float[8];
        bool active;
        /// <summary>
        /// Remembers the slot that started the technique, so its cooldown is charged even if the
        /// form changes meanwhile.
        /// </summary>
        int activeForm;
        public bool KeyHeld { get; private set; }
        /// <summary>
        /// Seconds left to show the chakra warning in red after a denied press.
        /// </summary>
        float denyFlash;

        public static NarutoFormAbility Of(GameObject o) { return o ? o.GetComponent<NarutoFormAbility>() : null; }
        /// <summary>
        /// Ids outside 1 to 7 cost nothing and have no cooldown.
        /// </summary>
        public static float Cost(int f) {
            switch (f) {
                case 1: return NarutoTuning.NtRasenganCost.Value; case 2: return NarutoTuning.SageRasenganCost.Value;
                case 3: return NarutoTuning.TbbRasenganCost.Value; case 4: return NarutoTuning.TbbCost.Value;
                case 5: return NarutoTuning.SpBarrageCost.Value;
                case 6: return NarutoTuning.AvatarBarrageCost.Value; case 7: return NarutoTuning.AvatarYinYangCost.Value;
                default: return 0f; }
        }
        public static float Cooldown(int f) {
            switch (f) {
                case 1: return NarutoTuning.NtRasenganCooldown.Value; case 2: return NarutoTuning.SageRasenganCooldown.Value;
                case 3: return NarutoTuning.TbbRasenganCooldown.Value; case 4: return NarutoTuning.TbbCooldown.Value;
                case 5: return NarutoTuning.SpBarrageCooldown.Value;
                case 6: return NarutoTuning.AvatarBarrageCooldown.Value; case 7: return NarutoTuning.AvatarYinYangCooldown.Value;
                default: return 0f; }
        }

        /// <summary>
        /// A new state instance is made for each use; ids outside 1 to 7 give null.
        /// </summary>
        static EntityStates.EntityState Make(int f) {
            switch (f) {
                case 1: return new NarutoMod.Survivors.Naruto.SkillStates.NineTailsRasenganCharge();
                case 2: return new NarutoMod.Survivors.Naruto.SkillStates.SageDualRasenganCharge();
                case 3: return new NarutoMod.Survivors.Naruto.SkillStates.TailedBeastRasenganCharge();
                case 4: return new NarutoMod.Survivors.Naruto.SkillStates.TailedBeastBombCharge();
                case 5: return new NarutoMod.Survivors.Naruto.SkillStates.SixPathsBarrage();
                case 6: return new NarutoMod.Survivors.Naruto.SkillStates.KuramaBombBarrage();
                case 7: return new NarutoMod.Survivors.Naruto.SkillStates.KuramaYinYangRasenshuriken();
                default: return null; }
        }

        void Start() {
            body = GetComponent<CharacterBody>();
            forms = GetComponent<SurvivorFramework.Forms.FormController>();
            ctl = GetComponent<NarutoChakraController>();
            // If the body has no machine with this name, Update never starts a technique.
            weapon = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
            foreach (var gs in GetComponents<GenericSkill>()) {
                if (gs.skillName == SkillName) skill = gs;
            }
            // Removed again in OnDestroy so the static event holds no destroyed component.
            NarutoTuning.Changed += RefreshCooldowns;
            RefreshCooldowns();
        }
        // The local player's status line shows in the framework's resource row.
        internal static void InstallHooks() {
            SurvivorFramework.UI.ResourceHud.statusLine = go => {
                var ability = go ? go.GetComponent<NarutoFormAbility>() : null;
                return ability ? ability.Status() : null;
            };
        }
        void OnDestroy() { NarutoTuning.Changed -= RefreshCooldowns; }

        /// <summary>
        /// Looked up once; if the method is not found this is null and the call below is skipped.
        /// </summary>
        static readonly System.Reflection.MethodInfo recalc = typeof(GenericSkill).GetMethod(
            "RecalculateFinalRechargeInterval", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);
        void RefreshCooldowns() {
            if (SkillDefs == null) return;
            // The loop stops at 5, so slots 6 and 7 never overwrite the defs they borrow.
            for (int i = 1; i < SkillDefs.Length && i < 6; i++) // slot 6 reuses def 4
                if (SkillDefs[i]) SkillDefs[i].baseRechargeInterval = Cooldown(i);
            // Apply live values instead of waiting for the skill to be re-learned.
            if (skill) {
                // Any exception from the reflective call is discarded.
                try { recalc?.Invoke(skill, null); } catch { }
            }
        }

        /// <summary>
        /// Starts at -1 so the first DriveSkill call always sets the base skill.
        /// </summary>
        int shownForm = -1;
        /// Reflect the active technique's cooldown on the icon: one charge, with whatever
        /// recharge time remains filling in instead of the icon sitting grey.
        void DriveSkill() {
            if (!skill || SkillDefs == null) return;
            int slot = Mathf.Clamp(Slot, 0, 7);
            int display = slot == AvatarYinYang ? 5
                        : slot == AvatarTbb ? 4 : slot;
            if (slot != shownForm && SkillDefs[display]) {
                shownForm = slot;
                skill.SetBaseSkill(SkillDefs[display]);
                RefreshCooldowns();
            }
            // With no technique for the current form, the icon shows one charge.
            if (slot <= 0) { skill.stock = 1; return; }
            float ours = Mathf.Max(0.01f, Cooldown(slot));
            float theirs = Mathf.Max(0.01f, Cooldown(display));
            float remaining = active ? ours : cooldown[slot];
            bool ready = !active && remaining <= 0f;
            skill.stock = ready ? 1 : 0;
            // For example, ours=10, theirs=8 and remaining=4 gives (10-4)/10·8 = 4.8 of 8 filled.
            // While the technique is active, remaining equals ours and the fill is 0.
            skill.rechargeStopwatch = ready ? 0f : Mathf.Clamp((ours - remaining) / ours * theirs, 0f, theirs);
        }

        int Form => forms ? forms.ActiveForm : 0;
        int Slot { get {
            var k = NarutoKuramaAvatar.Of(gameObject);
            // Avatar version 5 maps to the yin-yang slot; any other version maps to the bomb
            // barrage slot.
            return k && k.Active ? (k.Version == 5 ? AvatarYinYang : AvatarTbb) : Form;
        } }
        string Status() {
            // Returns null on bodies without authority, so only the owner's HUD shows the line.
            if (!body || !body.hasEffectiveAuthority) return null;
            int f = Slot;
            if (f <= 0 || f >= Names.Length) return null;   // framework's power row owns non-jutsu modes
            string key = NarutoTuning.InputFormAbility.Value.MainKey.ToString();
            string state;
            if (active) state = "<color=#ffd75e>active</color>";
            else if (cooldown[f] > 0f) state = string.Format("<color=#9aa0aa>{0:0.0}s</color>", cooldown[f]);
            else if (ctl && ctl.chakra && ctl.chakra.current < Cost(f))
                state = string.Format("<color={0}>needs {1:0} chakra</color>", denyFlash > 0f ? "#ff6050" : "#7fa7d9", Cost(f));
            else state = "<color=#8dff8d>ready</color>";
            return "[" + key + "] " + Names[f] + "  " + state;
        }

        bool LocalKey(bool down) {
            var lu = LocalUserManager.GetFirstLocalUser();
            // Input is ignored while UI is focused or the game is paused. It is also ignored when
            // the first local user's cached body is a different body; a null cached body does not
            // block it.
            if (lu == null || lu.isUIFocused || lu.cachedBody && lu.cachedBody != body || PauseManager.isPaused)
                return false;
            return down ? Input.GetKeyDown(NarutoTuning.InputFormAbility.Value.MainKey)
                        : Input.GetKey(NarutoTuning.InputFormAbility.Value.MainKey);
        }

        void Update() {
            // Non-player or non-authoritative bodies never report the key as held.
            if (!body || !body.hasEffectiveAuthority || !body.isPlayerControlled) { KeyHeld = false; return; }
            float dt = UnityEngine.Time.deltaTime;
            DriveSkill();
            denyFlash = Mathf.Max(0f, denyFlash - dt);
            KeyHeld = LocalKey(false);
            if (active) {
                // The cooldown begins only when the weapon machine leaves the technique state, so
                // it counts from the technique's end and not from the press.
                if (!weapon || !(weapon.state is NarutoMod.Survivors.Naruto.SkillStates.IFormTechnique)) {
                    active = false;
                    cooldown[activeForm] = Cooldown(activeForm);
                }
                return;                 // one technique at a time
            }
            // Cooldowns tick only while nothing is active, because the active branch returns
            // above.
            for (int i = 1; i < cooldown.Length; i++) cooldown[i] = Mathf.Max(0f, cooldown[i] - dt);
            if (!LocalKey(true)) return;
            int form = Slot;
            if (form <= 0 || form >= Names.Length || !weapon || cooldown[form] > 0f) return;
            if (!body.healthComponent || !body.healthComponent.alive) return;
            if (ctl) {
                if (ctl.skillLock > 0 || ctl.isCharging) return;
            }
            // Only fire from the weapon machine's main state.
            if (weapon.state == null || weapon.state.GetType() != weapon.mainStateType.stateType) return;
            // A body without a chakra controller casts for free; a failed spend triggers the
            // warning instead.
            if (ctl && ctl.chakra && !ctl.chakra.TrySpend(Cost(form))) {
                // Say why instead of swallowing the press silently.
                denyFlash = 0.6f;
                RoR2.Util.PlaySound("Play_UI_insufficient_funds", gameObject);
                return;
            }
            var state = Make(form);
            if (state == null) return;
            var disguise = GetComponent<NarutoDisguise>();
            // Any disguise is broken before the technique state is queued.
            if (disguise) disguise.BreakForAttack();
            weapon.SetNextState(state);
            // Marking the ability active blocks further presses until the weapon machine leaves
            // the technique.
            active = true;
            activeForm = form;
        }
    }
}
