/*
 * Snaps a placement hit to the closest point on the start-end segment. A projection past either
 * end, such as t of 1.4, clamps to that end.
 */
using UnityEngine;

public class PlacementOnLineProvider : PlacementTargetProvider
{
    public Transform start;
    public Transform end;

    public override Vector3 GetPlacementPosition(Vector3 hitPoint)
    {
        var diff = end.position - start.position;
        var t = Vector3.Dot(hitPoint - start.position, diff) / Vector3.Dot(diff, diff);
        t = Mathf.Clamp01(t);
        return start.position + diff * t;
    }
}
