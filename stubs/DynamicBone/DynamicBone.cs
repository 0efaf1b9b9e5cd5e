// Stand-in for the DynamicBone spring-bone component the game ships, written for this project from its callers.
// It holds the chain settings the mod sets; no bone simulation.
using System.Collections.Generic;
using UnityEngine;

public partial class DynamicBone : MonoBehaviour
{
    public Transform m_Root;
    public float m_UpdateRate = 60f, m_Damping = 0.1f, m_Elasticity = 0.1f, m_Stiffness = 0.1f, m_Inert, m_Radius;
    public Vector3 m_Gravity;
    public List<DynamicBoneCollider> m_Colliders = new List<DynamicBoneCollider>();
    public bool neverOptimize;
}

public partial class DynamicBoneCollider : MonoBehaviour
{
    public enum Direction { X, Y, Z }
    public Direction m_Direction = Direction.Y;
    public Vector3 m_Center;
    public float m_Radius = 0.5f, m_Height;
}
