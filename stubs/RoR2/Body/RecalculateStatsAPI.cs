// Stand-in for R2API (RecalculateStatsAPI), written for this project from its callers.
using RoR2;

namespace R2API
{
    public static partial class RecalculateStatsAPI
    {
        public partial class StatHookEventArgs : System.EventArgs
        {
            public float baseHealthAdd, levelHealthAdd, healthMultAdd;
            public float baseShieldAdd, shieldMultAdd;
            public float baseRegenAdd, levelRegenAdd, regenMultAdd;
            public float baseMoveSpeedAdd, levelMoveSpeedAdd, moveSpeedMultAdd, moveSpeedReductionMultAdd, sprintSpeedAdd;
            public int moveSpeedRootCount, jumpCountAdd;
            public float baseJumpPowerAdd, jumpPowerMultAdd;
            public float baseDamageAdd, levelDamageAdd, damageMultAdd;
            public float baseAttackSpeedAdd, attackSpeedMultAdd, attackSpeedReductionMultAdd;
            public float critAdd, critDamageMultAdd;
            public float armorAdd, levelArmorAdd;
            public float cooldownMultAdd, cooldownReductionMultAdd;
        }

        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);
        public static event StatHookEventHandler GetStatCoefficients;

        /// <summary>
        /// Nothing raises GetStatCoefficients except this method, whereas R2API raises it while the
        /// game recalculates a body's stats.
        /// </summary>
        internal static void StandInRaise(CharacterBody body, StatHookEventArgs args) => GetStatCoefficients?.Invoke(body, args);
    }
}
