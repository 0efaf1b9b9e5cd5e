using System.Reflection;
using EntityStates;
using RoR2;
using RoR2.Skills;
using SurvivorFramework.Forms;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.Components
{
    /// <summary>
    /// One extra skill slot ("FormTechnique") that fires the signature technique of the active
    /// form. Its icon, chakra cost and cooldown swap with the form. The slot's stock and recharge
    /// display follow this component's per-form cooldowns.
    /// </summary>
    public class NarutoFormAbility : MonoBehaviour
    {
        public const string SkillName = "FormTechnique";

        // Indexed by form; the slot swaps through SetBaseSkill.
        public static SkillDef[] SkillDefs;

        public GenericSkill Skill { get { return skill; } }
        GenericSkill skill;
        CharacterBody body;
        FormController forms;
        NarutoChakraController ctl;
        EntityStateMachine weapon;
        // Invoked by reflection so a changed baseRechargeInterval takes effect on the slot.
        static readonly MethodInfo recalc = typeof(GenericSkill).GetMethod("RecalculateFinalRechargeInterval", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);

        /// <summary>True while the form ability key is held by the local player.</summary>
        public bool KeyHeld { get; private set; }
        int shownForm = -1;
        // Per-form cooldowns, indexed by form.
        readonly float[] cooldown = new float[6];
        bool active;
        int activeForm;
        float denyFlash;

        public static NarutoFormAbility Of(GameObject o) { return o ? o.GetComponent<NarutoFormAbility>() : null; }

        // Form -> cost/cooldown and state ctor; forms and states both index 1..5.
        public static readonly string[] Names = { "", "Nine-Tails Rasengan", "Super Big Ball Rasengan", "Tailed Beast Ball", "Tailed Beast Ball", "Super Tailed Beast Rasenshuriken" };
        public static float Cost(int f) { switch (f) {
            case 1: return NarutoTuning.NtRasenganCost.Value;
            case 2: return NarutoTuning.SageRasenganCost.Value;
            case 3: return NarutoTuning.TbbRasenganCost.Value;
            case 4: return NarutoTuning.TbbCost.Value;
            case 5: return NarutoTuning.SpBarrageCost.Value;
            default: return 0f; } }
        public static float Cooldown(int f) { switch (f) {
            case 1: return NarutoTuning.NtRasenganCooldown.Value;
            case 2: return NarutoTuning.SageRasenganCooldown.Value;
            case 3: return NarutoTuning.TbbRasenganCooldown.Value;
            case 4: return NarutoTuning.TbbCooldown.Value;
            case 5: return NarutoTuning.SpBarrageCooldown.Value;
            default: return 0f; } }
        static EntityState Make(int f)
        {
            switch (f)
            {
                case 1: return new SkillStates.NineTailsRasenganCharge();
                case 2: return new SkillStates.SageDualRasenganCharge();
                case 3: return new SkillStates.TailedBeastRasenganCharge();
                case 4: return new SkillStates.TailedBeastBombCharge();
                case 5: return new SkillStates.SixPathsBarrage();
                default: return null;
            }
        }

        void Start()
        {
            body = GetComponent<CharacterBody>();
            forms = GetComponent<FormController>();
            ctl = GetComponent<NarutoChakraController>();
            weapon = EntityStateMachine.FindByCustomName(gameObject, "Weapon");
            foreach (var g in GetComponents<GenericSkill>())
                if (g.skillName == SkillName) skill = g;
            NarutoTuning.Changed += RefreshCooldowns;
            RefreshCooldowns();
        }
        void OnDestroy() { NarutoTuning.Changed -= RefreshCooldowns; }

        // Pushes the configured cooldowns into the form SkillDefs and refreshes the slot.
        void RefreshCooldowns()
        {
            if (SkillDefs == null) return;
            for (int i = 1; i < SkillDefs.Length && i < 6; i++)
                if (SkillDefs[i]) SkillDefs[i].baseRechargeInterval = Cooldown(i);
            if (skill) try { recalc?.Invoke(skill, null); } catch { }
        }

        void DriveSkill()
        {
            if (!skill || SkillDefs == null) return;
            int form = Mathf.Clamp(Form, 0, 5);
            if (form != shownForm && SkillDefs[form])
            {
                shownForm = form;
                skill.SetBaseSkill(SkillDefs[form]);
                RefreshCooldowns();
            }
            if (form <= 0) { skill.stock = 1; return; }

            // Stock and recharge stopwatch mirror this component's per-form cooldown.
            float interval = Mathf.Max(0.01f, Cooldown(form));
            float wait = active ? interval : cooldown[form];
            bool ready = !active && wait <= 0f;
            skill.stock = ready ? 1 : 0;
            skill.rechargeStopwatch = ready ? 0f : Mathf.Clamp(interval - wait, 0f, interval);
        }

        int Form { get { return forms ? forms.ActiveForm : 0; } }

        // HUD status line for the local player.
        string Status()
        {
            if (!body || !body.hasEffectiveAuthority) return null;
            int form = Form;
            if (form <= 0 || form >= Names.Length) return null;
            string key = NarutoTuning.InputFormAbility.Value.MainKey.ToString();
            string detail;
            if (active) detail = "<color=#ffd75e>active</color>";
            else if (cooldown[form] > 0f) detail = string.Format("<color=#9aa0aa>{0:0.0}s</color>", cooldown[form]);
            else if (ctl && ctl.chakra && ctl.chakra.current < Cost(form))
                detail = string.Format("<color={0}>needs {1:0} chakra</color>", denyFlash > 0f ? "#ff6050" : "#7fa7d9", Cost(form));
            else detail = "<color=#8dff8d>ready</color>";
            return "[" + key + "] " + Names[form] + "  " + detail;
        }

        bool LocalKey(bool down)
        {
            var user = LocalUserManager.GetFirstLocalUser();
            if (user == null || user.isUIFocused || (user.cachedBody && user.cachedBody != body) || PauseManager.isPaused) return false;
            KeyCode k = NarutoTuning.InputFormAbility.Value.MainKey;
            return down ? Input.GetKeyDown(k) : Input.GetKey(k);
        }

        void Update()
        {
            if (!body || !body.hasEffectiveAuthority || !body.isPlayerControlled) { KeyHeld = false; return; }
            float dt = Time.deltaTime;
            DriveSkill();
            denyFlash = Mathf.Max(0f, denyFlash - dt);

            KeyHeld = LocalKey(false);

            // The cooldown starts once the weapon machine has left the form technique.
            if (active)
            {
                if (!weapon || !(weapon.state is SkillStates.IFormTechnique)) { active = false; cooldown[activeForm] = Cooldown(activeForm); }
                return;
            }
            for (int i = 1; i < cooldown.Length; i++) cooldown[i] = Mathf.Max(0f, cooldown[i] - dt);

            if (!LocalKey(true)) return;
            int form = Form;
            if (form <= 0 || form >= Names.Length || !weapon || cooldown[form] > 0f) return;
            if (!body.healthComponent || !body.healthComponent.alive) return;
            // Not while another skill holds the lock or chakra is charging.
            if (ctl && (ctl.skillLock > 0 || ctl.isCharging)) return;
            // Only from the weapon machine's main state.
            if (weapon.state == null || weapon.state.GetType() != weapon.mainStateType.stateType) return;

            // Chakra is spent up front, before the state starts.
            if (ctl && ctl.chakra && !ctl.chakra.TrySpend(Cost(form)))
            {
                denyFlash = 0.6f;
                Util.PlaySound("Play_UI_insufficient_funds", gameObject);
                return;
            }
            var st = Make(form);
            if (st == null) return;
            GetComponent<NarutoDisguise>()?.BreakForAttack();
            weapon.SetNextState(st);
            active = true;
            activeForm = form;
        }
    }
}
