// Stand-in for Unity (physics geometry behind the colliders and queries), written for this project from its callers.
using System;

namespace UnityEngine
{
    internal struct PhysShape
    {
        public bool box;
        public Vector3 c, h;
        public Quaternion q;
        public Vector3 a, b;
        public float r;

        public static PhysShape Box(Vector3 c, Quaternion q, Vector3 h) => new PhysShape { box = true, c = c, q = q, h = h };
        public static PhysShape Capsule(Vector3 a, Vector3 b, float r) => new PhysShape { a = a, b = b, r = r, c = (a + b) * 0.5f, q = Quaternion.identity };

        public static Vector3 SegClosest(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l = Vector3.Dot(ab, ab);
            return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        public Vector3 Closest(Vector3 p)
        {
            if (box)
            {
                Vector3 l = Quaternion.Inverse(q) * (p - c);
                return c + q * new Vector3(Mathf.Clamp(l.x, -h.x, h.x), Mathf.Clamp(l.y, -h.y, h.y), Mathf.Clamp(l.z, -h.z, h.z));
            }
            Vector3 s = SegClosest(a, b, p), d = p - s;
            float m = d.magnitude;
            return m <= r ? p : s + d * (r / m);
        }

        public float Dist(Vector3 p) => (p - Closest(p)).magnitude;

        public bool Inside(Vector3 p, float R)
        {
            if (R > 0f) return Dist(p) < R;
            if (!box) return (p - SegClosest(a, b, p)).sqrMagnitude < r * r;
            Vector3 l = Quaternion.Inverse(q) * (p - c);
            return Math.Abs(l.x) < h.x && Math.Abs(l.y) < h.y && Math.Abs(l.z) < h.z;
        }

        public float SegDist(Vector3 p0, Vector3 p1, out float s)
        {
            float lo = 0f, hi = 1f;
            for (int i = 0; i < 40 && hi - lo > 1e-5f; i++)
            {
                float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                if (Dist(Vector3.LerpUnclamped(p0, p1, m1)) <= Dist(Vector3.LerpUnclamped(p0, p1, m2))) hi = m2; else lo = m1;
            }
            s = (lo + hi) * 0.5f;
            float d = Dist(Vector3.LerpUnclamped(p0, p1, s)), d0 = Dist(p0), d1 = Dist(p1);
            if (d0 < d) { d = d0; s = 0f; }
            if (d1 < d) { d = d1; s = 1f; }
            return d;
        }

        public Bounds Bounds()
        {
            if (!box)
            {
                var bb = new Bounds(a, Vector3.zero);
                bb.Encapsulate(b);
                bb.extents += new Vector3(r, r, r);
                return bb;
            }
            Vector3 x = q * new Vector3(h.x, 0f, 0f), y = q * new Vector3(0f, h.y, 0f), z = q * new Vector3(0f, 0f, h.z);
            Vector3 e = new Vector3(Math.Abs(x.x) + Math.Abs(y.x) + Math.Abs(z.x), Math.Abs(x.y) + Math.Abs(y.y) + Math.Abs(z.y), Math.Abs(x.z) + Math.Abs(y.z) + Math.Abs(z.z));
            return new Bounds(c, e * 2f);
        }

        public bool Overlaps(PhysShape o)
        {
            if (!o.box) return SegDist(o.a, o.b, out _) <= o.r;
            if (!box) return o.SegDist(a, b, out _) <= r;
            Vector3[] A = { q * Vector3.right, q * Vector3.up, q * Vector3.forward };
            Vector3[] B = { o.q * Vector3.right, o.q * Vector3.up, o.q * Vector3.forward };
            Vector3 t = o.c - c;
            for (int i = 0; i < 3; i++)
            {
                if (Separated(A[i], A, B, o, t) || Separated(B[i], A, B, o, t)) return false;
                for (int j = 0; j < 3; j++)
                {
                    Vector3 l = Vector3.Cross(A[i], B[j]);
                    if (l.sqrMagnitude > 1e-8f && Separated(l, A, B, o, t)) return false;
                }
            }
            return true;
        }

        bool Separated(Vector3 l, Vector3[] A, Vector3[] B, PhysShape o, Vector3 t)
        {
            float ra = h.x * Math.Abs(Vector3.Dot(A[0], l)) + h.y * Math.Abs(Vector3.Dot(A[1], l)) + h.z * Math.Abs(Vector3.Dot(A[2], l));
            float rb = o.h.x * Math.Abs(Vector3.Dot(B[0], l)) + o.h.y * Math.Abs(Vector3.Dot(B[1], l)) + o.h.z * Math.Abs(Vector3.Dot(B[2], l));
            return Math.Abs(Vector3.Dot(t, l)) > ra + rb;
        }

        // Distance along the unit direction d at which a sphere of radius R from o first touches the shape, or +inf.
        public float Cast(Vector3 o, Vector3 d, float R)
        {
            if (!box) return RayCapsule(o, d, a, b, r + R);
            Quaternion iq = Quaternion.Inverse(q);
            Vector3 lo = iq * (o - c), ld = iq * d;
            // A start inside the box gives 0 here, counted as a hit, for a ray and, through the
            // inflated slabs, for a sphere too; Unity's Raycast and SphereCast instead report no
            // hit for a collider they start inside. A capsule started inside gives +inf, which
            // matches Unity.
            if (R <= 0f) return Slab(lo, ld, h);
            float t = Math.Min(Slab(lo, ld, h + new Vector3(R, 0f, 0f)), Math.Min(Slab(lo, ld, h + new Vector3(0f, R, 0f)), Slab(lo, ld, h + new Vector3(0f, 0f, R))));
            for (int k = 0; k < 3; k++)
            {
                int i = (k + 1) % 3, j = (k + 2) % 3;
                for (int s = 0; s < 4; s++)
                {
                    Vector3 e0 = Vector3.zero;
                    e0[i] = (s & 1) == 0 ? h[i] : -h[i];
                    e0[j] = (s & 2) == 0 ? h[j] : -h[j];
                    Vector3 e1 = e0;
                    e0[k] = -h[k]; e1[k] = h[k];
                    t = Math.Min(t, RayCapsule(lo, ld, e0, e1, R));
                }
            }
            return t;
        }

        public Vector3 Normal(Vector3 p, Vector3 contact)
        {
            Vector3 n = p - contact;
            if (n.sqrMagnitude > 1e-10f) return n.normalized;
            if (!box) return (p - SegClosest(a, b, p)).normalized;
            Vector3 l = Quaternion.Inverse(q) * (p - c), f = Vector3.zero;
            int ax = 0;
            for (int i = 1; i < 3; i++) if (Math.Abs(l[i]) - h[i] > Math.Abs(l[ax]) - h[ax]) ax = i;
            f[ax] = l[ax] < 0f ? -1f : 1f;
            return q * f;
        }

        static float Slab(Vector3 o, Vector3 d, Vector3 h)
        {
            float tmin = 0f, tmax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f) { if (o[i] < -h[i] || o[i] > h[i]) return float.PositiveInfinity; continue; }
                float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
                if (t1 > t2) { float x = t1; t1 = t2; t2 = x; }
                tmin = Math.Max(tmin, t1);
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) return float.PositiveInfinity;
            }
            return tmin;
        }

        static float RaySphere(Vector3 o, Vector3 d, Vector3 c, float r)
        {
            Vector3 oc = o - c;
            float b = Vector3.Dot(oc, d), k = Vector3.Dot(oc, oc) - r * r, hh = b * b - k;
            if (hh < 0f) return float.PositiveInfinity;
            float t = -b - (float)Math.Sqrt(hh);
            return t >= 0f ? t : float.PositiveInfinity;
        }

        static float RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r)
        {
            float best = Math.Min(RaySphere(o, d, a, r), RaySphere(o, d, b, r));
            Vector3 ba = b - a, oa = o - a;
            float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
            float A = baba - bard * bard;
            if (baba > 1e-12f && A > 1e-9f * baba)
            {
                float B = baba * Vector3.Dot(d, oa) - baoa * bard, C = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba;
                float hh = B * B - A * C;
                if (hh >= 0f)
                {
                    float t = (-B - (float)Math.Sqrt(hh)) / A, y = baoa + t * bard;
                    if (t >= 0f && y > 0f && y < baba) best = Math.Min(best, t);
                }
            }
            return best;
        }
    }
}
