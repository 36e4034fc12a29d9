/*
 * Area marker whose BoxCollider bounds are captured once in Setup; the collider is then destroyed.
 */
using UnityEngine;

public class TrackedLocation : MonoBehaviour
{
    public string locationName = "Unnamed Location";

    public Bounds locationBounds;
    public bool isSubLocation = false;

    public void Setup()
    {
        var collider = GetComponent<BoxCollider>();
        locationBounds = collider.bounds;
        Destroy(collider);
    }
}
