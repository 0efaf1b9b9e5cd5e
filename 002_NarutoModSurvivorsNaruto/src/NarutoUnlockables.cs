/*
 * Naruto is playable from the start: no unlockable gates him, so characterUnlockableDef stays
 * null and Init has nothing to register.
 */
using RoR2;

namespace NarutoMod.Survivors.Naruto
{
    public static class NarutoUnlockables
    {
        public static UnlockableDef characterUnlockableDef;

        public static void Init()
        {
        }
    }
}
