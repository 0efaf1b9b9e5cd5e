/*
 * Adds an extra skill button to every HUD, shown only while the targeted body has a form active
 * and a NarutoFormAbility with a skill. InstallHooks attaches the component on HUD.Awake and gives
 * the shared resource row a getter for Shown. Update lazily clones the fourth stock skill icon,
 * points it at the ability's skill, rewrites its key label and positions it. LateUpdate then
 * publishes the clone through Shown, or null while it is hidden.
 */
using System.Reflection;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;

namespace NarutoMod.Survivors.Naruto.Components
{
    /// <summary>The Release Chakra button for the mod's shared resource row: cooldown + tooltip come straight off the skill,
    /// the key hint is rewritten to the player's current bind.</summary>
    public class NarutoFormSkillIcon : MonoBehaviour
    {
        HUD hud;
        GameObject icon;
        SkillIcon skillIcon;
        Component keyText;
        string shownKey;
        public static RectTransform Shown; // null while unshown: the shared row then just skips its slot

        internal static void InstallHooks()
        {
            // Each HUD gets its own instance, bound to that HUD.
            On.RoR2.UI.HUD.Awake += (orig, self) =>
            {
                orig(self);
                self.gameObject.AddComponent<NarutoFormSkillIcon>().hud = self;
            };
            // The lambda reads Shown each time it is invoked, so the row sees the value from the
            // latest LateUpdate.
            SurvivorFramework.UI.ResourceHud.extraSkillIcon = () => Shown;
        }

        /// <summary>Clone the stock SkillIcon, minus the stock binding display. Built lazily when first shown.</summary>
        void Build()
        {
            // The fourth stock icon is needed as the copy source; until it exists, icon stays null
            // and Update retries every frame.
            if (hud.skillIcons == null || hud.skillIcons.Length < 4 || !hud.skillIcons[3]) return;
            var src = hud.skillIcons[3];
            icon = Instantiate(src.gameObject, src.transform.parent);
            icon.name = "NarutoFormSkillIcon";
            skillIcon = icon.GetComponent<SkillIcon>();
            var le = icon.GetComponent<LayoutElement>() ?? icon.AddComponent<LayoutElement>();
            le.ignoreLayout = true; // we place it over the bar ourselves

            keyText = TakeKeyLabel(icon);
            // Stays hidden until Update decides to show it.
            icon.SetActive(false);
        }

        /// <summary>Strips a copied icon's stock binding display and returns the key label it drove.</summary>
        internal static Component TakeKeyLabel(GameObject icon)
        {
            Component keyText = null;
            // Components are matched by type name; the binding controller is destroyed, and the
            // TextMeshPro label on its object is kept for SetKeyText.
            foreach (var c in icon.GetComponentsInChildren<Component>(true))
                if (c && c.GetType().Name == "InputBindingDisplayController")
                {
                    var host = c.gameObject;
                    UnityEngine.Object.DestroyImmediate(c);
                    foreach (var txt in host.GetComponents<Component>())
                        if (txt && txt.GetType().GetProperty("text") != null && txt.GetType().Name.Contains("TextMeshPro")) { keyText = txt; break; }
                }
            return keyText;
        }

        /// <summary>Show the bound key in the cloned key label, set through reflection.</summary>
        void SetKeyText(string k)
        {
            // Skips the reflection call when the key is unchanged; a failing set is swallowed.
            if (!keyText || k == shownKey) return;
            shownKey = k;
            WriteText(keyText, k);
        }

        internal static void WriteText(Component label, string k)
        {
            try { label.GetType().GetProperty("text").SetValue(label, k); } catch { }
        }

        void Update()
        {
            if (!hud) return;
            var body = hud.targetBodyObject;
            var ability = body ? body.GetComponent<NarutoFormAbility>() : null;
            var forms = body ? body.GetComponent<SurvivorFramework.Forms.FormController>() : null;
            // Only while transformed.
            bool show = ability && ability.Skill && forms && forms.ActiveForm > 0;
            if (show && !icon) Build();
            if (!icon) return;
            if (icon.activeSelf != show) icon.SetActive(show);
            if (!show) return;

            if (skillIcon)
            {
                skillIcon.targetSkill = ability.Skill;
                // The skill is assigned directly every frame, with no body slot attached.
                skillIcon.targetSkillSlot = RoR2.SkillSlot.None;
                skillIcon.playerCharacterMasterController = hud.skillIcons[3] ? hud.skillIcons[3].playerCharacterMasterController : null;
            }
            // Read every frame, so a rebind shows up without rebuilding the icon.
            SetKeyText(NarutoTuning.InputFormAbility.Value.MainKey.ToString());
            Place();
        }

        /// <summary>Sit in the shared row: a twin of the stock icon placed one step before the first stock icon, but kept
        /// outside the LayoutGroup so it can never shove the real ones around.</summary>
        void Place()
        {
            var row = hud.skillIcons[0] ? (RectTransform)hud.skillIcons[0].transform : null;
            var second = hud.skillIcons[1] ? (RectTransform)hud.skillIcons[1].transform : null;
            if (!row || !second) return;
            var me = (RectTransform)icon.transform;
            me.anchorMin = row.anchorMin;
            me.anchorMax = row.anchorMax;
            me.pivot = row.pivot;
            me.sizeDelta = row.sizeDelta;
            me.localScale = row.localScale;
            me.localRotation = row.localRotation;
            // One layout step before the first icon: with the first at x 0 and the second at x 80,
            // this lands at x -80.
            me.localPosition = row.localPosition - (second.localPosition - row.localPosition);
        }

        void LateUpdate()
        {
            // Runs after Update has set visibility, so the row gets null whenever the button is
            // hidden.
            Shown = icon && icon.activeInHierarchy ? (RectTransform)icon.transform : null;
        }

        /// <summary>
        /// The clone lives under the HUD's icon parent rather than under this object, so it has to
        /// be destroyed explicitly.
        /// </summary>
        void OnDestroy() { if (icon) Destroy(icon); }
    }
}
