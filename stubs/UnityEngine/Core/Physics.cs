// Stand-in for Unity's physics queries (Unity is not available here): ray casts, sphere casts and overlaps against Box and Sphere colliders, with layer masks and triggers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    [Serializable]
    public struct LayerMask
    {
        /// <summary>
        /// Only Unity's built-in layer names are known, so a layer named in project settings gives
        /// -1 from NameToLayer and adds no bit in GetMask, unlike in Unity.
        /// </summary>
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", "Terrain" };
        int mask;
        /// <summary>
        /// The conversion goes only from int here, while Unity also converts a LayerMask back to
        /// int implicitly.
        /// </summary>
        public static implicit operator LayerMask(int i) => new LayerMask { mask = i };
        public static int NameToLayer(string layerName) => Array.IndexOf(names, layerName);
        public static int GetMask(params string[] layerNames)
        {
            int m = 0;
            foreach (string n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) m |= 1 << l;
            }
            return m;
        }
    }

    public abstract class Collider : Component
    {
        bool enabledFlag = true;
        public bool isTrigger;
        /// <summary>
        /// The setter works, but enabled cannot be read here, while Unity's Collider.enabled can
        /// be.
        /// </summary>
        public bool enabled { set => enabledFlag = value; }
        internal bool Live => enabledFlag && !destroyed && gameObject.inScene && gameObject.activeInHierarchy;
        public abstract Bounds bounds { get; }

        // Sweeps a sphere of radius r (0 for a ray) from o along unit d; the hit's point and normal are on this collider.
        internal abstract bool Sweep(Vector3 o, Vector3 d, float r, out float t, out Vector3 normal);
        internal abstract Vector3 Closest(Vector3 p);

        protected static float MaxAbs(float a, float b) => Mathf.Max(Mathf.Abs(a), Mathf.Abs(b));
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        Vector3 HalfExtents
        {
            get
            {
                Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
                return new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            }
        }

        public override Bounds bounds
        {
            get
            {
                Vector3 e = HalfExtents, c = transform.TransformPoint(center);
                Quaternion q = transform.rotation;
                Vector3 ax = q * new Vector3(e.x, 0, 0), ay = q * new Vector3(0, e.y, 0), az = q * new Vector3(0, 0, e.z);
                Vector3 ext = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x), Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
                return new Bounds(c, ext * 2);
            }
        }

        internal override Vector3 Closest(Vector3 p)
        {
            Quaternion q = transform.rotation;
            Vector3 c = transform.TransformPoint(center), e = HalfExtents;
            Vector3 l = Quaternion.Inverse(q) * (p - c);
            return c + q * Vector3.Max(-e, Vector3.Min(e, l));
        }

        internal override bool Sweep(Vector3 o, Vector3 d, float r, out float t, out Vector3 normal)
        {
            Quaternion q = transform.rotation, iq = Quaternion.Inverse(q);
            Vector3 c = transform.TransformPoint(center), e = HalfExtents;
            Vector3 lo = iq * (o - c), ld = iq * d;
            t = float.PositiveInfinity;
            normal = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                Vector3 ee = e;
                ee[axis] += r;
                if (Geometry.RayBox(lo, ld, ee, out float ti, out Vector3 ni) && ti < t)
                {
                    t = ti;
                    normal = ni;
                }
            }
            if (r > 0)
            {
                for (int axis = 0; axis < 3; axis++)
                {
                    for (int s = 0; s < 4; s++)
                    {
                        Vector3 a = new Vector3(), b;
                        int u = (axis + 1) % 3, v = (axis + 2) % 3;
                        a[u] = (s & 1) == 0 ? -e[u] : e[u];
                        a[v] = (s & 2) == 0 ? -e[v] : e[v];
                        b = a;
                        a[axis] = -e[axis];
                        b[axis] = e[axis];
                        if (Geometry.RayCapsule(lo, ld, a, b, r, out float ti, out Vector3 ni) && ti < t)
                        {
                            t = ti;
                            normal = ni;
                        }
                    }
                }
            }
            normal = q * normal;
            return !float.IsPositiveInfinity(t);
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        Vector3 WorldCenter => transform.TransformPoint(center);
        float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * MaxAbs(MaxAbs(s.x, s.y), s.z); } }
        public override Bounds bounds => new Bounds(WorldCenter, Vector3.one * WorldRadius * 2);
        internal override Vector3 Closest(Vector3 p)
        {
            Vector3 c = WorldCenter, d = p - c;
            return d.magnitude <= WorldRadius ? p : c + d.normalized * WorldRadius;
        }
        internal override bool Sweep(Vector3 o, Vector3 d, float r, out float t, out Vector3 normal)
        {
            Vector3 c = WorldCenter;
            bool hit = Geometry.RaySphere(o, d, c, WorldRadius + r, out t);
            normal = hit ? (o + d * t - c).normalized : Vector3.zero;
            return hit;
        }
    }

    static class Geometry
    {
        // Hits from outside only, as Unity's queries do not report a collider that the query starts inside.
        public static bool RayBox(Vector3 o, Vector3 d, Vector3 e, out float t, out Vector3 normal)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            normal = Vector3.zero;
            t = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < -e[i] || o[i] > e[i]) return false;
                    continue;
                }
                float t1 = (-e[i] - o[i]) / d[i], t2 = (e[i] - o[i]) / d[i];
                float sign = -1;
                if (t1 > t2)
                {
                    (t1, t2) = (t2, t1);
                    sign = 1;
                }
                if (t1 > tmin)
                {
                    tmin = t1;
                    normal = Vector3.zero;
                    normal[i] = sign;
                }
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            t = tmin;
            return tmin >= 0 && !float.IsNegativeInfinity(tmin);
        }

        public static bool RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, out float t)
        {
            Vector3 m = o - c;
            float b = Vector3.Dot(m, d), cc = m.sqrMagnitude - r * r;
            t = 0;
            if (cc < 0) return false;
            float disc = b * b - cc;
            if (b > 0 || disc < 0) return false;
            t = -b - MathF.Sqrt(disc);
            return true;
        }

        public static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float l = ab.sqrMagnitude;
            return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
        }

        public static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out Vector3 normal)
        {
            t = float.PositiveInfinity;
            normal = Vector3.zero;
            if ((ClosestOnSegment(a, b, o) - o).sqrMagnitude < r * r) return false;
            Vector3 ab = b - a;
            float len = ab.magnitude;
            if (len > 1e-6f)
            {
                Vector3 axis = ab / len, ao = o - a;
                Vector3 dp = d - axis * Vector3.Dot(d, axis), op = ao - axis * Vector3.Dot(ao, axis);
                float qa = dp.sqrMagnitude, qb = 2 * Vector3.Dot(dp, op), qc = op.sqrMagnitude - r * r, disc = qb * qb - 4 * qa * qc;
                if (qa > 1e-12f && disc >= 0)
                {
                    float tc = (-qb - MathF.Sqrt(disc)) / (2 * qa), h = Vector3.Dot(ao + d * tc, axis);
                    if (tc >= 0 && h >= 0 && h <= len) t = tc;
                }
            }
            foreach (Vector3 c in new[] { a, b })
            {
                if (RaySphere(o, d, c, r, out float ts) && ts < t) t = ts;
            }
            if (float.IsPositiveInfinity(t)) return false;
            Vector3 p = o + d * t;
            normal = (p - ClosestOnSegment(a, b, p)).normalized;
            return true;
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        /// <summary>
        /// This is fixed at true here, while Unity lets code set it and takes its default from the
        /// physics settings.
        /// </summary>
        public static bool queriesHitTriggers { get; } = true;

        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            // Collider shapes are read from the transforms at query time, so a move shows up at
            // once. Unity, with automatic transform sync off, sees the move only after the next
            // physics step or Physics.SyncTransforms.
            return SceneRegistry.Find<Collider>(false).Where(c => c.Live && ((1 << c.gameObject.layer) & layerMask) != 0 && (triggers || !c.isTrigger));
        }

        internal static bool Cast(Collider c, Vector3 origin, Vector3 direction, float radius, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Vector3 d = direction.normalized;
            if (!c.Sweep(origin, d, radius, out float t, out Vector3 n) || t > maxDistance) return false;
            hit = new RaycastHit { distance = t, normal = n, point = origin + d * t - n * radius, collider = c };
            return true;
        }

        static RaycastHit[] CastAll(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Candidates(layerMask, q))
            {
                if (Cast(c, origin, direction, radius, maxDistance, out RaycastHit h)) hits.Add(h);
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        static bool First(RaycastHit[] all, out RaycastHit hit)
        {
            hit = all.Length > 0 ? all[0] : default;
            return all.Length > 0;
        }

        static int Copy(RaycastHit[] all, RaycastHit[] results)
        {
            int n = Math.Min(all.Length, results.Length);
            Array.Copy(all, results, n);
            return n;
        }

        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Copy(CastAll(ray.origin, ray.direction, 0, maxDistance, layerMask, q), results);

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => First(CastAll(origin, direction, radius, maxDistance, layerMask, q), out hitInfo);
        /// <summary>
        /// Colliders that the sphere already overlaps at the start are left out here, because the
        /// sweep tests only hit from outside. Unity's SphereCastAll reports them with distance
        /// zero, a zero point and a normal opposite to the sweep.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => CastAll(origin, direction, radius, maxDistance, layerMask, q);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Candidates(layerMask, q).Where(c => (c.Closest(position) - position).sqrMagnitude <= radius * radius).ToArray();
    }
}
