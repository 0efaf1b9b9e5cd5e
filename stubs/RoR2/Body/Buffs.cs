// Stand-in for Risk of Rain 2 (BuffDef, BuffCatalog, RoR2Content buffs), written for this project from its callers.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum BuffIndex { None = -1 }

    public partial class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Color buffColor = Color.white;
        public Sprite iconSprite;
        public bool canStack, isDebuff, isHidden, isCooldown;
        public EliteDef eliteDef;
        public NetworkSoundEventDef startSfx;
        public bool isElite => eliteDef;
    }

    public partial class EliteDef : ScriptableObject { public string modifierToken; public BuffDef eliteEquipmentBuff; }

    public static partial class BuffCatalog
    {
        static readonly List<BuffDef> defs = new List<BuffDef>();
        public static int buffCount => defs.Count;
        public static BuffDef[] buffDefs => defs.ToArray();
        public static BuffDef GetBuffDef(BuffIndex i) => i >= 0 && (int)i < defs.Count ? defs[(int)i] : null;
        public static BuffIndex FindBuffIndex(string name)
        {
            foreach (var d in defs) if (d && d.name == name) return d.buffIndex;
            return BuffIndex.None;
        }
        public static void StandInRegister(BuffDef d)
        {
            if (!d || d.buffIndex != BuffIndex.None && GetBuffDef(d.buffIndex) == d) return;
            d.buffIndex = (BuffIndex)defs.Count;
            defs.Add(d);
        }
    }

    public static partial class RoR2Content
    {
        public static partial class Buffs
        {
            /// <summary>
            /// These defs are built here when the type initialises, with placeholder icons, and get
            /// catalog indices in field order. In RoR2 they are loaded from the game's content.
            /// </summary>
            public static readonly BuffDef HiddenInvincibility = Make("bdHiddenInvincibility", false, false, true);
            public static readonly BuffDef Immune = Make("bdImmune", false, false, false);
            public static readonly BuffDef Cloak = Make("bdCloak", false, false, false);
            public static readonly BuffDef CloakSpeed = Make("bdCloakSpeed", false, false, false);
            public static readonly BuffDef Slow50 = Make("bdSlow50", false, true, false);
            public static readonly BuffDef ArmorBoost = Make("bdArmorBoost", false, false, false);
            public static readonly BuffDef Intangible = Make("bdIntangible", false, false, true);

            static BuffDef Make(string name, bool canStack, bool isDebuff, bool isHidden)
            {
                var d = ScriptableObject.CreateInstance<BuffDef>();
                d.name = name;
                d.canStack = canStack;
                d.isDebuff = isDebuff;
                d.isHidden = isHidden;
                d.iconSprite = StandInHost.Placeholder<Sprite>("tex" + name.Substring(2) + "BuffIcon");
                BuffCatalog.StandInRegister(d);
                return d;
            }

            internal static BuffDef StandInFind(string name)
            {
                foreach (var d in new[] { HiddenInvincibility, Immune, Cloak, CloakSpeed, Slow50, ArmorBoost, Intangible })
                    if (d.name == name || d.name == "bd" + name) return d;
                return null;
            }
        }
    }
}
