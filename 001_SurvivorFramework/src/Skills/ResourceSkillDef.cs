/*
 * Ties a skill to the ResourcePool on its skill slot's object: readiness needs the base cost to be
 * affordable, and execution charges that cost scaled by an optional shared multiplier.
 */
using System;
using JetBrains.Annotations;
using RoR2;
using RoR2.Skills;
using SurvivorFramework.Resources;
using UnityEngine;

namespace SurvivorFramework.Skills
{
    /// <summary>
    /// A skill that requires a resource. The cost is charged when the skill executes.
    /// </summary>
    public class ResourceSkillDef : SkillDef
    {
        public float resourceCost;

        public static Func<GenericSkill, float> costMultiplier;

        protected class InstanceData : BaseSkillInstanceData
        {
            public ResourcePool pool;
        }

        public override BaseSkillInstanceData OnAssigned([NotNull] GenericSkill skillSlot)
        {
            // Looked up once when the skill is assigned; without a pool the skill behaves like a
            // plain SkillDef.
            return new InstanceData { pool = skillSlot.GetComponent<ResourcePool>() };
        }

        private static ResourcePool GetPool(GenericSkill slot)
        {
            return (slot.skillInstanceData as InstanceData)?.pool;
        }

        public override bool IsReady([NotNull] GenericSkill skillSlot)
        {
            ResourcePool pool = GetPool(skillSlot);
            // Checks the unscaled resourceCost, so a multiplier above 1 can let a skill start that
            // then cannot pay in full.
            return base.IsReady(skillSlot) && (!pool || pool.CanAfford(resourceCost));
        }

        public override void OnExecute([NotNull] GenericSkill skillSlot)
        {
            ResourcePool pool = GetPool(skillSlot);
            if (pool)
            {
                // Multipliers below 1 count as 1, so they never lower the cost.
                float effective = resourceCost * (costMultiplier != null ? Mathf.Max(1f, costMultiplier(skillSlot)) : 1f);
                if (!pool.TrySpend(effective))
                {
                    // Example: an effective cost of 30 with 25 left fails the first spend, then
                    // spends all 25, leaving 0 and firing onEmpty.
                    pool.TrySpend(Mathf.Min(effective, pool.current));
                }
            }
            base.OnExecute(skillSlot);
        }
    }
}
