/*
 * Builds a body's skill slots and skill definitions. Each slot is a new GenericSkill with its own
 * empty skill family; the four standard slots are also the skill locator's primary, secondary,
 * utility and special, while a slot made by name is found by that name. Every family and
 * definition is added to the content pack.
 */
using System;
using EntityStates;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace NarutoMod.Modules
{
    /// <summary>
    /// Skill setup runs in a fixed order. ClearGenericSkills strips the template, then one slot is
    /// created per skill, SkillDefs are built from SkillDefInfo, and the Add…Skills helpers append
    /// them to a slot's family. The SkillSlot overload names the slot after the enum value and
    /// stores it in the locator, then hands off to the string overload, which adds the component
    /// and a fresh empty family. AddPrimarySkills and its siblings read the family back through the
    /// locator, so the matching slot must already exist; if it doesn't, the locator field is null
    /// and the call throws. Variants are appended in call order, so the first SkillDef added
    /// becomes the family's first variant.
    /// </summary>
    public static class Skills
    {
        // removes the template's skill slots
        public static void ClearGenericSkills(GameObject bodyPrefab)
        {
            // GetComponentsInChildren also finds slots on child objects. DestroyImmediate removes
            // them now, not at the end of the frame, so the slots added next never sit beside the
            // old ones.
            foreach (GenericSkill skill in bodyPrefab.GetComponentsInChildren<GenericSkill>())
                UnityEngine.Object.DestroyImmediate(skill);
            // The root must carry a SkillLocator, because no null check is made. Clearing the four
            // fields leaves none of them pointing at a destroyed component.
            SkillLocator skillLocator = bodyPrefab.GetComponent<SkillLocator>();
            skillLocator.primary = null;
            skillLocator.secondary = null;
            skillLocator.utility = null;
            skillLocator.special = null;
        }

        /// <summary>
        /// The family name is skillSlot.ToString(). For example, SkillSlot.Primary on a prefab
        /// named "NarutoBody" gives a family named "NarutoBodyPrimaryFamily". A SkillSlot value
        /// outside the four cases still gets a GenericSkill but no locator field.
        /// </summary>
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject bodyPrefab, SkillSlot skillSlot, bool hidden = false)
        {
            SkillLocator skillLocator = bodyPrefab.GetComponent<SkillLocator>();
            GenericSkill skill = CreateGenericSkillWithSkillFamily(bodyPrefab, skillSlot.ToString(), hidden);
            switch (skillSlot)
            {
                case SkillSlot.Primary: skillLocator.primary = skill; break;
                case SkillSlot.Secondary: skillLocator.secondary = skill; break;
                case SkillSlot.Utility: skillLocator.utility = skill; break;
                case SkillSlot.Special: skillLocator.special = skill; break;
            }
            return skill;
        }

        /// <summary>
        /// Slots made through this overload alone are not in the locator and are found by
        /// skillName. Calling it twice with the same name adds a second component and a second
        /// family with an identical name.
        /// </summary>
        public static GenericSkill CreateGenericSkillWithSkillFamily(GameObject bodyPrefab, string familyName, bool hidden = false)
        {
            GenericSkill skill = bodyPrefab.AddComponent<GenericSkill>();
            skill.skillName = familyName;
            skill.hideInCharacterSelect = hidden;

            SkillFamily skillFamily = ScriptableObject.CreateInstance<SkillFamily>();
            skillFamily.name = bodyPrefab.name + familyName + "Family";
            // An empty array rather than null lets AddSkillsToFamily read Length and resize from
            // zero.
            skillFamily.variants = new SkillFamily.Variant[0];
            // The Add…Skills helpers later reach this same family object through
            // GenericSkill.skillFamily.
            skill._skillFamily = skillFamily;

            Content.AddSkillFamily(skillFamily);
            return skill;
        }

        /// <summary>
        /// Each SkillDef grows the array by exactly one. For example, a family with 1 variant given
        /// 2 defs ends with length 3, with the new defs at indices 1 and 2. An empty params list
        /// leaves the family unchanged.
        /// </summary>
        public static void AddSkillsToFamily(SkillFamily skillFamily, params SkillDef[] skillDefs)
        {
            foreach (SkillDef skillDef in skillDefs)
            {
                // Array.Resize on the ref field swaps in a longer copy, so the family keeps its
                // earlier variants and gains one empty slot at the end.
                Array.Resize(ref skillFamily.variants, skillFamily.variants.Length + 1);
                skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant
                {
                    skillDef = skillDef,
                    viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null)
                };
            }
        }

        /// <summary>
        /// The four helpers differ only in which locator field they read, and each needs its slot
        /// created beforehand.
        /// </summary>
        public static void AddPrimarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().primary.skillFamily, skillDefs);
        }

        public static void AddSecondarySkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDefs);
        }

        public static void AddUtilitySkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().utility.skillFamily, skillDefs);
        }

        public static void AddSpecialSkills(GameObject bodyPrefab, params SkillDef[] skillDefs)
        {
            AddSkillsToFamily(bodyPrefab.GetComponent<SkillLocator>().special.skillFamily, skillDefs);
        }

        public static SkillDef CreateSkillDef(SkillDefInfo skillDefInfo)
        {
            return CreateSkillDef<SkillDef>(skillDefInfo);
        }

        /// <summary>
        /// Only SkillDef's own fields are copied, so any extra fields of a subclass T stay at that
        /// type's defaults.
        /// </summary>
        public static T CreateSkillDef<T>(SkillDefInfo skillDefInfo) where T : SkillDef
        {
            T skillDef = ScriptableObject.CreateInstance<T>();
            // The Unity object name and skillName both come from skillName.
            skillDef.name = skillDefInfo.skillName;
            skillDef.skillName = skillDefInfo.skillName;
            skillDef.skillNameToken = skillDefInfo.skillNameToken;
            skillDef.skillDescriptionToken = skillDefInfo.skillDescriptionToken;
            skillDef.icon = skillDefInfo.skillIcon;

            skillDef.activationState = skillDefInfo.activationState;
            skillDef.activationStateMachineName = skillDefInfo.activationStateMachineName;
            skillDef.interruptPriority = skillDefInfo.interruptPriority;

            skillDef.baseRechargeInterval = skillDefInfo.baseRechargeInterval;
            skillDef.baseMaxStock = skillDefInfo.baseMaxStock;
            skillDef.rechargeStock = skillDefInfo.rechargeStock;
            skillDef.requiredStock = skillDefInfo.requiredStock;
            skillDef.stockToConsume = skillDefInfo.stockToConsume;
            skillDef.fullRestockOnAssign = skillDefInfo.fullRestockOnAssign;
            skillDef.dontAllowPastMaxStocks = skillDefInfo.dontAllowPastMaxStocks;

            skillDef.mustKeyPress = skillDefInfo.mustKeyPress;
            skillDef.isCombatSkill = skillDefInfo.isCombatSkill;
            skillDef.canceledFromSprinting = skillDefInfo.canceledFromSprinting;
            skillDef.cancelSprintingOnActivation = skillDefInfo.cancelSprintingOnActivation;
            skillDef.forceSprintDuringState = skillDefInfo.forceSprintDuringState;

            Content.AddSkillDef(skillDef);
            return skillDef;
        }
    }

    // what a skill definition is made from; unset fields keep the defaults below
    public class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite skillIcon;

        public SerializableEntityStateType activationState;
        /// <summary>
        /// This must equal the customName of an EntityStateMachine on the body, because the skill's
        /// activation state runs in that machine.
        /// </summary>
        public string activationStateMachineName = "Weapon";
        public InterruptPriority interruptPriority = InterruptPriority.Any;

        /// <summary>
        /// Left at 0, the skill has no cooldown.
        /// </summary>
        public float baseRechargeInterval;
        /// <summary>
        /// With the stock defaults of 1, the skill holds one charge, regains one per recharge, and
        /// needs and spends one per use.
        /// </summary>
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks;

        public bool mustKeyPress;
        public bool isCombatSkill = true;
        public bool canceledFromSprinting;
        /// <summary>
        /// True by default, so using the skill ends a sprint unless the seven-argument constructor
        /// is given agile = true.
        /// </summary>
        public bool cancelSprintingOnActivation = true;
        public bool forceSprintDuringState;

        /// <summary>
        /// Used with object initializers that set only the fields that differ from the defaults.
        /// </summary>
        public SkillDefInfo() { }

        // an agile skill can be used while sprinting without ending the sprint
        public SkillDefInfo(string skillName, string skillNameToken, string skillDescriptionToken, Sprite skillIcon,
            SerializableEntityStateType activationState, string activationStateMachineName, bool agile)
        {
            this.skillName = skillName;
            this.skillNameToken = skillNameToken;
            this.skillDescriptionToken = skillDescriptionToken;
            this.skillIcon = skillIcon;
            this.activationState = activationState;
            this.activationStateMachineName = activationStateMachineName;
            // Fields not named in the arguments keep the defaults above; for example,
            // interruptPriority stays Any and baseRechargeInterval stays 0.
            cancelSprintingOnActivation = !agile;
        }
    }
}
