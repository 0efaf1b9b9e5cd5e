/*
 * A MonoBehaviour component whose Awake method does nothing.
 */
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.Components
{
    internal class NarutoWeaponComponent : MonoBehaviour
    {
        private void Awake()
        {
        }
    }
}
