using UnityEngine;

namespace NarutoMod.Survivors.Naruto.Components;

/// <summary>
/// Adds a DynamicBone chain for every top-level "cs_" bone under this object, with capsule
/// colliders along both legs so the cloak strips don't pass through them.
/// </summary>
public class NarutoCloakPhysics : MonoBehaviour
{
    public float damping = 0.3f;
    public float elasticity = 0.05f;
    public float stiffness = 0.6f;
    public float inert = 0.85f;
    /// <summary>Chain particle radius, divided by this object's world scale.</summary>
    public float radius = 0.06f;
    public float gravity = 0.002f;

    /// <summary>Capsule radii of the thigh and shin colliders, before scale compensation.</summary>
    public float thighRadius = 0.12f;
    public float shinRadius = 0.08f;

    private bool done;

    void Start() => Setup();

    void Setup()
    {
        if (done)
            return;
        done = true;

        var all = GetComponentsInChildren<Transform>(true);
        var bones = new System.Collections.Generic.Dictionary<string, Transform>();
        foreach (var t in all)
            if (!bones.ContainsKey(t.name))
                bones[t.name] = t;

        // a capsule per leg segment (thigh and shin), parented to the bone so it follows
        // the animation
        var cols = new System.Collections.Generic.List<DynamicBoneCollider>();
        foreach (var c in new[] { "Left", "Right" })
        {
            AddCollider(bones, "bone_" + c + "LegUpper", "bone_" + c + "Leg", thighRadius, cols);
            AddCollider(bones, "bone_" + c + "Leg", "bone_" + c + "Ankle", shinRadius, cols);
        }

        // radius and gravity are divided by this object's world scale
        float scaleFactor = Mathf.Max(Mathf.Abs(transform.lossyScale.x), 1e-6f);

        int n = 0;
        foreach (var root in all)
        {
            if (!root.name.StartsWith("cs_"))
                continue;
            var p = root.parent;
            // one component per chain, on its cs_ root — the children are simulated by the
            // same component
            if (p && p.name.StartsWith("cs_"))
                continue;
            var db = gameObject.AddComponent<DynamicBone>();
            db.m_Root = root;
            db.m_UpdateRate = 60f;
            db.m_Damping = damping;
            db.m_Elasticity = elasticity;
            db.m_Stiffness = stiffness;
            db.m_Inert = inert;
            db.m_Radius = radius / scaleFactor;
            db.m_Gravity = new Vector3(0f, -gravity / scaleFactor, 0f);
            db.m_Colliders = cols;
            db.neverOptimize = true;
            n++;
        }

        Log.Info("NarutoCloakPhysics: " + n + " strips, " + cols.Count + " colliders on " + name);
    }

    /// <summary>Capsule along the a->b bone span: the collider sits at the midpoint, parented
    /// to bone a, with its local Y axis pointed down the bone.</summary>
    static void AddCollider(
        System.Collections.Generic.Dictionary<string, Transform> m,
        string a, string b, float r,
        System.Collections.Generic.List<DynamicBoneCollider> cols)
    {
        if (!m.TryGetValue(a, out var pa) || !m.TryGetValue(b, out var pb))
            return;
        var go = new GameObject("cloakCol_" + a);
        go.transform.SetParent(pa, false);
        var local = pa.InverseTransformPoint(pb.position);
        go.transform.localPosition = local * 0.5f;
        go.transform.localRotation = Quaternion.FromToRotation(Vector3.up, local.normalized);
        go.transform.localScale = Vector3.one;
        var col = go.AddComponent<DynamicBoneCollider>();
        // divide out the bone's world scale
        float f = Mathf.Max(Mathf.Abs(go.transform.lossyScale.x), 1e-6f);
        float span = (pb.position - pa.position).magnitude / f;
        col.m_Radius = r / f;
        col.m_Height = span + 2f * r / f;
        col.m_Direction = DynamicBoneCollider.Direction.Y;
        col.m_Center = Vector3.zero;
        cols.Add(col);
    }
}
