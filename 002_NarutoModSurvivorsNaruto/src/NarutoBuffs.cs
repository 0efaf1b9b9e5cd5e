/*
 * Registers an armor buff and one tinted buff for each transformation form, all using the vanilla
 * hidden-invincibility icon.
 */
using R2API;
using RoR2;
using UnityEngine;
using NarutoMod.Modules;

namespace NarutoMod.Survivors.Naruto
{
    public static class NarutoBuffs
    {
        // armor buff
        public static BuffDef armorBuff;
        // held while the Kurama avatar is up
        public static BuffDef avatarBuff;

        public static void Init(AssetBundle assetBundle)
        {
            // The armor buff uses that icon with a white tint.
            armorBuff = Content.CreateAndAddBuff("NarutoArmorBuff",
                LegacyResourcesAPI.Load<BuffDef>("BuffDefs/HiddenInvincibility").iconSprite, Color.white, false, false);

            Sprite formIcon = LegacyResourcesAPI.Load<BuffDef>("BuffDefs/HiddenInvincibility").iconSprite;
            // Each form's buff is stored at formBuffs[form.order] and tinted with
            // FormColors[form.order], so every order must be 0 to 5; both arrays are filled by
            // static initializers before Init can run.
            foreach (var form in NarutoTuning.Forms)
                formBuffs[form.order] = Content.CreateAndAddBuff(
                    "NarutoForm_" + form.id, formIcon, FormColors[form.order], false, false);
            avatarBuff = Content.CreateAndAddBuff("NarutoKuramaAvatar", formIcon, FormColors[Components.NarutoKuramaAvatar.RequiredForm], false, false);
        }

        // One buff per form, indexed by form order (0 = normal).
        public static BuffDef[] formBuffs = new BuffDef[6];

        // Tint of each form's buff.
        public static readonly Color[] FormColors = {
            Color.white,                        // normal
            new Color(1.00f, 0.25f, 0.10f),
            new Color(1.00f, 0.60f, 0.15f),
            new Color(1.00f, 0.82f, 0.20f),
            new Color(1.00f, 0.55f, 0.10f),
            new Color(1.00f, 0.92f, 0.55f),
        };
    }
}
