// Stand-in for Risk of Rain 2 (GenericSkill, SkillLocator: skill slots, stock and recharge), written for this project from its callers.
using System;
using System.Collections.Generic;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    public partial class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Default, Loadout, Upgrade, Replacement, Contextual, Network }

        struct SkillOverride
        {
            public object source;
            public SkillDef skillDef;
            public SkillOverridePriority priority;
        }

        public string skillName;
        public SkillFamily _skillFamily;
        public bool hideInCharacterSelect;
        public int stock;
        public float rechargeStopwatch;
        public float cooldownScale = 1f;
        public float flatCooldownReduction;
        public int bonusStockFromBody;
        public SkillDef.BaseSkillInstanceData skillInstanceData;

        [NonSerialized] List<SkillOverride> overrides = new List<SkillOverride>();
        [NonSerialized] CharacterBody cachedBody;
        [NonSerialized] EntityStateMachine cachedStateMachine;
        [NonSerialized] string cachedStateMachineName;

        public SkillFamily skillFamily => _skillFamily;
        public SkillDef defaultSkillDef => _skillFamily ? _skillFamily.defaultSkillDef : null;
        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef { get; private set; }

        public CharacterBody characterBody => cachedBody ? cachedBody : (cachedBody = GetComponent<CharacterBody>());

        public EntityStateMachine stateMachine
        {
            get
            {
                if (!skillDef) return null;
                if (!cachedStateMachine || cachedStateMachineName != skillDef.activationStateMachineName)
                {
                    cachedStateMachineName = skillDef.activationStateMachineName;
                    cachedStateMachine = EntityStateMachine.FindByCustomName(gameObject, cachedStateMachineName);
                }
                return cachedStateMachine;
            }
        }

        public int maxStock => (skillDef ? skillDef.GetMaxStock(this) : 1) + bonusStockFromBody;
        public int rechargeStock => skillDef ? skillDef.GetRechargeStock(this) : 1;
        public float baseRechargeInterval => skillDef ? skillDef.GetRechargeInterval(this) : 0f;
        public float finalRechargeInterval => Mathf.Min(baseRechargeInterval, Mathf.Max(0.5f, baseRechargeInterval * cooldownScale - flatCooldownReduction));
        public float cooldownRemaining => stock >= maxStock ? 0f : Mathf.Max(0f, finalRechargeInterval - rechargeStopwatch);
        public bool mustKeyPress => skillDef && skillDef.mustKeyPress;
        public Sprite icon => skillDef ? skillDef.icon : null;
        public string skillNameToken => skillDef ? skillDef.skillNameToken : "";
        public string skillDescriptionToken => skillDef ? skillDef.skillDescriptionToken : "";

        void Awake()
        {
            overrides = new List<SkillOverride>();
            cachedBody = null;
            cachedStateMachine = null;
            skillDef = null;
            skillInstanceData = null;
            baseSkill = defaultSkillDef;
            RecalculateSkillDef();
            stock = maxStock;
            rechargeStopwatch = 0f;
        }

        void OnDestroy()
        {
            if (skillDef) skillDef.OnUnassigned(this);
        }

        void FixedUpdate()
        {
            if (skillDef) skillDef.OnFixedUpdate(this, Time.fixedDeltaTime);
        }

        public void SetBaseSkill(SkillDef newBaseSkill)
        {
            baseSkill = newBaseSkill;
            RecalculateSkillDef();
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            foreach (SkillOverride o in overrides)
                if (o.source == source && o.skillDef == skillDef && o.priority == priority) return;
            overrides.Add(new SkillOverride { source = source, skillDef = skillDef, priority = priority });
            RecalculateSkillDef();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.RemoveAll(o => o.source == source && o.skillDef == skillDef && o.priority == priority);
            RecalculateSkillDef();
        }

        void RecalculateSkillDef()
        {
            SkillDef target = baseSkill;
            int best = -1;
            foreach (SkillOverride o in overrides)
                if ((int)o.priority >= best) { best = (int)o.priority; target = o.skillDef; }
            AssignSkill(target);
        }

        void AssignSkill(SkillDef newSkillDef)
        {
            if (skillDef == newSkillDef) return;
            if (skillDef) skillDef.OnUnassigned(this);
            skillInstanceData = null;
            skillDef = newSkillDef;
            cachedStateMachine = null;
            if (!skillDef) return;
            skillInstanceData = skillDef.OnAssigned(this);
            if (skillDef.fullRestockOnAssign && stock < maxStock)
            {
                stock = maxStock;
                rechargeStopwatch = 0f;
            }
            if (skillDef.dontAllowPastMaxStocks && stock > maxStock) stock = maxStock;
        }

        public bool IsReady() => skillDef && skillDef.IsReady(this);

        public bool CanExecute() => global::On.RoR2.GenericSkill.Call_CanExecute(s => s.CanExecuteImpl(), this);

        bool CanExecuteImpl() => skillDef && skillDef.CanExecute(this);

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            OnExecute();
            return true;
        }

        public void OnExecute()
        {
            if (skillDef) skillDef.OnExecute(this);
        }

        public void DeductStock(int count) => stock = Mathf.Max(0, stock - count);

        public void AddOneStock()
        {
            if (stock < maxStock) stock++;
            if (stock >= maxStock) rechargeStopwatch = 0f;
        }

        public void Reset()
        {
            rechargeStopwatch = 0f;
            stock = maxStock;
        }

        public void RunRecharge(float dt)
        {
            int max = maxStock;
            if (stock >= max)
            {
                if (skillDef && skillDef.dontAllowPastMaxStocks) stock = max;
                rechargeStopwatch = 0f;
                return;
            }
            if (!skillDef || !skillDef.beginSkillCooldownOnSkillEnd || !skillDef.IsAlreadyInState(this)) rechargeStopwatch += dt;
            float interval = finalRechargeInterval;
            if (rechargeStopwatch < interval) return;
            stock = Mathf.Min(max, stock + rechargeStock);
            rechargeStopwatch = stock >= max ? 0f : rechargeStopwatch - interval;
        }
    }

    public partial class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public string keywordToken;
            public Sprite icon;
        }

        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;
        public PassiveSkill passiveSkill;

        public GenericSkill[] allSkills => GetComponents<GenericSkill>();
        public int skillSlotCount => allSkills.Length;

        public GenericSkill GetSkill(SkillSlot skillSlot)
        {
            switch (skillSlot)
            {
                case SkillSlot.Primary: return primary;
                case SkillSlot.Secondary: return secondary;
                case SkillSlot.Utility: return utility;
                case SkillSlot.Special: return special;
                default: return null;
            }
        }

        public SkillSlot FindSkillSlot(GenericSkill skill)
        {
            if (!skill) return SkillSlot.None;
            if (skill == primary) return SkillSlot.Primary;
            if (skill == secondary) return SkillSlot.Secondary;
            if (skill == utility) return SkillSlot.Utility;
            if (skill == special) return SkillSlot.Special;
            return SkillSlot.None;
        }

        public GenericSkill FindSkill(string skillName)
        {
            foreach (GenericSkill s in allSkills)
                if (s.skillName == skillName) return s;
            return null;
        }
    }
}
