/*
 * Each frame, LateUpdate bakes every matched cloth renderer, moves the baked vertices out of the
 * leg capsules, and writes them into a private mesh copy that a proxy object draws in the
 * renderer's place. Start finds up to three capsules per leg and stores each bind vertex's side
 * direction relative to each capsule. It also welds vertices into clusters and edges once per
 * cloth. LateUpdate first refreshes the shared capsule endpoints A and B, which Collide,
 * RecordSides and NearestGap all read, so those helpers are only valid after that refresh.
 * OnDisable and OnDestroy undo the rendering swap and free what Start created.
 */
using System.Collections.Generic;
using UnityEngine;

namespace NarutoMod.Survivors.Naruto.Components
{
    /// <summary>
    /// Keeps Naruto's robe clear of his legs.
    ///
    /// Each frame the listed cloth meshes are baked, their vertices are pushed
    /// radially out of capsules around the leg bones, and the result is drawn by a
    /// proxy renderer while the original skinned cloth is forced off.
    /// Mode 0 projects every vertex on its own; any other mode welds vertices into
    /// clusters and relaxes the free clusters as a graph of distance constraints.
    /// </summary>
    [DefaultExecutionOrder(1000)]
    public class NarutoClothPusher : MonoBehaviour
    {
        /// <summary>
        /// Matched exactly against renderer names. A name starting with "meshNarutoKCM2" gets the
        /// KCM2R radius table, and any other match gets StormR.
        /// </summary>
        public static readonly string[] ClothRenderers =
        {
            "meshNarutoDecal_Sage_Cloak",
            "meshNarutoKCM2_TopB",
            "meshNarutoKCM2_Top",
        };

        /// <summary>
        /// A segment from bone a to bone b. The kind field selects the row of the radius table, 0
        /// to 2.
        /// </summary>
        private struct Capsule
        {
            public Transform a, b;
            public int kind;
        }

        /// <summary>
        /// Per-renderer state. The side array is indexed vertex * legs.Count + leg. The rep array
        /// holds the first vertex of each cluster, ea and eb are parallel edge endpoint lists, and
        /// X0 and X are the start and working cluster positions of a frame. The lastSide array
        /// keeps six slots per cluster in bone-a space, and a zero vector marks a slot that was
        /// never recorded.
        /// </summary>
        private class Cloth
        {
            public SkinnedMeshRenderer smr;
            public Transform proxyT;
            public MeshFilter mf;
            public MeshRenderer mr;
            public Mesh baked;
            public Mesh shown;
            public Vector3[] side;
            public bool calibrated;
            public bool useScale;
            public float[,] radii;
            public int[] clusterOf;
            public int[] rep;
            public int clusterCount;
            public int[] ea;
            public int[] eb;
            public Vector3[] X;
            public Vector3[] X0;
            public float[] L;
            public bool[] free;
            public Vector3[] lastSide;
            public List<Vector3> verts = new List<Vector3>();
            public List<Vector3> normals = new List<Vector3>();
            public MaterialPropertyBlock mpb = new MaterialPropertyBlock();
        }

        private readonly List<Capsule> legs = new List<Capsule>();
        private readonly List<Cloth> cloths = new List<Cloth>();

        /// <summary>
        /// Added to the capsule radius only during relaxation iterations, and scaled along with it.
        /// </summary>
        private const float Margin = 0.012f;
        /// <summary>
        /// A cluster whose gap to the nearest capsule is below 0.08 * scale is simulated that
        /// frame.
        /// </summary>
        private const float FreeZone = 0.08f;
        /// <summary>
        /// Cell size for welding: vertices whose world positions round to the same cell of this
        /// size share a cluster.
        /// </summary>
        private const float Weld = 0.003f;
        private const int Iterations = 4;
        /// <summary>
        /// Capsule radii (start, end) per leg kind for the sage cloak.
        /// </summary>
        private static readonly float[,] StormR = { { 0.155f, 0.11f }, { 0.115f, 0.085f }, { 0.145f, 0.1f } };
        /// <summary>
        /// Capsule radii (start, end) per leg kind for the KCM2 tops.
        /// </summary>
        private static readonly float[,] KCM2R = { { 0.16f, 0.14f }, { 0.145f, 0.1f }, { 0.1f, 0.1f } };

        private void Start()
        {
            // Kind 0: upper leg, kind 1: lower leg, kind 2: ankle to toe.
            var all = GetComponentsInChildren<Transform>(true);
            // Linear search that includes inactive transforms and returns the first name match, or
            // null.
            Transform F(string nm)
            {
                foreach (var t in all) if (t.name == nm) return t;
                return null;
            }
            foreach (var sd in new[] { "Left", "Right" })
            {
                var u = F("bone_" + sd + "LegUpper");
                var l = F("bone_" + sd + "Leg");
                var ank = F("bone_" + sd + "Ankle");
                var toe = F("bone_" + sd + "Toe");
                // Each segment needs both of its bones. A missing bone drops only its segments,
                // giving at most six capsules, which matches the six lastSide slots.
                if (u && l) legs.Add(new Capsule { a = u, b = l, kind = 0 });
                if (l && ank) legs.Add(new Capsule { a = l, b = ank, kind = 1 });
                if (ank && toe) legs.Add(new Capsule { a = ank, b = toe, kind = 2 });
            }
            // With no capsules there is nothing to push, so the component turns itself off.
            if (legs.Count == 0) { enabled = false; return; }

            var rest = new NarutoRestPose(transform);

            foreach (var smr in GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (System.Array.IndexOf(ClothRenderers, smr.name) < 0 || !smr.sharedMesh) continue;
                var c = new Cloth
                {
                    smr = smr,
                    baked = new Mesh(),
                    shown = Object.Instantiate(smr.sharedMesh),
                    radii = smr.name.StartsWith("meshNarutoKCM2") ? KCM2R : StormR,
                };
                // Marked dynamic because its vertices are replaced every frame.
                c.shown.MarkDynamic();
                var go = new GameObject(smr.name + "_Pushed");
                go.layer = smr.gameObject.layer;
                c.proxyT = go.transform;
                c.proxyT.SetParent(transform, false);
                c.mf = go.AddComponent<MeshFilter>();
                c.mf.sharedMesh = c.shown;
                c.mr = go.AddComponent<MeshRenderer>();
                // Kept hidden until a frame has produced pushed vertices for it.
                c.mr.enabled = false;

                // Per-leg side direction of each bind vertex, stored in the leg's
                // bone frame at rest pose.
                var bindVerts = new List<Vector3>();
                smr.sharedMesh.GetVertices(bindVerts);
                // The renderer's current world matrix at Start maps bind vertices to world space.
                // Rest-pose bone positions give the capsule.
                var bindMat = smr.transform.localToWorldMatrix;
                c.side = new Vector3[bindVerts.Count * legs.Count];
                for (int s = 0; s < legs.Count; s++)
                {
                    var A = rest.Position(legs[s].a);
                    var B = rest.Position(legs[s].b);
                    var toBone = Quaternion.Inverse(rest.Rotation(legs[s].a));
                    for (int i = 0; i < bindVerts.Count; i++)
                    {
                        var p = bindMat.MultiplyPoint3x4(bindVerts[i]);
                        var d = B - A;
                        // Projection parameter along the segment. For example, with A at the
                        // origin, B at (0,-0.4,0) and p at (0.1,-0.1,0): 0.04 / 0.16 = 0.25, so q
                        // is (0.1,0,0) and the side is (1,0,0).
                        float t = Mathf.Clamp01(Vector3.Dot(p - A, d)
                            / Mathf.Max(d.sqrMagnitude, 1e-8f));
                        var q = p - (A + d * t);
                        // Stored in bone a's rest frame, so Collide can rotate it by the bone's
                        // current rotation. A vertex lying on the axis falls back to forward.
                        c.side[i * legs.Count + s] = toBone * (q.sqrMagnitude > 1e-10f
                            ? q.normalized : Vector3.forward);
                    }
                }
                BuildParticles(c, bindVerts, bindMat);
                cloths.Add(c);
            }
            if (cloths.Count == 0) enabled = false;

            // Sized once here and refilled at the top of every LateUpdate.
            A = new Vector3[legs.Count];
            B = new Vector3[legs.Count];
        }

        private Vector3[] A, B;

        /// <summary>
        /// Welds bind vertices that share a position into clusters and collects the
        /// unique edges between clusters from the mesh triangles.
        /// </summary>
        private static void BuildParticles(Cloth c, List<Vector3> bind, Matrix4x4 m)
        {
            int count = bind.Count;
            c.clusterOf = new int[count];
            var cellToCluster = new Dictionary<Vector3Int, int>();
            var reps = new List<int>();
            for (int i = 0; i < count; i++)
            {
                // Each position is divided by Weld and rounded. For example, x = 0.0044 gives cell
                // 1 and x = 0.0046 gives cell 2. Cluster ids follow the order of first appearance.
                var cell = Vector3Int.RoundToInt(m.MultiplyPoint3x4(bind[i]) / Weld);
                if (!cellToCluster.TryGetValue(cell, out int cluster))
                {
                    cluster = reps.Count;
                    cellToCluster[cell] = cluster;
                    reps.Add(i);
                }
                c.clusterOf[i] = cluster;
            }
            c.rep = reps.ToArray();
            c.clusterCount = reps.Count;

            var seen = new HashSet<long>();
            var ea = new List<int>();
            var eb = new List<int>();
            var tris = c.smr.sharedMesh.triangles;
            for (int t = 0; t < tris.Length; t += 3)
            {
                for (int k = 0; k < 3; k++)
                {
                    int a = c.clusterOf[tris[t + k]];
                    int b = c.clusterOf[tris[t + (k + 1) % 3]];
                    if (a == b) continue;
                    // The smaller id goes into the high 32 bits, so an edge seen as (7,3) and as
                    // (3,7) both become 3<<32|7 and are stored once.
                    long key = a < b ? (long)a << 32 | (uint)b : (long)b << 32 | (uint)a;
                    if (seen.Add(key))
                    {
                        ea.Add(a);
                        eb.Add(b);
                    }
                }
            }
            c.ea = ea.ToArray();
            c.eb = eb.ToArray();
            // Zero-filled, which is how Collide and LateUpdate tell unrecorded slots apart.
            c.lastSide = new Vector3[c.clusterCount * 6];
            c.X = new Vector3[c.clusterCount];
            c.X0 = new Vector3[c.clusterCount];
            c.L = new float[c.ea.Length];
            c.free = new bool[c.clusterCount];
        }

        private void LateUpdate()
        {
            // Only the y component of the scale is used, and it multiplies every radius and zone.
            float sc = transform.lossyScale.y;
            for (int i = 0; i < legs.Count; i++)
            {
                A[i] = legs[i].a.position;
                B[i] = legs[i].b.position;
            }
            foreach (var c in cloths)
            {
                var smr = c.smr;
                // An inactive or disabled cloth hides its proxy and is skipped.
                if (!smr || !smr.gameObject.activeInHierarchy || !smr.enabled)
                {
                    if (c.mr.enabled) c.mr.enabled = false;
                    continue;
                }
                Bake(c);
                // If the baked vertex count differs from the bind count, the side indices would
                // not line up, so the frame is skipped for this cloth.
                if (c.verts.Count * legs.Count != c.side.Length) continue;

                // Done on the first usable frame only; the choice is then kept.
                if (!c.calibrated) Calibrate(c);
                var toWorld = ToWorld(c);
                var toSmr = toWorld.inverse;

                var vs = c.verts;
                if (Mode == 0)
                {
                    for (int i = 0; i < vs.Count; i++)
                    {
                        var p = toWorld.MultiplyPoint3x4(vs[i]);
                        // Passing -1 as the particle makes Collide always use the rest-pose side,
                        // with no margin.
                        var np = Collide(c, i, -1, p, 0f, sc);
                        // Only moved vertices go through the inverse matrix, so untouched vertices
                        // keep their exact baked values.
                        if ((np - p).sqrMagnitude > 1e-12f) vs[i] = toSmr.MultiplyPoint3x4(np);
                    }
                }
                else
                {
                    // Clusters near a leg are free; the rest stay pinned and hold the
                    // free ones through the edge lengths of the current frame.
                    bool anyFree = false;
                    for (int i = 0; i < c.clusterCount; i++)
                    {
                        var x = toWorld.MultiplyPoint3x4(vs[c.rep[i]]);
                        c.X0[i] = x; c.X[i] = x;
                        c.free[i] = NearestGap(c, x, sc) < FreeZone * sc;
                        anyFree |= c.free[i];
                    }
                    // Pinned clusters refresh their sides every frame. A free cluster records only
                    // if nothing is stored yet, and the check reads only the first capsule's slot.
                    for (int i = 0; i < c.clusterCount; i++)
                        if (!c.free[i] || c.lastSide[i * 6].sqrMagnitude < 0.5f)
                            RecordSides(c, i, c.X0[i], sc);
                    if (anyFree)
                    {
                        // Lengths come from this frame's baked shape, so the solve keeps current
                        // edge lengths rather than bind lengths.
                        for (int i = 0; i < c.ea.Length; i++)
                            c.L[i] = Vector3.Distance(c.X0[c.ea[i]], c.X0[c.eb[i]]);
                        for (int it = 0; it < Iterations; it++)
                        {
                            for (int i = 0; i < c.clusterCount; i++)
                                if (c.free[i]) c.X[i] = Collide(c, c.rep[i], i, c.X[i], Margin, sc);
                            for (int i = 0; i < c.ea.Length; i++)
                            {
                                int a = c.ea[i], b = c.eb[i];
                                bool va = c.free[a], vb = c.free[b];
                                if (!va && !vb) continue;
                                var o = c.X[b] - c.X[a];
                                float m = o.magnitude;
                                if (m < 1e-7f) continue;
                                // For example, with m = 0.05 and L = 0.04, corr is 0.2 of o, which
                                // is 0.01 long. Two free ends each move 0.005, and a single free
                                // end moves the full 0.01.
                                var corr = o * ((m - c.L[i]) / m);
                                if (va && vb) { c.X[a] += corr * 0.5f; c.X[b] -= corr * 0.5f; }
                                else if (va) c.X[a] += corr;
                                else c.X[b] -= corr;
                            }
                        }
                        // A final push with no margin. Points left at the margin radius stay
                        // there; points pulled inside by the constraints go back to the surface.
                        for (int i = 0; i < c.clusterCount; i++)
                            if (c.free[i]) c.X[i] = Collide(c, c.rep[i], i, c.X[i], 0f, sc);
                        for (int i = 0; i < c.clusterCount; i++)
                            if (c.free[i]) RecordSides(c, i, c.X[i], sc);
                        // Every vertex takes its cluster's displacement, so welded seam vertices
                        // move together.
                        for (int i = 0; i < vs.Count; i++)
                        {
                            int r = c.clusterOf[i];
                            if (!c.free[r]) continue;
                            var d = c.X[r] - c.X0[r];
                            if (d.sqrMagnitude > 1e-12f)
                                vs[i] = toSmr.MultiplyPoint3x4(toWorld.MultiplyPoint3x4(vs[i]) + d);
                        }
                    }
                }

                c.shown.SetVertices(vs);
                // The baked normals are reused unchanged for the moved vertices.
                c.shown.SetNormals(c.normals);
                c.shown.RecalculateBounds();
                // The proxy's local scale cancels the parent's scale. With useScale the vertices
                // already carry the scale, so the world scale is 1. For example, a parent scale of
                // 2 gives a local scale of 0.5.
                var pscale = c.proxyT.parent ? c.proxyT.parent.lossyScale : Vector3.one;
                c.proxyT.SetPositionAndRotation(smr.transform.position, smr.transform.rotation);
                if (c.useScale)
                    c.proxyT.localScale = new Vector3(1 / pscale.x, 1 / pscale.y, 1 / pscale.z);
                else
                {
                    var l = smr.transform.lossyScale;
                    c.proxyT.localScale = new Vector3(l.x / pscale.x, l.y / pscale.y, l.z / pscale.z);
                }
                // Materials and the property block are copied every frame, so changes on the
                // original show on the proxy.
                c.mr.sharedMaterials = smr.sharedMaterials;
                smr.GetPropertyBlock(c.mpb);
                c.mr.SetPropertyBlock(c.mpb);
                c.mr.shadowCastingMode = smr.shadowCastingMode;
                c.mr.gameObject.layer = smr.gameObject.layer;
                c.mr.enabled = true;
                // The original stays enabled, so it can still be baked, but it draws nothing.
                smr.forceRenderingOff = true;
            }
        }

        /// <summary>
        /// Decides whether the baked vertices already carry the renderer's scale by
        /// comparing their bounds with the renderer bounds under both matrices.
        /// </summary>
        private static void Calibrate(Cloth c)
        {
            // Uses vertex 0 plus every seventh vertex, so it needs at least one baked vertex. A
            // tie favours useScale.
            float err(Matrix4x4 m)
            {
                var b = new Bounds(m.MultiplyPoint3x4(c.verts[0]), Vector3.zero);
                for (int i = 1; i < c.verts.Count; i += 7) b.Encapsulate(m.MultiplyPoint3x4(c.verts[i]));
                return (b.size - c.smr.bounds.size).sqrMagnitude;
            }
            var t = c.smr.transform;
            var rs = Matrix4x4.TRS(t.position, t.rotation, Vector3.one);
            var l2w = t.localToWorldMatrix;
            c.useScale = err(rs) <= err(l2w);
            c.calibrated = true;
        }

        /// <summary>
        /// The same matrix, and its inverse, maps verts to world space and back, so the calibration
        /// choice has to stay fixed.
        /// </summary>
        private static Matrix4x4 ToWorld(Cloth c)
        {
            var t = c.smr.transform;
            return c.useScale ? Matrix4x4.TRS(t.position, t.rotation, Vector3.one) : t.localToWorldMatrix;
        }

        /// <summary>
        /// Fraction along the upper-leg segment below which it is ignored. For example, 0.12 of the
        /// hip-to-knee length.
        /// </summary>
        private const float ThighStart = 0.12f;

        /// <summary>
        /// Two passes run over all capsules, so a point pushed from one capsule into another is
        /// pushed again; the last capsule tested wins. Margin is added before scaling.
        /// </summary>
        private Vector3 Collide(Cloth c, int vtx, int particle, Vector3 p, float extra, float sc)
        {
            int n = legs.Count;
            for (int pass = 0; pass < 2; pass++)
                for (int s = 0; s < n; s++)
                {
                    var d = B[s] - A[s];
                    float tRaw = Vector3.Dot(p - A[s], d)
                        / Mathf.Max(d.sqrMagnitude, 1e-8f);
                    float t = Mathf.Clamp01(tRaw);
                    int kind = legs[s].kind;
                    // No upper-leg capsule near the hip.
                    if (kind == 0 && tRaw < ThighStart) continue;
                    float r = (Mathf.Lerp(c.radii[kind, 0], c.radii[kind, 1], t) + extra) * sc;
                    var q = A[s] + d * t;
                    var o = p - q;
                    float m = o.magnitude;
                    if (m >= r) continue;
                    // The outward direction comes from the recorded side of the
                    // particle, or else from the vertex's rest-pose side.
                    var nrm = (particle >= 0 && c.lastSide[particle * 6 + s].sqrMagnitude > .5f)
                        ? legs[s].a.rotation * c.lastSide[particle * 6 + s]
                        : legs[s].a.rotation * c.side[vtx * n + s];
                    var axis = d.sqrMagnitude > 1e-8f ? d.normalized : Vector3.up;
                    // Between the ends, the push is made purely radial. At an end cap, the full
                    // direction is kept so the point can leave past the end.
                    if (t > 0f && t < 1f) nrm -= axis * Vector3.Dot(nrm, axis);
                    var out1 = m > 1e-5f ? o / m : nrm.normalized;
                    // If the actual offset points against the stored side, the point has crossed
                    // through the leg, so it is sent back out on the stored side.
                    if (Vector3.Dot(out1, nrm) < 0f && nrm.sqrMagnitude > 1e-6f) out1 = nrm.normalized;
                    // The point ends exactly on that capsule's surface.
                    p = q + out1 * r;
                }
            return p;
        }

        private void RecordSides(Cloth c, int k, Vector3 p, float sc)
        {
            for (int s = 0; s < legs.Count && s < 6; s++)
            {
                var d = B[s] - A[s];
                float t = Mathf.Clamp01(Vector3.Dot(p - A[s], d)
                    / Mathf.Max(d.sqrMagnitude, 1e-8f));
                int kind = legs[s].kind;
                float r = Mathf.Lerp(c.radii[kind, 0], c.radii[kind, 1], t) * sc;
                var o = p - (A[s] + d * t);
                // Points inside about 0.99 r are skipped, so only positions outside the capsule
                // set a side.
                if (o.sqrMagnitude < r * r * .98f) continue;
                c.lastSide[k * 6 + s] = Quaternion.Inverse(legs[s].a.rotation) * o.normalized;
            }
        }

        /// <summary>Distance from the point to the nearest leg capsule surface;
        /// negative inside a capsule.</summary>
        private float NearestGap(Cloth c, Vector3 p, float sc)
        {
            float g = float.MaxValue;
            for (int s = 0; s < legs.Count; s++)
            {
                var d = B[s] - A[s];
                float tRaw = Vector3.Dot(p - A[s], d) / Mathf.Max(d.sqrMagnitude, 1e-8f);
                float t = Mathf.Clamp01(tRaw);
                int kind = legs[s].kind;
                // Skips the hip part the same way Collide does. If every capsule is skipped, the
                // gap stays float.MaxValue and the cluster is not free.
                if (kind == 0 && tRaw < ThighStart) continue;
                float r = Mathf.Lerp(c.radii[kind, 0], c.radii[kind, 1], t) * sc;
                g = Mathf.Min(g, Vector3.Distance(p, A[s] + d * t) - r);
            }
            return g;
        }

        private static void Bake(Cloth c)
        {
            // Refills the reused verts and normals lists in place.
            c.smr.BakeMesh(c.baked);
            c.baked.GetVertices(c.verts);
            c.baked.GetNormals(c.normals);
        }

        /// <summary>
        /// Gives drawing back to the original renderers and hides the proxies.
        /// </summary>
        private void OnDisable()
        {
            foreach (var c in cloths)
            {
                if (c.mr) c.mr.enabled = false;
                if (c.smr) c.smr.forceRenderingOff = false;
            }
        }

        /// <summary>
        /// Destroys the proxy objects and the two meshes created in Start.
        /// </summary>
        private void OnDestroy()
        {
            foreach (var c in cloths)
            {
                if (c.proxyT) Object.Destroy(c.proxyT.gameObject);
                if (c.baked) Object.Destroy(c.baked);
                if (c.shown) Object.Destroy(c.shown);
            }
        }

        /// <summary>
        /// 0: per-vertex projection only.
        /// Any other value: cluster solve with distance constraints.
        /// </summary>
        public static int Mode = 3;
    }
}
