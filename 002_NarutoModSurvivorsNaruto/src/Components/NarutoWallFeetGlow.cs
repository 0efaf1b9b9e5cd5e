/*
 * Draws a glowing ring around each sole of the character while it is on a wall or ceiling.
 * LateUpdate finds the model, creates a core line, a halo line and a point light per foot on first
 * use, then fades a shared level toward on or off. While visible, it picks a skinned renderer,
 * gets that renderer's two sole outlines from bind-pose mesh data through a per-renderer cache,
 * and re-skins the outline points to world space each frame to feed both lines and place the
 * light. Build needs a readable mesh with head, ankle and toe bones; otherwise null is cached and
 * nothing is drawn.
 */
using UnityEngine;
using RoR2;
using SurvivorFramework.Movement;
using SurvivorFramework.Forms;
using System.Collections.Generic;

namespace NarutoMod.Survivors.Naruto.Components
{
    // Lines circling Naruto's soles while he walks on a wall/ceiling. Each ring is the convex
    // outline of the lowest vertices of the foot skin, skinned every frame so it follows the
    // animated mesh, drawn as a closed line loop.
    [UnityEngine.DefaultExecutionOrder(32000)] // runs late, after the pose is set for the frame
    public class NarutoWallFeetGlow : MonoBehaviour
    {
        private const float SoleBand = 0.015f;  // foot verts within this of the lowest height count as sole
        /// <summary>
        /// Caps line positions per ring; a hull with more points is thinned by even sampling in
        /// Build.
        /// </summary>
        private const int MaxPoints = 40;

        private CharacterBody body;
        private SurfaceWalker walker;
        private FormController forms;
        private Transform modelT;

        private class Outline
        {
            public Vector3[] verts, world;
            public BoneWeight[] weights;
        }

        /// <summary>
        /// Holds Build's result per renderer, including null for meshes that cannot yield outlines,
        /// so Build runs at most once per renderer.
        /// </summary>
        private readonly Dictionary<SkinnedMeshRenderer, Outline[]> cache = new Dictionary<SkinnedMeshRenderer, Outline[]>();
        /// <summary>
        /// The renderer whose outlines are currently in `outlines`; switching it reloads them from
        /// the cache or Build.
        /// </summary>
        private SkinnedMeshRenderer smr;
        private Outline[] outlines; // per foot: sole ring

        private class Foot { public LineRenderer core, halo; public Light light; }
        private Foot left, right;
        /// <summary>
        /// Fade value between 0 and 1 that scales line alpha and light intensity.
        /// </summary>
        private float level;

        /// <summary>
        /// Shared by all instances and created once, on the first frame the glow material exists.
        /// </summary>
        private static Material lineMat;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            walker = GetComponent<SurfaceWalker>();
            forms = GetComponent<FormController>();
        }

        /// <summary>
        /// A character with effective authority relies only on the walker's onWall flag. For any
        /// other character, contact is inferred instead: the model's up must be at least 40 degrees
        /// from world up, and a world-layer ray starting 0.3 above the feet along that up and
        /// reaching 0.6 back must hit, i.e. within about 0.3 beneath the feet.
        /// </summary>
        private bool OnSurface()
        {
            if (walker && walker.onWall) return true;
            if (!body || body.hasEffectiveAuthority || !modelT) return false;
            Vector3 n = modelT.up;
            if (Vector3.Angle(n, Vector3.up) < 40f) return false;
            return Physics.Raycast(body.footPosition + n * 0.3f, -n, 0.6f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
        }

        // A 4-texel wide white strip whose alpha falls off towards both edges, used as the
        // texture of the additive sole lines.
        private static Material LineMaterial()
        {
            if (lineMat) return lineMat;
            Material src = NarutoChakraAura.GlowMaterial;
            // Without the glow material nothing is built; LateUpdate returns early and retries the
            // next frame because left stays null.
            if (!src) return null;
            Texture2D tex = new Texture2D(4, 32, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, name = "texNarutoSoleLine" };
            for (int y = 0; y < 32; y++)
            {
                // v maps row centres onto -1..1 and alpha is exp(-5v²): about 0.995 at the two
                // middle rows (v = ±0.031) and about 0.009 at the edge rows (v = ±0.969).
                float v = (y + 0.5f) / 32f * 2f - 1f;
                float a = Mathf.Exp(-v * v * 5f);
                for (int x = 0; x < 4; x++) tex.SetPixel(x, y, new Color(1f, 1f, 1f, a));
            }
            // Uploads without mipmaps and drops the CPU-side pixel copy.
            tex.Apply(false, true);
            lineMat = new Material(src) { name = "matNarutoSoleLine", mainTexture = tex };
            return lineMat;
        }

        /// <summary>
        /// Linear search by transform name; returns -1 when no slot matches or a slot is null.
        /// </summary>
        private static int BoneIndex(SkinnedMeshRenderer r, string name)
        {
            Transform[] b = r.bones;
            for (int i = 0; i < b.Length; i++) if (b[i] && b[i].name == name) return i;
            return -1;
        }

        private static Outline[] Build(SkinnedMeshRenderer r)
        {
            Mesh m = r.sharedMesh;
            // Vertex and weight arrays can only be read from a readable mesh.
            if (!m || !m.isReadable) return null;
            Matrix4x4[] bp = m.bindposes;
            int head = BoneIndex(r, "bone_Head");
            Outline[] feet = new Outline[2];
            Vector3[] verts = m.vertices;
            BoneWeight[] weights = m.boneWeights;
            if (weights == null || weights.Length != verts.Length || head < 0) return null;
            // Column 3 of an inverse bind pose is the bone's origin in mesh space at bind time.
            Vector3 ModelPos(int b) => bp[b].inverse.GetColumn(3);
            for (int f = 0; f < 2; f++)
            {
                // a = toe-to-head direction (the foot's up axis), n = ankle-to-toe projected
                // off a, b = their cross product; b/n span the sole plane.
                Vector3 a, n, b;
                string s = f == 0 ? "Left" : "Right";
                int ankle = BoneIndex(r, "bone_" + s + "Ankle"), toe = BoneIndex(r, "bone_" + s + "Toe");
                if (ankle < 0 || toe < 0) return null;
                a = (ModelPos(head) - ModelPos(toe)).normalized;
                n = Vector3.ProjectOnPlane(ModelPos(toe) - ModelPos(ankle), a).normalized;
                b = Vector3.Cross(a, n).normalized;

                // Foot skin = vertices weighted mostly to this foot's ankle/toe bones; the sole
                // is those within SoleBand of the lowest height along a, projected onto the
                // sole plane.
                List<int> foot = new List<int>();
                for (int v = 0; v < verts.Length; v++)
                {
                    BoneWeight w = weights[v];
                    // Adds the weights of whichever influences point at this foot's ankle or toe;
                    // for example 0.5 ankle + 0.3 toe + 0.2 shin gives 0.8, so the vertex counts
                    // as foot.
                    float fw = ((w.boneIndex0 == ankle || w.boneIndex0 == toe) ? w.weight0 : 0f)
                             + ((w.boneIndex1 == ankle || w.boneIndex1 == toe) ? w.weight1 : 0f)
                             + ((w.boneIndex2 == ankle || w.boneIndex2 == toe) ? w.weight2 : 0f)
                             + ((w.boneIndex3 == ankle || w.boneIndex3 == toe) ? w.weight3 : 0f);
                    if (fw > 0.6f) foot.Add(v);
                }
                // Too few foot vertices on either foot aborts the whole build, so neither ring is
                // shown.
                if (foot.Count < 8) return null;
                float minH = float.MaxValue;
                foreach (int v in foot) minH = Mathf.Min(minH, Vector3.Dot(verts[v], a));
                List<int> band = foot.FindAll(i => Vector3.Dot(verts[i], a) < minH + SoleBand);
                List<(Vector2 xy, int vert)> pts = new List<(Vector2, int)>();
                foreach (int v in band) pts.Add((new Vector2(Vector3.Dot(verts[v], b), Vector3.Dot(verts[v], n)), v));

                // Plain 2D convex hull (Andrew's monotone chain).
                pts.Sort((p, q) => p.xy.x != q.xy.x ? p.xy.x.CompareTo(q.xy.x) : p.xy.y.CompareTo(q.xy.y));
                // z component of (sA − o) × (sB − o); positive for a counter-clockwise turn, so
                // popping on ≤ 0 also removes collinear points.
                static float Cross((Vector2 xy, int) o, (Vector2 xy, int) sA, (Vector2 xy, int) sB) => (sA.xy.x - o.xy.x) * (sB.xy.y - o.xy.y) - (sA.xy.y - o.xy.y) * (sB.xy.x - o.xy.x);
                List<(Vector2 xy, int vert)> hull = new List<(Vector2, int)>();
                foreach (var p in pts)
                {
                    while (hull.Count >= 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0) hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                // The second pass may not pop below this count, so the hull built by the first
                // pass stays intact.
                int lowerEnd = hull.Count + 1;
                for (int i = pts.Count - 2; i >= 0; i--)
                {
                    var p = pts[i];
                    while (hull.Count >= lowerEnd && Cross(hull[hull.Count - 2], hull[hull.Count - 1], p) <= 0) hull.RemoveAt(hull.Count - 1);
                    hull.Add(p);
                }
                // The second pass ends on the first sorted point again; it is dropped because the
                // looped LineRenderer closes the ring itself.
                if (hull.Count > 1) hull.RemoveAt(hull.Count - 1);
                // A band of fewer than three distinct points, or of collinear points, gives no
                // area to outline.
                if (hull.Count < 3) return null;

                // At most MaxPoints hull vertices, evenly picked, make up the ring.
                int k = Mathf.Min(MaxPoints, hull.Count);
                Outline o = new Outline { verts = new Vector3[k], weights = new BoneWeight[k], world = new Vector3[k] };
                // Each point is pushed slightly outward from the hull's centroid and down along a.
                Vector3 center = Vector3.zero;
                foreach (var p in hull) center += verts[p.vert];
                center /= hull.Count;
                for (int i = 0; i < k; i++)
                {
                    // Picks hull index floor(i·count/k); with 50 hull points and k = 40, i = 1
                    // gives 1 and i = 39 gives 48, skipping ten points evenly. With count ≤ 40, k
                    // equals count and every point is used once.
                    int idx = hull[Mathf.FloorToInt((float)(i * hull.Count) / k)].vert;
                    Vector3 v0 = verts[idx];
                    Vector3 p = Vector3.ProjectOnPlane(v0 - center, a).normalized;
                    // Moves the point 0.003 outward within the sole plane and 0.002 against a, so
                    // the ring sits just outside and below the skin.
                    o.verts[i] = v0 + p * 0.003f - a * 0.002f;
                    // The source vertex's weights are kept so the ring point follows the same
                    // bones.
                    o.weights[i] = weights[idx];
                }
                feet[f] = o;
            }
            return feet;
        }

        // World-space position of one model-space vertex, skinned with the current bone
        // transforms. Only as many weights as the skin quality allows are used, renormalized
        // by their sum; missing or zero-weight bones are skipped.
        private static Vector3 Skin(SkinnedMeshRenderer r, Matrix4x4[] bp, Vector3 v, BoneWeight w)
        {
            Transform[] bones = r.bones;
            // The renderer's own skin quality wins; on Auto, the project-wide skin weight setting
            // decides.
            int limit = r.quality == SkinQuality.Bone1 ? 1
                      : r.quality == SkinQuality.Bone2 ? 2
                      : r.quality == SkinQuality.Bone4 ? 4
                      : QualitySettings.skinWeights == SkinWeights.OneBone ? 1
                      : QualitySettings.skinWeights == SkinWeights.TwoBones ? 2 : 4;
            float w0 = w.weight0, w1 = limit > 1 ? w.weight1 : 0f, w2 = limit > 2 ? w.weight2 : 0f, w3 = limit > 3 ? w.weight3 : 0f;
            float sum = w0 + w1 + w2 + w3;
            // With no usable weight (e.g. Bone1 quality and weight0 of 0), the world origin is
            // returned.
            if (sum <= 1e-5f) return Vector3.zero;
            Vector3 p = Vector3.zero;
            void Add(int bi, float wt)
            {
                if (wt <= 0f || bi < 0 || bi >= bones.Length || !bones[bi]) return;
                // Bone world matrix times bind pose maps the mesh-space vertex to world space,
                // scaled by the renormalized weight; with Bone2 and weights 0.6/0.3 the shares
                // become 0.667/0.333.
                p += (bones[bi].localToWorldMatrix * bp[bi]).MultiplyPoint3x4(v) * (wt / sum);
            }
            Add(w.boneIndex0, w0); Add(w.boneIndex1, w1); Add(w.boneIndex2, w2); Add(w.boneIndex3, w3);
            return p;
        }

        // The renderer to skin this frame: the cached one if still enabled+active, else the
        // highest-vertex-count enabled renderer that has the foot bones.
        private SkinnedMeshRenderer ActiveRenderer()
        {
            if (smr && smr.enabled && smr.gameObject.activeInHierarchy) return smr;
            SkinnedMeshRenderer best = null;
            int bestV = -1;
            // Inactive children are skipped; only the left toe bone is checked, and on equal
            // vertex counts the first renderer found is kept.
            foreach (var r in modelT.GetComponentsInChildren<SkinnedMeshRenderer>(false))
            {
                if (!r.enabled || !r.sharedMesh || BoneIndex(r, "bone_LeftToe") < 0) continue;
                int v = r.sharedMesh.vertexCount;
                if (v > bestV) { bestV = v; best = r; }
            }
            return best;
        }

        private void LateUpdate()
        {
            if (!body) return;
            // The model transform is looked up every frame until the locator provides one.
            if (!modelT)
            {
                ModelLocator ml = body.modelLocator;
                modelT = ml ? ml.modelTransform : null;
                if (!modelT) return;
            }
            // Both feet are created together, so checking left alone is enough.
            if (left == null)
            {
                Material mat = LineMaterial();
                if (!mat) return;
                left = Make(mat);
                right = Make(mat);
            }
            CharacterModel cm = modelT.GetComponent<CharacterModel>();
            bool hidden = cm && cm.invisibilityCount > 0;
            bool on = OnSurface() && !hidden;
            // Rises at 6 per second (about 0.17 s to full) and falls at 3 per second (about 0.33 s
            // to nothing).
            level = Mathf.MoveTowards(level, on ? 1f : 0f, Time.deltaTime * (on ? 6f : 3f));
            // Keeps the lines and lights on while fading out after contact ends.
            bool show = level > 0.01f;

            if (show)
            {
                SkinnedMeshRenderer cur = ActiveRenderer();
                if (cur != smr)
                {
                    smr = cur;
                    outlines = null;
                    if (cur && !cache.TryGetValue(cur, out outlines)) { outlines = Build(cur); cache[cur] = outlines; }
                }
                // No renderer, or a mesh Build rejected, hides everything for this frame.
                if (outlines == null) show = false;
            }

            // Light blue aura color; the core line is lightened towards white.
            Color aura = new Color(0.35f, 0.68f, 1f);
            // Oscillates between 0.7 and 1.0 at 9 rad/s, a period of about 0.7 s.
            float pulse = 0.85f + 0.15f * Mathf.Sin(Time.time * 9f);
            // Fetched once per frame for both feet; show being true implies smr and outlines are
            // set.
            Matrix4x4[] bp = show ? smr.sharedMesh.bindposes : null;

            for (int f = 0; f < 2; f++)
            {
                Foot ft = f == 0 ? left : right;
                ft.core.enabled = show;
                ft.halo.enabled = show;
                ft.light.enabled = show;
                if (!show) continue;
                Outline o = outlines[f];
                Vector3 center = Vector3.zero;
                // Every ring point is re-skinned each frame; center is the mean of their world
                // positions.
                for (int i = 0; i < o.verts.Length; i++) { o.world[i] = Skin(smr, bp, o.verts[i], o.weights[i]); center += o.world[i]; }
                center /= o.verts.Length;
                // Resized only when the ring size differs from the current count; new lines start
                // at 3.
                if (ft.core.positionCount != o.world.Length) { ft.core.positionCount = o.world.Length; ft.halo.positionCount = o.world.Length; }
                ft.core.SetPositions(o.world);
                ft.halo.SetPositions(o.world);
                // Moves 45% of the way to white, giving roughly (0.64, 0.82, 1).
                Color cIn = Color.Lerp(aura, Color.white, 0.45f);
                cIn.a = level * pulse;
                ft.core.startColor = ft.core.endColor = cIn;
                Color cOut = aura; cOut.a = 0.45f * level * pulse;
                ft.halo.startColor = ft.halo.endColor = cOut;
                // Sits 0.02 below the ring's centre along the model's up axis.
                ft.light.transform.position = center - modelT.up * 0.02f;
                ft.light.color = aura;
                ft.light.intensity = 0.7f * level * pulse;
            }
        }

        private Foot Make(Material mat)
        {
            // Both lines use the same material; the halo is about three times wider and has 45% of
            // the core's alpha.
            Foot f = new Foot { core = Line("NarutoSoleLine", mat, 0.014f), halo = Line("NarutoSoleHalo", mat, 0.045f) };
            GameObject lo = new GameObject("NarutoSoleLight");
            lo.transform.SetParent(transform, false);
            f.light = lo.AddComponent<Light>();
            f.light.type = LightType.Point;
            f.light.range = 0.45f;
            f.light.shadows = LightShadows.None;
            f.light.enabled = false;
            return f;
        }

        private LineRenderer Line(string name, Material mat, float width)
        {
            GameObject go = new GameObject(name);
            // Parented to this object for cleanup only; positions are world space, so the parent
            // does not offset them.
            go.transform.SetParent(transform, false);
            LineRenderer lr = go.AddComponent<LineRenderer>();
            lr.sharedMaterial = mat;
            lr.useWorldSpace = true;
            // Closes the hull ring back to its first point.
            lr.loop = true;
            lr.positionCount = 3;
            lr.widthMultiplier = width;
            lr.numCornerVertices = 2;
            lr.numCapVertices = 0;
            lr.textureMode = LineTextureMode.Stretch;
            // lines face the camera so they keep their width from any view angle
            lr.alignment = LineAlignment.View;
            lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            lr.receiveShadows = false;
            lr.enabled = false;
            return go.GetComponent<LineRenderer>();
        }

        /// <summary>
        /// Destroys the created lines and lights along with this component.
        /// </summary>
        private void OnDestroy()
        {
            Foot[] all = { left, right };
            foreach (Foot f in all)
            {
                if (f == null) continue;
                if (f.core) Destroy(f.core.gameObject);
                if (f.halo) Destroy(f.halo.gameObject);
                if (f.light) Destroy(f.light.gameObject);
            }
        }
    }
}
