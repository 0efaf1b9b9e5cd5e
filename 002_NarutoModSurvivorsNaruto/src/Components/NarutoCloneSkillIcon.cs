/*
 * The HUD button for the shadow clone slot: a copy of the fourth stock skill icon pointed at the
 * body's "ShadowClone" skill, with the summon key as its label. It sits one step left of the form
 * skill button (or in that button's place while no form is up); the resource row makes room for
 * both.
 */
using RoR2;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace NarutoMod.Survivors.Naruto.Components
{
    public class NarutoCloneSkillIcon : MonoBehaviour
    {
        HUD hud;
        GameObject icon;
        SkillIcon skillIcon;
        Component keyText;
        string shownKey;
        public static SkillDef SkillDef;
        static RectTransform Shown;

        internal static void InstallHooks()
        {
            On.RoR2.UI.HUD.Awake += (orig, self) =>
            {
                orig(self);
                self.gameObject.AddComponent<NarutoCloneSkillIcon>().hud = self;
            };
            SurvivorFramework.UI.ResourceHud.extraSkillIcon = () => Shown;
        }

        /// <summary>A short label for a key in tooltips and on the button: M1 for Mouse0, 1 for Alpha1, LShift for LeftShift.</summary>
        public static string KeyLabel(KeyCode key)
        {
            string s = key.ToString();
            if (s.StartsWith("Mouse")) return "M" + (key - KeyCode.Mouse0 + 1);
            if (s.StartsWith("Alpha")) return s.Substring(5);
            if (s.StartsWith("Left")) return "L" + s.Substring(4);
            if (s.StartsWith("Right")) return "R" + s.Substring(5);
            return s;
        }

        void Update()
        {
            if (!hud) return;
            var body = hud.targetBodyObject ? hud.targetBodyObject.GetComponent<CharacterBody>() : null;
            GenericSkill skill = null;
            if (body && SkillDef)
                foreach (var g in body.GetComponents<GenericSkill>())
                    if (g.skillDef == SkillDef) skill = g;
            if (skill && !icon && hud.skillIcons != null && hud.skillIcons.Length >= 4 && hud.skillIcons[3])
            {
                var src = hud.skillIcons[3];
                icon = Instantiate(src.gameObject, src.transform.parent);
                icon.name = "NarutoCloneSkillIcon";
                skillIcon = icon.GetComponent<SkillIcon>();
                (icon.GetComponent<LayoutElement>() ?? icon.AddComponent<LayoutElement>()).ignoreLayout = true;
                keyText = NarutoFormSkillIcon.TakeKeyLabel(icon);
            }
            if (!icon) return;
            if (icon.activeSelf != (bool)skill) icon.SetActive(skill);
            if (!skill) return;
            if (skillIcon)
            {
                skillIcon.targetSkill = skill;
                skillIcon.targetSkillSlot = SkillSlot.None;
            }
            string key = KeyLabel(NarutoTuning.InputCloneSummon.Value.MainKey);
            if (keyText && key != shownKey) { shownKey = key; NarutoFormSkillIcon.WriteText(keyText, key); }
            // One layout step left of the form button when it shows, else in its place.
            var first = (RectTransform)hud.skillIcons[0].transform;
            var step = ((RectTransform)hud.skillIcons[1].transform).localPosition - first.localPosition;
            var me = (RectTransform)icon.transform;
            me.anchorMin = first.anchorMin; me.anchorMax = first.anchorMax; me.pivot = first.pivot; me.sizeDelta = first.sizeDelta;
            me.localPosition = first.localPosition - step * (NarutoFormSkillIcon.Shown ? 2f : 1f);
        }

        void LateUpdate() { Shown = icon && icon.activeInHierarchy ? (RectTransform)icon.transform : null; }

        void OnDestroy() { if (icon) Destroy(icon); }
    }
}
