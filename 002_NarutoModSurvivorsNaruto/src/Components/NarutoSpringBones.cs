using UnityEngine;

namespace NarutoMod.Survivors.Naruto.Components;

/// <summary>
/// Adds a DynamicBone chain for every top-level "sb_" spring bone (hair, headband tails) under
/// this object, as NarutoCloakPhysics does for the "cs_" cloak strips.
/// </summary>
public class NarutoSpringBones : MonoBehaviour
{
    public float damping = 0.2f;
    public float elasticity = 0.08f;
    public float stiffness = 0.7f;
    public float inert = 0.5f;

    void Start()
    {
        foreach (var root in GetComponentsInChildren<Transform>(true))
        {
            if (!root.name.StartsWith("sb_") || (root.parent && root.parent.name.StartsWith("sb_")))
                continue;
            var db = gameObject.AddComponent<DynamicBone>();
            db.m_Root = root;
            db.m_Damping = damping;
            db.m_Elasticity = elasticity;
            db.m_Stiffness = stiffness;
            db.m_Inert = inert;
        }
    }
}
