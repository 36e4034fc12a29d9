// Stand-in for Unity's Splines package (Unity is not available here): Bezier knots, evaluation along the curve and a tube mesh extruded along it.
using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public enum UpVectorCalcType { None, AxisAlignment }

    public struct BezierKnot
    {
        public float3 Position;
        public float3 TangentIn;
        public float3 TangentOut;

        public BezierKnot(float3 position, float3 tangentIn, float3 tangentOut)
        {
            Position = position;
            TangentIn = tangentIn;
            TangentOut = tangentOut;
        }
    }

    public class Spline
    {
        public readonly List<BezierKnot> Knots = new List<BezierKnot>();
        public UpVectorCalcType UpVectorCalcType { get; set; }
        public void Clear() => Knots.Clear();
        public void Add(BezierKnot knot) => Knots.Add(knot);
    }

    public class SplineContainer : MonoBehaviour
    {
        public Spline Spline { get; } = new Spline();
    }

    public class SplineExtrude : MonoBehaviour
    {
    }

    // The curve through the knots, one cubic Bezier per pair, measured by sampling.
    public struct NativeSpline : IDisposable
    {
        const int samplesPerCurve = 16;
        readonly BezierKnot[] knots;
        readonly float[] curveLengths;

        public NativeSpline(IReadOnlyList<BezierKnot> knots)
        {
            this.knots = new BezierKnot[knots.Count];
            for (int i = 0; i < knots.Count; i++) this.knots[i] = knots[i];
            curveLengths = new float[Math.Max(0, knots.Count - 1)];
            for (int c = 0; c < curveLengths.Length; c++)
            {
                Vector3 previous = knots[c].Position;
                for (int s = 1; s <= samplesPerCurve; s++)
                {
                    Vector3 p = point(this.knots, c, s / (float)samplesPerCurve);
                    curveLengths[c] += (p - previous).magnitude;
                    previous = p;
                }
            }
        }

        static Vector3 point(BezierKnot[] k, int c, float t)
        {
            Vector3 p0 = k[c].Position, p3 = k[c + 1].Position;
            // Tangents are offsets added straight to the knot positions in this stub, while
            // Unity's BezierKnot also has a rotation that turns its tangents, so the two agree
            // only for unrotated knots.
            Vector3 p1 = p0 + (Vector3)k[c].TangentOut, p2 = p3 + (Vector3)k[c + 1].TangentIn;
            float u = 1 - t;
            return u * u * u * p0 + 3 * u * u * t * p1 + 3 * u * t * t * p2 + t * t * t * p3;
        }

        public float GetLength()
        {
            float sum = 0;
            foreach (float l in curveLengths) sum += l;
            return sum;
        }

        // t in 0..1 over the whole length.
        internal Vector3 evaluate(float t)
        {
            if (knots.Length < 2) return knots.Length == 1 ? knots[0].Position : Vector3.zero;
            float distance = Mathf.Clamp01(t) * GetLength();
            int c = 0;
            while (c < curveLengths.Length - 1 && distance > curveLengths[c])
            {
                distance -= curveLengths[c];
                c++;
            }
            return point(knots, c, curveLengths[c] > 0 ? Mathf.Clamp01(distance / curveLengths[c]) : 0);
        }

        public void Dispose() { }
    }

    public static class SplineUtility
    {
        public static bool Evaluate(NativeSpline spline, float t, out float3 position, out float3 tangent, out float3 upVector)
        {
            const float dt = 0.001f;
            Vector3 p = spline.evaluate(t);
            // The tangent here is a normalized finite difference, and the up vector comes from
            // world up (or forward when the tangent is vertical), while Unity gives the curve's
            // derivative as the tangent and takes the up vector from the knot rotations.
            Vector3 tan = (spline.evaluate(Math.Min(1, t + dt)) - spline.evaluate(Math.Max(0, t - dt))).normalized;
            Vector3 side = Vector3.Cross(Vector3.up, tan);
            Vector3 up = side.sqrMagnitude > 1e-6f ? Vector3.Cross(tan, side).normalized : Vector3.forward;
            position = p;
            tangent = tan;
            upVector = up;
            return true;
        }
    }

    public static class SplineMesh
    {
        // A closed tube of the given radius: rings of `sides` vertices, segmentsPerUnit rings per metre.
        public static void Extrude(NativeSpline spline, Mesh mesh, float radius, int sides, float segmentsPerUnit)
        {
            int segments = Math.Max(1, (int)Math.Ceiling(spline.GetLength() * segmentsPerUnit));
            var vertices = new List<Vector3>();
            var indices = new List<int>();
            for (int r = 0; r <= segments; r++)
            {
                SplineUtility.Evaluate(spline, r / (float)segments, out float3 pos, out float3 forward, out float3 up);
                Vector3 side = Vector3.Cross(up, forward);
                for (int s = 0; s < sides; s++)
                {
                    float a = s * 2 * Mathf.PI / sides;
                    vertices.Add((Vector3)pos + ((Vector3)up * Mathf.Cos(a) + side * Mathf.Sin(a)) * radius);
                    if (r == segments) continue;
                    int i0 = r * sides + s, i1 = r * sides + (s + 1) % sides;
                    indices.AddRange(new[] { i0, i0 + sides, i1, i1, i0 + sides, i1 + sides });
                }
            }
            mesh.SetVertices(vertices);
            mesh.SetIndices(indices, MeshTopology.Triangles, 0);
        }
    }
}
