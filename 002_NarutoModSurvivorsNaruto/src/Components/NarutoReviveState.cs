using RoR2;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.Components
{
    // Lives on the CharacterMaster, so it survives the body-delete + Respawn
    // cycle.
    //
    // used    -- the Nine-Tails revive has been spent.
    // blocked -- the revive may not fire for this master.
    public class NarutoReviveState : MonoBehaviour
    {
        public bool used;
        public bool blocked;

        public static NarutoReviveState Of(CharacterMaster m)
        {
            return m.GetComponent<NarutoReviveState>() ?? m.gameObject.AddComponent<NarutoReviveState>();
        }
    }
}
