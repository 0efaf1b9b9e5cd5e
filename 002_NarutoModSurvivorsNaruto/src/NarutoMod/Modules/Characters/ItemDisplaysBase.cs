/*
 * Gives a character model its item display rule set, filled with the rules a subclass lists.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace NarutoMod.Modules.Characters
{
    public abstract class ItemDisplaysBase
    {
        /// <summary>
        /// Builds a fresh rule set on each call and assigns it to the model, replacing any set it
        /// had; the subclass's list is copied into an array, so a subclass that adds nothing leaves
        /// the model with an empty rule set.
        /// </summary>
        public void SetItemDisplays(CharacterModel characterModel)
        {
            List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules = new List<ItemDisplayRuleSet.KeyAssetRuleGroup>();
            SetItemDisplayRules(itemDisplayRules);

            ItemDisplayRuleSet itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            itemDisplayRuleSet.keyAssetRuleGroups = itemDisplayRules.ToArray();
            characterModel.itemDisplayRuleSet = itemDisplayRuleSet;
        }

        protected abstract void SetItemDisplayRules(List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules);
    }
}
