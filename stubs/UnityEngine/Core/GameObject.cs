// Stand-in for Unity (GameObject), written for this project from its callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

    public partial class GameObject : Object
    {
        internal readonly List<Component> comps = new List<Component>();
        internal bool outOfScene;
        bool active = true;
        public int layer;

        public Transform transform { get; private set; }

        public GameObject(string name) : this(name, typeof(Transform)) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            StandInHost.objects.Add(this);
            AttachNew(typeof(Transform));
            foreach (var t in components) AddComponent(t);
        }

        GameObject(string name, bool bare) { this.name = name; StandInHost.objects.Add(this); }

        // An object under construction out of the scene (a copy being made, a bundle prefab): no messages yet.
        internal static GameObject Bare(string name) => new GameObject(name, true) { outOfScene = true };

        // A prefab (template) is out of the scene: it gets no messages and is not found by the scene queries.
        public bool isPrefab
        {
            get
            {
                for (var t = transform; t != null; t = t.parent) if (t.gameObject.outOfScene) return true;
                return false;
            }
        }

        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            StandInHost.RefreshTree(this);
        }

        internal Component AttachNew(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            if (c is Transform t)
            {
                if (transform != null) { transform.MoveTo(t); comps[comps.IndexOf(transform)] = t; StandInHost.components.Remove(transform); transform.destroyed = true; }
                else comps.Insert(0, t);
                transform = t;
            }
            else comps.Add(c);
            StandInHost.components.Add(c);
            return c;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform) || (transform != null && type == transform.GetType())) return transform;
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var need in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
                    if (need != null && GetComponent(need) == null) AddComponent(need);
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && GetComponent(type) != null)
            {
                Debug.LogError("Can't add component '" + type.Name + "' to " + name + " because such a component is already added to the game object!");
                return null;
            }
            var c = AttachNew(type);
            StandInHost.Refresh(c);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (var c in comps) if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (var c in comps) if (c is T t) return t;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var c in comps) if (c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            var own = GetComponent<T>();
            if (own != null) return own;
            foreach (var child in transform.children)
            {
                var found = child.gameObject.GetComponentInChildren<T>(includeInactive);
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in comps) if (c is T t) list.Add(t);
            foreach (var child in transform.children) child.gameObject.Collect(list, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        /// <summary>
        /// Unlike Unity, the Cylinder gets a BoxCollider here (Unity gives it a CapsuleCollider),
        /// Plane and Quad get no collider (Unity gives each a MeshCollider), and the mesh is a
        /// blank placeholder named after the shape rather than a built-in mesh.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            switch (type)
            {
                case PrimitiveType.Sphere: go.AddComponent<SphereCollider>(); break;
                case PrimitiveType.Capsule: go.AddComponent<CapsuleCollider>(); break;
                case PrimitiveType.Plane: case PrimitiveType.Quad: break;
                default: go.AddComponent<BoxCollider>(); break;
            }
            go.AddComponent<MeshFilter>().sharedMesh = StandInHost.Placeholder<Mesh>(type.ToString());
            go.AddComponent<MeshRenderer>().sharedMaterial = StandInHost.Placeholder<Material>("Default-Material");
            return go;
        }
    }
}
