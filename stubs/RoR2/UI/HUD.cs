// Stand-in for Risk of Rain 2 (RoR2.UI: HUD, skill icons, tooltips, event system), written for this project from its callers. Nothing is drawn.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace RoR2.UI
{
    public partial class MPEventSystem : EventSystem
    {
        public int cursorOpenerCount;
    }

    public partial class HGTextMeshProUGUI : MaskableGraphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;
    }

    public partial class TooltipProvider : MonoBehaviour
    {
        public string titleToken;
        public string bodyToken;
    }

    public partial class InputBindingDisplayController : MonoBehaviour
    {
        /// <summary>
        /// The shown keys come from this fixed table, while the game reads them from the player's
        /// own input bindings.
        /// </summary>
        static readonly Dictionary<string, string> defaultBinds = new Dictionary<string, string>
        {
            { "PrimarySkill", "M1" }, { "SecondarySkill", "M2" }, { "UtilitySkill", "Shift" }, { "SpecialSkill", "R" }
        };

        public string actionName;
        HGTextMeshProUGUI label;

        void Update()
        {
            if (!label) label = GetComponent<HGTextMeshProUGUI>();
            if (label && actionName != null && defaultBinds.TryGetValue(actionName, out string key)) label.text = key;
        }
    }

    public partial class SkillIcon : MonoBehaviour
    {
        public SkillSlot targetSkillSlot = SkillSlot.None;
        public GenericSkill targetSkill;
        public PlayerCharacterMasterController playerCharacterMasterController;
        public Image iconImage;
        public HGTextMeshProUGUI stockText;
        public HGTextMeshProUGUI cooldownText;
        public GameObject isReadyPanelObject;
        public TooltipProvider tooltipProvider;

        void Update()
        {
            if (!targetSkill)
            {
                if (iconImage) iconImage.sprite = null;
                if (stockText) stockText.text = "";
                if (cooldownText) cooldownText.text = "";
                if (isReadyPanelObject) isReadyPanelObject.SetActive(false);
                return;
            }
            bool ready = targetSkill.IsReady();
            if (iconImage)
            {
                iconImage.sprite = targetSkill.icon;
                iconImage.color = ready ? Color.white : Color.gray;
            }
            if (tooltipProvider)
            {
                tooltipProvider.titleToken = targetSkill.skillNameToken;
                tooltipProvider.bodyToken = targetSkill.skillDescriptionToken;
            }
            if (stockText) stockText.text = targetSkill.maxStock > 1 ? targetSkill.stock.ToString() : "";
            float cd = targetSkill.cooldownRemaining;
            bool hide = targetSkill.skillDef && targetSkill.skillDef.hideCooldown;
            if (cooldownText) cooldownText.text = !hide && !ready && cd > 0f ? Mathf.CeilToInt(cd).ToString() : "";
            if (isReadyPanelObject) isReadyPanelObject.SetActive(ready);
        }
    }

    public partial class HUD : MonoBehaviour
    {
        static readonly List<HUD> instancesList = new List<HUD>();
        public static readonly ReadOnlyCollection<HUD> readOnlyInstanceList = instancesList.AsReadOnly();
        static readonly string[] actionNames = { "PrimarySkill", "SecondarySkill", "UtilitySkill", "SpecialSkill" };

        public GameObject mainContainer;
        public GameObject mainUIPanel;
        public SkillIcon[] skillIcons;
        public GameObject targetBodyObject;
        public CharacterMaster targetMaster;
        public LocalUser localUserViewer;

        void Awake() => global::On.RoR2.UI.HUD.Call_Awake(h => h.AwakeImpl(), this);

        /// <summary>
        /// The game's HUD gets its panels and skill icons from its prefab. Here, any that are not
        /// already set are built in code as empty RectTransform objects.
        /// </summary>
        void AwakeImpl()
        {
            instancesList.Add(this);
            if (!mainContainer) mainContainer = Panel("MainContainer", transform);
            if (!mainUIPanel) mainUIPanel = Panel("MainUIArea", mainContainer.transform);
            if (skillIcons != null && skillIcons.Length == 4) return;
            GameObject row = Panel("SkillIconContainer", mainUIPanel.transform);
            RectTransform rowRect = (RectTransform)row.transform;
            rowRect.anchorMin = rowRect.anchorMax = new Vector2(1f, 0f);
            rowRect.pivot = new Vector2(1f, 0f);
            rowRect.sizeDelta = new Vector2(320f, 80f);
            skillIcons = new SkillIcon[4];
            for (int i = 0; i < 4; i++)
            {
                GameObject root = Panel("Skill" + (i + 1) + "Root", row.transform);
                RectTransform rt = (RectTransform)root.transform;
                rt.sizeDelta = new Vector2(72f, 72f);
                rt.localPosition = new Vector3(i * 80f, 0f, 0f);
                root.AddComponent<LayoutElement>();
                SkillIcon icon = root.AddComponent<SkillIcon>();
                icon.targetSkillSlot = (SkillSlot)i;
                icon.tooltipProvider = root.AddComponent<TooltipProvider>();
                icon.iconImage = Panel("IconImage", root.transform).AddComponent<Image>();
                icon.isReadyPanelObject = Panel("IsReadyPanel", root.transform);
                icon.cooldownText = Panel("CooldownText", root.transform).AddComponent<HGTextMeshProUGUI>();
                icon.stockText = Panel("StockText", root.transform).AddComponent<HGTextMeshProUGUI>();
                GameObject key = Panel("SkillKeyText", root.transform);
                key.AddComponent<HGTextMeshProUGUI>();
                key.AddComponent<InputBindingDisplayController>().actionName = actionNames[i];
                skillIcons[i] = icon;
            }
        }

        static GameObject Panel(string name, Transform parent)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        void OnDestroy() => instancesList.Remove(this);

        void Update()
        {
            LocalUser user = localUserViewer ?? LocalUserManager.GetFirstLocalUser();
            CharacterBody body = user != null ? user.cachedBody : null;
            targetBodyObject = body ? body.gameObject : null;
            targetMaster = body ? body.master : null;
            SkillLocator sl = body ? body.skillLocator : null;
            PlayerCharacterMasterController pcmc = targetMaster ? targetMaster.GetComponent<PlayerCharacterMasterController>() : null;
            if (skillIcons == null) return;
            foreach (SkillIcon icon in skillIcons)
            {
                if (!icon) continue;
                icon.playerCharacterMasterController = pcmc;
                icon.targetSkill = sl ? sl.GetSkill(icon.targetSkillSlot) : null;
            }
        }
    }
}
