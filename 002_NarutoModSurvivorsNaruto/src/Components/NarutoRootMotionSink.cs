using BepInEx;
using EntityStates;
using On.RoR2.Skills;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace NarutoMod.Survivors.Naruto.Components
{
    /// Swallows root motion so the animation does not move the character.
    public class NarutoRootMotionSink : MonoBehaviour
    {
        // Root motion disabled.
        void OnAnimatorMove() { }
    }
}
