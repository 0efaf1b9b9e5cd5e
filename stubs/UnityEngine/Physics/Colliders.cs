// Stand-in for Unity (Collider, BoxCollider, SphereCollider, CapsuleCollider, RaycastHit, LayerMask), written for this project from its callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();

        public bool enabled = true;
        public bool isTrigger;

        public Bounds bounds => Shape().Bounds();

        internal virtual PhysShape Shape() => PhysShape.Box(transform.position, transform.rotation, Vector3.zero);

        internal Vector3 WorldPoint(Vector3 local) => transform.position + transform.rotation * Vector3.Scale(local, transform.lossyScale);
        internal Vector3 AbsScale { get { Vector3 s = transform.lossyScale; return new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)); } }

        void OnEnable() { if (!all.Contains(this)) all.Add(this); }
        void OnDisable() => all.Remove(this);
        void OnDestroy() => all.Remove(this);
    }

    public partial class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        internal override PhysShape Shape() => PhysShape.Box(WorldPoint(center), transform.rotation, Vector3.Scale(size * 0.5f, AbsScale));
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        internal override PhysShape Shape()
        {
            Vector3 s = AbsScale, p = WorldPoint(center);
            return PhysShape.Capsule(p, p, radius * Math.Max(s.x, Math.Max(s.y, s.z)));
        }
    }

    public partial class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        public int direction = 1;
        internal override PhysShape Shape()
        {
            Vector3 s = AbsScale, axis = Vector3.zero;
            axis[direction] = 1f;
            float r = radius * Math.Max(s[(direction + 1) % 3], s[(direction + 2) % 3]);
            float half = Math.Max(0f, height * 0.5f * s[direction] - r);
            Vector3 p = WorldPoint(center), d = transform.rotation * axis * half;
            return PhysShape.Capsule(p - d, p + d, r);
        }
    }

    public partial struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
    }

    public partial struct LayerMask
    {
        int mask;
        public static implicit operator int(LayerMask m) => m.mask;
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };
    }

    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
}
