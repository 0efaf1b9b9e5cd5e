// Stand-in for Unity (Physics queries and the rigidbody step), written for this project from its callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Physics
    {
        public const int DefaultRaycastLayers = ~4;
        public const int AllLayers = -1;
        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        /// <summary>
        /// Unity advances rigidbodies itself at each fixed step. In this stub they move only when
        /// this is called.
        /// </summary>
        public static void StandInStep(float dt)
        {
            foreach (var rb in Rigidbody.all.ToArray())
                if (rb && rb.gameObject.activeInHierarchy) rb.Step(dt);
        }

        static List<Collider> Candidates(int layerMask, QueryTriggerInteraction qti)
        {
            var list = new List<Collider>();
            foreach (var c in Collider.all)
            {
                if (!c || !c.enabled || !c.gameObject.activeInHierarchy) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                // UseGlobal is treated like Collide here, so triggers are hit. That matches Unity
                // only while Physics.queriesHitTriggers keeps its default of true.
                if (c.isTrigger && qti == QueryTriggerInteraction.Ignore) continue;
                list.Add(c);
            }
            return list;
        }

        static bool CastOne(Collider c, Vector3 o, Vector3 dir, float R, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Vector3 d = dir.normalized;
            if (d == Vector3.zero) return false;
            PhysShape s = c.Shape();
            if (s.Inside(o, R)) return false;
            float t = s.Cast(o, d, R);
            if (!(t <= maxDistance)) return false;
            Vector3 p = o + d * t, contact = s.Closest(p);
            hit = new RaycastHit { collider = c, distance = t, normal = s.Normal(p, contact), point = R > 0f ? contact : p };
            return true;
        }

        static List<RaycastHit> CastAll(Vector3 o, Vector3 dir, float R, float maxDistance, int layerMask, QueryTriggerInteraction qti)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Candidates(layerMask, qti))
                if (CastOne(c, o, dir, R, maxDistance, out var h)) hits.Add(h);
            return hits;
        }

        static bool CastFirst(Vector3 o, Vector3 dir, float R, float maxDistance, int layerMask, QueryTriggerInteraction qti, out RaycastHit hit)
        {
            hit = default;
            bool any = false;
            foreach (var h in CastAll(o, dir, R, maxDistance, layerMask, qti))
                if (!any || h.distance < hit.distance) { hit = h; any = true; }
            return any;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out _);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastAll(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(start, end - start, 0f, (end - start).magnitude, layerMask, queryTriggerInteraction, out _);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastFirst(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CastAll(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction).ToArray();

        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            bool any = false;
            foreach (var h in CapsuleCastAll(point1, point2, radius, direction, maxDistance, layerMask, queryTriggerInteraction))
                if (!any || h.distance < hitInfo.distance) { hitInfo = h; any = true; }
            return any;
        }
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            Vector3 d = direction.normalized;
            if (d == Vector3.zero) return hits.ToArray();
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
            {
                PhysShape s = c.Shape();
                float gap = s.SegDist(point1, point2, out float u) - radius;
                if (gap <= 0f) continue;
                float t = 0f;
                // The sweep steps forward by the current gap, at most 200 times, and gives no hit
                // for a collider still more than 1e-4 away after that. Unity computes the capsule
                // sweep directly.
                for (int i = 0; i < 200 && gap > 1e-4f && t <= maxDistance; i++)
                {
                    t += gap;
                    gap = s.SegDist(point1 + d * t, point2 + d * t, out u) - radius;
                }
                if (gap > 1e-4f || t > maxDistance) continue;
                Vector3 p = Vector3.LerpUnclamped(point1, point2, u) + d * t, contact = s.Closest(p);
                hits.Add(new RaycastHit { collider = c, distance = t, point = contact, normal = s.Normal(p, contact) });
            }
            return hits.ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlap(PhysShape.Capsule(position, position, radius), layerMask, queryTriggerInteraction).ToArray();
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlap(PhysShape.Box(center, Norm(orientation), halfExtents), layerMask, queryTriggerInteraction).ToArray();

        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlap(PhysShape.Capsule(start, end, radius), layerMask, queryTriggerInteraction).Count > 0;

        static Quaternion Norm(Quaternion q) => q.x == 0f && q.y == 0f && q.z == 0f && q.w == 0f ? Quaternion.identity : q.normalized;

        static List<Collider> Overlap(PhysShape q, int layerMask, QueryTriggerInteraction qti)
        {
            var list = Candidates(layerMask, qti);
            list.RemoveAll(c => !c.Shape().Overlaps(q));
            return list;
        }
    }
}
