/*
 * Empty Unity component whose only effect is being detectable via GetComponent.
 */
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.Clones
{
    public class NarutoCloneMarker : MonoBehaviour
    {
    }
}
