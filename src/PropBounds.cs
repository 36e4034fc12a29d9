/*
 * Axis-aligned box grown to enclose each point it is given.
 */
using System;
using UnityEngine;

public struct PropBounds
{
    public float xMin, xMax, yMin, yMax, zMin, zMax;

    // empty: the first expand sets it to that point
    public static PropBounds initial()
    {
        return new PropBounds
        {
            xMin = float.PositiveInfinity, yMin = float.PositiveInfinity, zMin = float.PositiveInfinity,
            xMax = float.NegativeInfinity, yMax = float.NegativeInfinity, zMax = float.NegativeInfinity,
        };
    }

    /// <summary>
    /// Each axis widens independently: from initial(), expanding by (1, 2, 3) then (-1, 5, 0) gives
    /// x -1..1, y 2..5 and z 0..3.
    /// </summary>
    public void expand(Vector3 p)
    {
        xMin = Math.Min(xMin, p.x);
        xMax = Math.Max(xMax, p.x);
        yMin = Math.Min(yMin, p.y);
        yMax = Math.Max(yMax, p.y);
        zMin = Math.Min(zMin, p.z);
        zMax = Math.Max(zMax, p.z);
    }
}
