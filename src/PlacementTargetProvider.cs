/*
 * Base placement target that passes the hit point and normal through unchanged, and declares which
 * placement kinds it accepts: pipes, buildings or both.
 */
using UnityEngine;

public class PlacementTargetProvider : MonoBehaviour
{
    [System.Flags]
    public enum PlacementTypes
    {
        None = 0,
        Pipes = 0x1,
        Buildings = 0x2,
    }

    public PlacementTypes AllowedPlacementTypes;

    void Awake()
    {
    }

    public virtual Vector3 GetPlacementPosition(Vector3 hitPoint)
    {
        return hitPoint;
    }

    public virtual Vector3 GetPlacementNormal(Vector3 hitNormal)
    {
        return hitNormal;
    }

    public bool CanNeededBePlacedHere(PlacementTypes needed)
    {
        // Returns true if any needed flag is allowed, so needing None always gives false.
        return (AllowedPlacementTypes & needed) != PlacementTypes.None;
    }
}
