/*
 * Naruto's item displays: no item is placed on his model, so picked-up items show nowhere on it.
 */
using System.Collections.Generic;
using NarutoMod.Modules.Characters;
using RoR2;

namespace NarutoMod.Survivors.Naruto
{
    public class NarutoItemDisplays : ItemDisplaysBase
    {
        protected override void SetItemDisplayRules(List<ItemDisplayRuleSet.KeyAssetRuleGroup> itemDisplayRules)
        {
        }
    }
}
