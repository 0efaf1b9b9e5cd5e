using RoR2;
using RoR2.UI;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace NarutoMod.Survivors.Naruto.Components
{
    /// <summary>
    /// A SkillIcon beside the game's own, for the form skill. It targets that skill, so the
    /// cooldown and readiness are the game's. Visible only while a form is up, so the Base HUD is untouched.
    /// </summary>
    public class NarutoFormSkillIcon : MonoBehaviour
    {
        private HUD hud;
        private GameObject icon;
        private SkillIcon skillIcon;
        private Component keyText;
        private string shownKey;

        // Read by ResourceHud; null while the icon is hidden.
        public static RectTransform Shown;

        internal static void InstallHooks()
        {
            On.RoR2.UI.HUD.Awake += (orig, self) =>
            {
                orig(self);
                self.gameObject.AddComponent<NarutoFormSkillIcon>().hud = self;
            };
            SurvivorFramework.UI.ResourceHud.extraSkillIcon = () => Shown;
        }

        private void Build()
        {
            if (hud.skillIcons == null || hud.skillIcons.Length < 4 || !hud.skillIcons[3]) return;
            SkillIcon src = hud.skillIcons[3];
            icon = Instantiate(src.gameObject, src.transform.parent, false);
            icon.name = "NarutoFormSkillIcon";
            skillIcon = icon.GetComponent<SkillIcon>();

            // Out of HorizontalLayoutGroup's reach, so Place can put it where it chooses.
            LayoutElement le = icon.GetComponent<LayoutElement>() ?? icon.AddComponent<LayoutElement>();
            le.ignoreLayout = true;

            // The binding display would overwrite our key label, so strip it and keep
            // the label to write the key ourselves.
            foreach (var c in icon.GetComponentsInChildren<Component>(true))
            {
                if (!c || c.GetType().Name != "InputBindingDisplayController") continue;
                var go = c.gameObject;
                Object.DestroyImmediate(c);
                foreach (var tmp in go.GetComponents<Component>())
                    if (tmp && tmp.GetType().GetProperty("text") != null && tmp.GetType().Name.Contains("TextMeshPro"))
                    { keyText = tmp; break; }
            }
            icon.SetActive(false);
        }

        private void SetKeyText(string k)
        {
            if (!keyText || k == shownKey) return;
            shownKey = k;
            try { keyText.GetType().GetProperty("text").SetValue(keyText, k); } catch { }
        }

        private void Update()
        {
            if (!hud) return;   // under Object == , not ?: — hud is a Unity ref
            GameObject body = hud.targetBodyObject;
            NarutoFormAbility ab = body ? body.GetComponent<NarutoFormAbility>() : null;
            SurvivorFramework.Forms.FormController fc = body ? body.GetComponent<SurvivorFramework.Forms.FormController>() : null;

            bool show = ab && ab.Skill && fc && fc.ActiveForm > 0;
            if (show && !icon) Build();
            if (!icon) return;

            if (icon.activeSelf != show) icon.SetActive(show);
            if (!show) return;

            if (skillIcon)
            {
                skillIcon.targetSkill = ab.Skill;
                skillIcon.targetSkillSlot = SkillSlot.None;
                skillIcon.playerCharacterMasterController = hud.skillIcons[3]
                    ? hud.skillIcons[3].playerCharacterMasterController : null;
            }
            SetKeyText(NarutoTuning.InputFormAbility.Value.MainKey.ToString());

            Place();
        }

        // One slot before the first skill icon in the row. Read per frame since the row can move.
        private void Place()
        {
            RectTransform baseIcon = hud.skillIcons[0] ? (RectTransform)hud.skillIcons[0].transform : null;
            RectTransform special = hud.skillIcons[1] ? (RectTransform)hud.skillIcons[1].transform : null;
            if (!baseIcon || !special) return;

            RectTransform rt = (RectTransform)icon.transform;
            rt.anchorMin = baseIcon.anchorMin;
            rt.anchorMax = baseIcon.anchorMax;
            rt.pivot = baseIcon.pivot;
            rt.sizeDelta = baseIcon.sizeDelta;
            rt.localScale = baseIcon.localScale;
            rt.localRotation = baseIcon.localRotation;
            rt.localPosition = baseIcon.localPosition - (special.localPosition - baseIcon.localPosition);
        }

        private void LateUpdate()
        {
            Shown = icon && icon.activeInHierarchy ? (RectTransform)icon.transform : null;
        }

        private void OnDestroy() { if (icon) Destroy(icon); }
    }
}
