// Stand-in for Unity (Object: identity, destroyed-is-null, Instantiate, Destroy), written for this project from its callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Object
    {
        static int nextId;
        int id = ++nextId;
        string objName = "";
        internal bool destroyed;

        public string name
        {
            get => this is Component c ? c.gameObject?.name : objName;
            set { if (this is Component c) c.gameObject.name = value; else objName = value; }
        }

        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object o) => o is Object x ? this == x : o == null && !Alive(this);
        public override int GetHashCode() => id;

        static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (!Alive(a) && !Alive(b));
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, true, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position, rotation);

        // Destroy is carried out at the end of the frame (or t seconds later); DestroyImmediate at once.
        public static void Destroy(Object obj, float t = 0f) { if (obj) StandInHost.QueueDestroy(obj, Time.time + t); }
        public static void DestroyImmediate(Object obj) { if (obj) StandInHost.DestroyNow(obj); }
        // Kept across StandInHost.Reset (the stand-in's scene change), as Unity keeps it across scene loads.
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target is Component c ? c.gameObject : null);
            // Any GameObject is added here, a child too, whereas Unity keeps only root GameObjects
            // and warns for a child; a kept child under an unkept root is still destroyed with
            // that root by Reset.
            if (go) StandInHost.kept.Add(go);
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components are searched, so asking for GameObject or an asset type such as a
            // ScriptableObject gives an empty array, unlike Unity, which finds any loaded object
            // of that type.
            var found = new List<T>();
            foreach (var c in StandInHost.components.ToArray())
                if (c is T t && !c.destroyed && !c.gameObject.isPrefab && c.gameObject.activeInHierarchy) found.Add(t);
            return found.ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object { var a = FindObjectsOfType<T>(); return a.Length > 0 ? a[0] : null; }

        // Assets (materials, meshes, scriptable objects...) are copied member by member.
        internal virtual Object CloneAsset()
        {
            var o = (Object)MemberwiseClone();
            o.id = ++nextId;
            return o;
        }

        static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                var o = original.CloneAsset();
                o.objName = original.objName + "(Clone)";
                if (o is ScriptableObject) { StandInHost.Send(o, "Awake"); StandInHost.Send(o, "OnEnable"); }
                return o;
            }
            var map = new Dictionary<object, object>(RefEq.Instance);
            var root = CopyTree(src, map);
            root.outOfScene = true; // until it is placed: no messages before the fields are copied
            root.name = src.name + "(Clone)";
            var pairs = new List<KeyValuePair<object, object>>(map);
            foreach (var kv in pairs)
                if (kv.Key is Component c && !(c is Transform && c.GetType() == typeof(Transform))) CopyFields(c, (Component)kv.Value, map);
            var rt = root.transform;
            if (parent != null)
            {
                if (pos.HasValue) { rt.SetParent(parent, true); rt.SetPositionAndRotation(pos.Value, rot.Value); }
                else if (worldStays) { rt.SetParent(parent, false); rt.SetPositionAndRotation(src.transform.position, src.transform.rotation); }
                else rt.SetParent(parent, false);
            }
            else if (pos.HasValue) rt.SetPositionAndRotation(pos.Value, rot.Value);
            else if (src.transform.parent != null) rt.SetPositionAndRotation(src.transform.position, src.transform.rotation);
            root.outOfScene = false;
            StandInHost.RefreshTree(root);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
        {
            var go = GameObject.Bare(src.name);
            go.layer = src.layer;
            map[src] = go;
            foreach (var c in src.comps)
            {
                var n = go.AttachNew(c.GetType());
                map[c] = n;
                if (c is Transform st)
                {
                    var nt = (Transform)n;
                    nt.localPosition = st.localPosition; nt.localRotation = st.localRotation; nt.localScale = st.localScale;
                }
                if (c is Behaviour b) ((Behaviour)n).enabled = b.enabled;
            }
            foreach (var child in src.transform.children)
                CopyTree(child.gameObject, map).transform.SetParent(go.transform, false);
            go.SetActive(src.activeSelf);
            go.outOfScene = false;
            return go;
        }

        // Core bookkeeping fields live in these types and are never copied.
        static readonly HashSet<Type> coreTypes = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform) };
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] Fields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var fs)) return fs;
            var list = new List<FieldInfo>();
            // Every instance field is copied, private ones too, unless it is [NonSerialized] or a
            // delegate; Unity's Instantiate copies only public and [SerializeField] fields, so
            // other private fields there keep the values a new instance starts with.
            for (var x = t; x != null && !coreTypes.Contains(x); x = x.BaseType)
                foreach (var f in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)) list.Add(f);
            return fieldCache[t] = list.ToArray();
        }

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Fields(src.GetType()))
            {
                object v = f.GetValue(src);
                if (v != null && KeepsOwn(v.GetType())) continue;
                f.SetValue(dst, CopyValue(v, map));
            }
        }

        // Dictionaries, sets, queues and the like are not carried over (as in Unity): the copy keeps its own.
        static bool KeepsOwn(Type t) => !t.IsArray && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && typeof(IEnumerable).IsAssignableFrom(t)
            && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>));

        // References into the copied hierarchy are remapped; arrays, lists, structs and [Serializable]
        // classes are copied member by member; anything else is shared.
        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            // Seen references are reused, so two fields pointing to one [Serializable] object
            // still share a single copy; Unity serializes such classes inline, giving each field
            // its own object.
            if (map.TryGetValue(v, out var done)) return done;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            if (v is IList l && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var e in l) nl.Add(CopyValue(e, map));
                return nl;
            }
            // A reference to a class that is not [Serializable], or to a System class, is shared
            // with the original here; Unity does not serialize such fields, so its copy keeps its
            // own value.
            if (!t.IsValueType && (!t.IsSerializable || t.Namespace?.StartsWith("System") == true)) return v;
            if (t.IsValueType && Plain(t)) return v;
            object n = t.IsValueType ? v : t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(t);
            if (!t.IsValueType) map[v] = n;
            foreach (var f in Fields(t)) f.SetValue(n, CopyValue(f.GetValue(v), map));
            return n;
        }

        sealed class RefEq : IEqualityComparer<object>
        {
            public static readonly RefEq Instance = new RefEq();
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(o);
        }

        static readonly Dictionary<Type, bool> plainCache = new Dictionary<Type, bool>();

        // A struct holding only numbers is copied as it is.
        static bool Plain(Type t)
        {
            if (plainCache.TryGetValue(t, out var p)) return p;
            plainCache[t] = true;
            p = true;
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!(f.FieldType.IsPrimitive || f.FieldType.IsEnum || (f.FieldType.IsValueType && Plain(f.FieldType)))) p = false;
            return plainCache[t] = p;
        }
    }
}
