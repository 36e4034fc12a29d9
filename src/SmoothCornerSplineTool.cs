/*
 * Builds the knot list for a Unity spline along a polyline. Near-duplicate points go first; the
 * first and last points then become end knots and each inner point where the path turns is
 * replaced by two knots, so n points give at most 2n - 2 knots.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Splines;

// Turns a polyline into Bezier knots: straight runs, with each inner corner rounded between a knot cornerOffset before
// and one cornerOffset after it, their tangents cornerCpOffset long along the segments.
public static class SmoothCornerSplineTool
{
    public static List<BezierKnot> generate(List<Vector3> points, float cornerOffset, float cornerCpOffset)
    {
        var path = new List<Vector3>();
        foreach (var point in points)
        {
            // Skips points within 1e-4 units of the last kept one (1e-8 squared), which would give
            // zero-length directions.
            if (path.Count == 0 || (point - path[^1]).sqrMagnitude > 1e-8f)
                path.Add(point);
        }

        var knots = new List<BezierKnot>();
        if (path.Count < 2)
        {
            if (path.Count == 1)
                knots.Add(makeKnot(path[0], Vector3.zero, 0));
            return knots;
        }

        knots.Add(makeKnot(path[0], (path[1] - path[0]).normalized, cornerCpOffset));
        for (int i = 1; i < path.Count - 1; i++)
        {
            Vector3 inDir = path[i] - path[i - 1];
            Vector3 outDir = path[i + 1] - path[i];
            // Points where the path goes on straight, under 0.1 degrees of turn, add no knots.
            if (Vector3.Angle(inDir, outDir) < 0.1f)
                continue;
            // Capping at half the shorter segment keeps neighbouring corners' knots from crossing:
            // segments of 3 and 1 with cornerOffset 2 give 0.5.
            float offset = Mathf.Min(cornerOffset, Mathf.Min(inDir.magnitude, outDir.magnitude) / 2);
            knots.Add(makeKnot(path[i] - inDir.normalized * offset, inDir.normalized, cornerCpOffset));
            knots.Add(makeKnot(path[i] + outDir.normalized * offset, outDir.normalized, cornerCpOffset));
        }
        knots.Add(makeKnot(path[^1], (path[^1] - path[^2]).normalized, cornerCpOffset));
        return knots;
    }

    private static BezierKnot makeKnot(Vector3 position, Vector3 direction, float cpOffset)
    {
        return new BezierKnot(position, -direction * cpOffset, direction * cpOffset);
    }
}
