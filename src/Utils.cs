/*
 * Static helpers, mostly for pipe placement. GetAttachSurfaceAtCursor picks a target surface from
 * the player's cached raycast hits. FindNearestPlaneIntersectionPoint sphere-casts from the
 * builder toward that target on the Terrain layer. If a wall blocks the way, it returns a point
 * where that wall, pushed out by the pipe radius, meets the target surface, raised by the
 * placement height. Other helpers search transform hierarchies, find connection points in the
 * world's slab storage by position, format durations, convert HSV to RGB and reinterpret float and
 * integer bits.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using System.Linq;
using System.Security.Cryptography;

using Debug = UnityEngine.Debug;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

public static class Utils
{
    /// <summary>
    /// Results that are not valid leave normal, position and placeTypes at their defaults.
    /// </summary>
    public class PlacementInfo
    {
        public bool valid;
        public Vector3 normal;
        public Vector3 position;
        public PlacementTargetProvider.PlacementTypes placeTypes;
    }

    /// <summary>
    /// Sentinel with every component at float.MaxValue.
    /// </summary>
    public static Vector3 INVALID_VECTOR3 = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);

    // obstructingNormal - normal of wall between 2 points
    // hit - normal of wall target is on
    // referencePoint - where we want the wall to pass by
    // We need to MOVE the obstructingNormal wall SO that it passes by referencePoint which itself gets moved a constant Height from the attachment hit normal
    public static PlacementInfo FindNearestPlaneIntersectionPoint(Vector3 buildingFromPos, PlacementInfo info, Vector3 referencePoint, float pipeRadius, float placementHeight)
    {
        PlacementInfo invalid = new PlacementInfo() { valid = false };

        // A sweep of the pipe's radius from the builder to the target; a valid result means
        // terrain lies in between.
        PlacementInfo obstructionInfo = GetObstructingNormal(buildingFromPos, info.position, pipeRadius);


        if (!obstructionInfo.valid)
        {
            // no obstruction between me and point A
            return invalid;
        }

        Vector3 obstructingNormal = obstructionInfo.normal;
        Vector3 normal = info.normal;

        // Check for facing planes
        float dot = Vector3.Dot(obstructingNormal, normal);
        // Normals pointing into the same half-space are rejected; opposite or perpendicular
        // normals continue.
        if (dot > 0)
        {
            // no point of intersection
            return invalid;
        }

        // Calculate the direction of the intersection line
        Vector3 lineDirection = Vector3.Cross(obstructingNormal, normal);

        // Check for degenerate case where lineDirection is zero
        if (lineDirection.sqrMagnitude < 1e-8)
        {
            return invalid;
        }

        lineDirection.Normalize();

        // Solve for a point on the intersection line
        // Plane 1: normal1 · (point - point1) = 0
        // Plane 2: normal2 · (point - point2) = 0
        // Solve for a point satisfying both equations

        float d1 = Vector3.Dot(obstructingNormal, obstructionInfo.position + (obstructingNormal * pipeRadius));
        float d2 = Vector3.Dot(normal, info.position + (normal * placementHeight));

        float n1n1 = Vector3.Dot(obstructingNormal, obstructingNormal);
        float n2n2 = Vector3.Dot(normal, normal);
        float n1n2 = Vector3.Dot(obstructingNormal, normal);

        // Compute determinant
        float denominator = n1n1 * n2n2 - n1n2 * n1n2;

        // Avoid division by zero (parallel case, though we should have caught this earlier)
        if (Mathf.Abs(denominator) < 1e-8f)
        {
            return invalid;
        }

        // Solves n1·P = d1 and n2·P = d2 for P = alpha·n1 + beta·n2, which needs no unit normals.
        // With n1 = (1,0,0), d1 = 3, n2 = (0,1,0) and d2 = 2, alpha = 3 and beta = 2, giving P =
        // (3,2,0).
        float alpha = (d1 * n2n2 - d2 * n1n2) / denominator;
        float beta = (d2 * n1n1 - d1 * n1n2) / denominator;

        Vector3 pointOnLine = alpha * obstructingNormal + beta * normal;

        // Parametric line equation: P = pointOnLine + t * lineDirection
        // Find projection of reference point onto this line

        Vector3 refToLine = referencePoint - pointOnLine;
        // Because lineDirection was normalized, t is the signed distance along the line to the
        // point nearest referencePoint.
        float t = Vector3.Dot(refToLine, lineDirection);

        // Compute the helper point on the line closest to referencePoint
        Vector3 helperIntersectionPoint = pointOnLine + t * lineDirection;

        // Here we return a hit with position = intersectionPoint and normal = obstructingNormal (plane1's normal)

        PlacementInfo result = new PlacementInfo();
        result.position = helperIntersectionPoint;
        // The result carries the obstructing wall's normal, not the target surface's.
        result.normal = obstructionInfo.normal;
        result.valid = true;

        return result;
    }


    public static PlacementInfo GetObstructingNormal(
    Vector3 origin,
    Vector3 target,
    float pipeRadius)
    {
        PlacementInfo info = new PlacementInfo();
        Vector3 direction = target - origin;
        float distance = direction.magnitude;

        RaycastHit hit;
        // Only the Terrain layer is swept, and only the first contact is kept; with no contact,
        // valid stays false.
        if (Physics.SphereCast(origin,
                               pipeRadius,
                               direction / distance,
                               out hit,
                               distance,
                               LayerMask.GetMask("Terrain")))
        {
            info.normal = hit.normal;
            info.position = hit.point;
            info.valid = true;
            return info;
        }

        return info;
    }

    public static Vector3 alignObjectToSurface(Vector3 surfaceNormal)
    {
        // Create rotation that aligns local +Y with the hit normal
        Quaternion rot = Quaternion.LookRotation(surfaceNormal, Vector3.up);

        // Apply a 90° pitch about the object's local X axis
        rot *= Quaternion.Euler(90f, 0f, 0f);

        // Returns Euler angles in degrees, not the quaternion.
        return rot.eulerAngles;
    }

    // looks up a parent hierarchy for component 
    public static PropBehaviour getPropBehaviour(Transform obj)
    {
        // Walks up through parents one level at a time and returns the nearest PropBehaviour, or
        // null after the root.
        PropBehaviour propBehaviour = obj.GetComponent<PropBehaviour>();
        if (propBehaviour != null)
        {
            return propBehaviour;
        }

        if (obj.parent == null)
        {
            return null;
        }

        return getPropBehaviour(obj.parent);
    }

    /// <summary>
    /// Only the nearest PropBehaviour is tested against T; an ancestor of type T above a
    /// PropBehaviour of another type is not found.
    /// </summary>
    public static T getPropBehaviour<T>(Transform obj) where T : class
    {
        PropBehaviour pb = getPropBehaviour(obj);
        if (pb == null)
        {
            return null;
        }

        if (pb is T t)
        {
            return t;
        }
        return null;
    }

    /// <summary>
    /// Depth-first pre-order: a node's own components come before its children, and children go in
    /// sibling order. Inactive children are included, since the walk uses transform children
    /// directly.
    /// </summary>
    public static List<T> getComponentsInChildrenFixedOrderIncludingDisabled<T>(this GameObject obj) where T : class
    {
        List<T> results = new List<T>();
        void process(GameObject current)
        {
            foreach (T c in current.GetComponents<T>())
            {
                results.Add(c);
            }
            for (int i = 0; i < current.transform.childCount; i++)
            {
                process(current.transform.GetChild(i).gameObject);
            }
        }

        process(obj);

        return results;
    }

    public static GameObject findByName(GameObject obj, string name)
    {
        // Searches descendants only, never obj itself. A match deep under an earlier sibling wins
        // over a later sibling with the same name.
        GameObject process(GameObject current)
        {
            for (int i = 0; i < current.transform.childCount; i++)
            {
                GameObject c = current.transform.GetChild(i).gameObject;
                if (c.name == name)
                {
                    return c;
                }
                else
                {
                    GameObject result = process(c);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        return process(obj);
    }

    public static PropBehaviour CheckPropUnderCursor(float maxDist)
    {
        FirstPersonController controller = PiperMain.p.game.playerObject;

        RaycastHit closestHit;

        // Hit 0 is taken as the closest; it is returned only when its distance is at most maxDist.
        if (controller.raycastHitsCount == 0)
        {
            return null;
        }
        else
        {
            closestHit = controller.raycastHits[0];
        }

        if (closestHit.distance > maxDist)
        {
            return null;
        }

        return getPropBehaviour(closestHit.transform);
    }

    /// <summary>
    /// h is in degrees and is split into 60-degree sectors. For h = 90, s = 1 and v = 1: sector 1,
    /// f = 0.5, so (0.5, 1, 0). Sector 5 and any sector outside 0–4, including negative h, use the
    /// default formula.
    /// </summary>
    public static Color HSVToRGB(float h, float s, float v)
    {
        if (s == 0f)
        {
            return new Color(v, v, v); // Grey
        }

        float hf = h / 60f;
        int i = Mathf.FloorToInt(hf);
        float f = hf - i;

        float p = v * (1f - s);
        float q = v * (1f - s * f);
        float t = v * (1f - s * (1f - f));

        switch (i)
        {
            case 0: return new Color(v, t, p);
            case 1: return new Color(q, v, p);
            case 2: return new Color(p, v, t);
            case 3: return new Color(p, q, v);
            case 4: return new Color(t, p, v);
            default: return new Color(v, p, q);
        }
    }

    public static PlacementInfo GetAttachSurfaceAtCursor(float maxDist)
    {
        FirstPersonController controller = PiperMain.p.game.playerObject;

        PlacementInfo result = new PlacementInfo();

        int firstValidIndex = -1;
        // Hits are scanned in stored order, and those without a PlacementTargetProvider are passed
        // over. The first one that has a provider is used even if a nearer hit lacks one.
        for (int i = 0; i < controller.raycastHitsCount; ++i)
        {
            // if we're not even hitting the the placement layer, bail
            PlacementTargetProvider potential = controller.raycastHits[i].collider.GetComponent<PlacementTargetProvider>();
            if (potential != null)
            {
                firstValidIndex = i;
                break;
            }
        }
        if (firstValidIndex == -1)
        {
            return result;
        }

        RaycastHit closestHit = controller.raycastHits[firstValidIndex];

        // if hit is too far, bail
        if (closestHit.distance > maxDist)
        {
            return result;
        }

        PlacementTargetProvider validation = closestHit.collider.GetComponent<PlacementTargetProvider>();
        if (validation == null)
        {
            return result;
        }


        // The provider may adjust the raw hit normal and point before they are returned.
        result.normal = validation.GetPlacementNormal(closestHit.normal);
        result.position = validation.GetPlacementPosition(closestHit.point);
        result.valid = true;
        result.placeTypes = validation.AllowedPlacementTypes;

        return result;
    }

    /// <summary>
    /// Linear scan over every slab. Unallocated and already-connected points are skipped. The first
    /// point within 0.01 units of pos is returned as a pointer into slab storage, or null if none
    /// matches.
    /// </summary>
    public unsafe static ConnectionPoint* FindUnconnectedPointAt(World world, Vector3 pos)
    {
        for (int i = 0; i < world.connectionPoints.slabs.size; ++i)
        {
            ConnectionPoint* current = world.connectionPoints.slabs.get(i);
            if (!current->slabHeader.allocated)
            {
                continue;
            }
            if (current->connectedTo != null)
            {
                continue;
            }
            Vec3f flcPointWorldSpace = current->getPosition(world);
            if ((pos - (Vector3)flcPointWorldSpace).magnitude < 0.01f)
            {
                return current;
            }
        }
        return null;
    }

    /// <summary>
    /// Same scan as FindUnconnectedPointAt, but only points that already have a connection match.
    /// </summary>
    public unsafe static ConnectionPoint* FindConnectedPointAt(World world, Vector3 pos)
    {
        for (int i = 0; i < world.connectionPoints.slabs.size; ++i)
        {
            ConnectionPoint* current = world.connectionPoints.slabs.get(i);
            if (!current->slabHeader.allocated)
            {
                continue;
            }
            if (current->connectedTo == null)
            {
                continue;
            }
            Vec3f flcPointWorldSpace = current->getPosition(world);
            if ((pos - (Vector3)flcPointWorldSpace).magnitude < 0.01f)
            {
                return current;
            }
        }
        return null;
    }

    /// <summary>
    /// All three fields share offset 0, so writing one and reading another reads the same four
    /// bytes as a different type.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct IntFloat
    {
        [FieldOffset(0)]
        public int intValue;
        [FieldOffset(0)]
        public uint uintValue;

        [FieldOffset(0)]
        public float floatValue;
    }

    /// <summary>
    /// Builds "1y 2d 3h 4m 5s" style text, with a year taken as 365 days. Leading and middle units
    /// that are zero are left out, but seconds always appear: 3605 gives "1h 5s", and 3725 gives
    /// "1h 2m 5s".
    /// </summary>
    public static string formatSecondsAsTime(double seconds)
    {
        string result = "";

        double remaining = seconds;
        if (remaining >= 31536000)
        {
            double years = System.Math.Floor(remaining / 31536000);
            remaining -= years * 60 * 60 * 24 * 365;
            result += string.Format("{0}y ", years);
        }
        if (remaining >= 86400)
        {
            double days = System.Math.Floor(remaining / 86400);
            remaining -= days * 60 * 60 * 24;
            result += string.Format("{0}d ", days);
        }
        if (remaining >= 3600)
        {
            double hours = System.Math.Floor(remaining / 3600);
            remaining -= hours * 60 * 60;
            result += string.Format("{0}h ", hours);
        }
        if (remaining >= 60)
        {
            double minutes = System.Math.Floor(remaining / 60);
            remaining -= minutes * 60;
            result += string.Format("{0}m ", minutes);
        }
        // Seconds are floored, so 59.9 prints "59s" and -1.5 prints "-2s".
        result += string.Format("{0}s", System.Math.Floor(remaining));

        return result;
    }

    public static bool areColinear(Vector3 A, Vector3 B, Vector3 C, float tolerance = 1e-6f)
    {
        // Compute vectors
        Vector3 AB = B - A;
        Vector3 AC = C - A;

        // If AB × AC is "close enough" to zero, we consider them collinear
        float crossMag = Vector3.Cross(AB, AC).sqrMagnitude;
        // The tolerance applies to the area spanned by AB and AC, so longer segments allow less
        // angular deviation.
        return crossMag < (tolerance * tolerance);
    }

    /// <summary>
    /// Floored modulo: the result takes the sign of b, so fmod(-1, 360) gives 359 where C#'s %
    /// gives -1.
    /// </summary>
    public static double fmod(double a, double b)
    {
        return a - b * System.Math.Floor(a / b);
    }

    public static float fmod(float a, float b)
    {
        return a - b * System.MathF.Floor(a / b);
    }

    /// <summary>
    /// Bit copy, not a numeric conversion: 1065353216 becomes 1.0f.
    /// </summary>
    public static float reinterpretAsFloat(int i)
    {
        IntFloat conv;
        conv = new IntFloat();
        conv.intValue = i;
        return conv.floatValue;
    }

    public static float reinterpretAsFloat(uint i)
    {
        IntFloat conv;
        conv = new IntFloat();
        conv.uintValue = i;
        return conv.floatValue;
    }

    public static int reinterpretAsInt(float f)
    {
        IntFloat conv;
        conv = new IntFloat();
        conv.floatValue = f;
        return conv.intValue;
    }



    public static uint reinterpretAsUInt(float f)
    {
        IntFloat conv;
        conv = new IntFloat();
        conv.floatValue = f;
        return conv.uintValue;
    }
}
