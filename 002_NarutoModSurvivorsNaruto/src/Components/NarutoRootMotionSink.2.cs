using UnityEngine;

namespace NarutoMod.Survivors.Naruto.Components
{
    /// <summary>
    /// Empty OnAnimatorMove handler. While a component on the Animator's object implements it,
    /// Unity hands root motion to that component instead of applying it to the model transform.
    /// Doing nothing here keeps the animations from moving the model.
    /// </summary>
    public class NarutoRootMotionSink : MonoBehaviour
    {
        private void OnAnimatorMove()
        {
        }
    }
}
