// Stand-in for Unity (renderers, mesh filter, material property block), written for this project from its callers.
// Nothing is drawn: the components hold what the code sets and give it back.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }

    public enum LineAlignment { View, TransformZ }

    public enum SkinQuality { Auto = 0, Bone1 = 1, Bone2 = 2, Bone4 = 4 }

    public enum SkinWeights { None = 0, OneBone = 1, TwoBones = 2, FourBones = 4, Unlimited = 255 }

    public static partial class QualitySettings
    {
        public static SkinWeights skinWeights = SkinWeights.FourBones;
    }

    public partial class MaterialPropertyBlock
    {
        readonly Dictionary<object, object> values = new Dictionary<object, object>();

        public void SetFloat(string name, float value) => values[name] = value;
        public void SetColor(string name, Color value) => values[name] = value;
        public void SetColor(int nameID, Color value) => values[nameID] = value;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            if (other != null) foreach (var kv in other.values) values[kv.Key] = kv.Value;
        }
    }

    public partial class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public bool forceRenderingOff { get; set; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        Material[] mats = new Material[0];
        [NonSerialized] MaterialPropertyBlock block;

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { if (mats.Length == 0) mats = new Material[1]; else mats = (Material[])mats.Clone(); mats[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])mats.Clone();
            set => mats = value == null ? new Material[0] : (Material[])value.Clone();
        }

        /// <summary>
        /// The bounds are a box centred on the transform position, sized by its lossy scale,
        /// whatever mesh is set. In Unity they are the world-space box around the rendered
        /// geometry.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.lossyScale);

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(block);

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (block == null) block = new MaterialPropertyBlock();
            block.CopyFrom(properties);
        }
    }

    public partial class MeshRenderer : Renderer
    {
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public bool updateWhenOffscreen { get; set; }
        public SkinQuality quality { get; set; }

        /// <summary>
        /// This stub writes only vertex positions and normals, skinned by bone weights alone, with
        /// no blend shapes. Unity's bake fills the whole target mesh, triangles included, with
        /// blend shape weights applied.
        /// </summary>
        public void BakeMesh(Mesh mesh)
        {
            var verts = new List<Vector3>();
            var normals = new List<Vector3>();
            if (sharedMesh)
            {
                sharedMesh.GetVertices(verts);
                sharedMesh.GetNormals(normals);
                BoneWeight[] w = sharedMesh.boneWeights;
                Matrix4x4[] bp = sharedMesh.bindposes;
                Transform[] b = bones;
                if (w.Length == verts.Count && bp.Length > 0)
                {
                    var m = new Matrix4x4[bp.Length];
                    Matrix4x4 toLocal = transform.localToWorldMatrix.inverse;
                    for (int i = 0; i < m.Length; i++) m[i] = i < b.Length && b[i] ? toLocal * b[i].localToWorldMatrix * bp[i] : Matrix4x4.identity;
                    for (int i = 0; i < verts.Count; i++)
                    {
                        BoneWeight x = w[i];
                        Vector3 v = verts[i], p = Vector3.zero, n = Vector3.zero, vn = i < normals.Count ? normals[i] : Vector3.zero;
                        foreach (var (bi, wt) in new[] { (x.boneIndex0, x.weight0), (x.boneIndex1, x.weight1), (x.boneIndex2, x.weight2), (x.boneIndex3, x.weight3) })
                        {
                            if (wt <= 0f || bi < 0 || bi >= m.Length) continue;
                            p += m[bi].MultiplyPoint3x4(v) * wt;
                            n += m[bi].MultiplyVector(vn) * wt;
                        }
                        verts[i] = p;
                        if (i < normals.Count) normals[i] = n.normalized;
                    }
                }
            }
            mesh.SetVertices(verts);
            mesh.SetNormals(normals);
        }
    }

    public partial class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public partial class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }
        public float widthMultiplier { get; set; } = 1f;
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public LineTextureMode textureMode { get; set; }
        public LineAlignment alignment { get; set; }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;

        public int positionCount
        {
            get => positions.Length;
            set => System.Array.Resize(ref positions, Mathf.Max(0, value));
        }

        public void SetPositions(Vector3[] points)
        {
            for (int i = 0; i < points.Length && i < positions.Length; i++) positions[i] = points[i];
        }
    }
}
