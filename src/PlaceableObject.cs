using System.Collections.Generic;
using UnityEngine;

public class PlaceableObject : MonoBehaviour
{
    public string placeableName = "default object";
    public PlacementTargetProvider.PlacementTypes placedOn;
    /// <summary>
    /// A list rather than a set, so insertion order is kept and the same object may appear more
    /// than once.
    /// </summary>
    List<PlaceableObject> currentlyCollidingWith; // because we deal with weird shaped objects sometimes, colliding with multiple children. Not using hashset because can't relaly equality-compare colldiers cheaper than this i think. List at least preservers order for me.
    public bool isPlaced;
}
