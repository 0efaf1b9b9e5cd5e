// Stand-in for Unity (ScriptableObject and the placeholder art: Shader, Material, Texture, Sprite, Mesh), written for this project from its callers.
// Nothing is drawn: the assets hold what the code sets and give it back.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var o = (ScriptableObject)Activator.CreateInstance(type, true);
            StandInHost.Send(o, "Awake");
            StandInHost.Send(o, "OnEnable");
            return o;
        }
    }

    public partial class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>
        /// Fixed at true here, while Unity reports whether the shader can run on the current
        /// graphics hardware.
        /// </summary>
        public bool isSupported => true;

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    // A placeholder shader declares every property, so HasProperty is true and values read back.
    public partial class Material : Object
    {
        Dictionary<string, object> values = new Dictionary<string, object>();
        HashSet<string> keywords = new HashSet<string>();

        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values = new Dictionary<string, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
        }

        internal override Object CloneAsset()
        {
            var m = (Material)base.CloneAsset();
            m.values = new Dictionary<string, object>(values);
            m.keywords = new HashSet<string>(keywords);
            return m;
        }

        T Get<T>(string n, T otherwise) => values.TryGetValue(n, out var v) ? (T)v : otherwise;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => Get<Texture>("_MainTex", null); set => values["_MainTex"] = value; }

        public bool HasProperty(string n) => true;
        public void SetColor(string n, Color value) => values[n] = value;
        public Color GetColor(string n) => Get(n, Color.white);
        public void SetFloat(string n, float value) => values[n] = value;
        public float GetFloat(string n) => Get(n, 0f);
        public void SetInt(string n, int value) => values[n] = (float)value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public partial class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public partial class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        /// <summary>
        /// The format and mip-chain arguments are ignored here, while Unity uses them for the pixel
        /// layout and the mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) => Resize(width, height);

        internal void Resize(int w, int h) { width = w; height = h; pixels = new Color[w * h]; }

        internal override Object CloneAsset()
        {
            var t = (Texture2D)base.CloneAsset();
            t.pixels = (Color[])pixels.Clone();
            return t;
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < colors.Length && i < pixels.Length; i++) pixels[i] = colors[i];
        }

        /// <summary>
        /// Both overloads do nothing here, while Unity uploads the changed pixels to the graphics
        /// card.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public static partial class ImageConversion
    {
        // Takes the size from a PNG's header; the pixels stay blank (nothing is drawn).
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            // Only PNG data is accepted, unlike Unity, which also decodes JPG. Width and height
            // are read as big-endian ints from the IHDR fields at offsets 16 and 20.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            int Int(int at) => data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
            tex.Resize(Int(16), Int(20));
            return true;
        }
    }

    public partial class Sprite : Object
    {
        public Texture2D texture { get; internal set; }
    }

    public partial struct BoneWeight
    {
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
        public float weight0, weight1, weight2, weight3;
    }

    // Mesh data is kept in arrays that are copied in and out, as Unity's accessors do.
    public partial class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], normals = new Vector3[0];
        int[] tris = new int[0];
        Color32[] cols = new Color32[0];
        Matrix4x4[] binds = new Matrix4x4[0];
        BoneWeight[] weights = new BoneWeight[0];

        /// <summary>
        /// Fixed at true, while Unity reports whether the mesh's data can be read from script.
        /// </summary>
        public bool isReadable => true;
        public int vertexCount => verts.Length;
        public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
        public int[] triangles { get => (int[])tris.Clone(); set => tris = (int[])value.Clone(); }
        public Color32[] colors32 { get => (Color32[])cols.Clone(); set => cols = value == null ? new Color32[0] : (Color32[])value.Clone(); }
        public Matrix4x4[] bindposes { get => (Matrix4x4[])binds.Clone(); set => binds = (Matrix4x4[])value.Clone(); }
        public BoneWeight[] boneWeights { get => (BoneWeight[])weights.Clone(); set => weights = (BoneWeight[])value.Clone(); }

        public void GetVertices(List<Vector3> into) { into.Clear(); into.AddRange(verts); }
        public void SetVertices(List<Vector3> from) => verts = from.ToArray();
        public void GetNormals(List<Vector3> into) { into.Clear(); into.AddRange(normals); }
        public void SetNormals(List<Vector3> from) => normals = from.ToArray();
        public void MarkDynamic() { }

        /// <summary>
        /// Nothing is computed here, while Unity recomputes the bounds from the vertices.
        /// </summary>
        public void RecalculateBounds() { }
    }
}
