/*
 * Each frame, finds which TrackedLocation bounds contain the player and tells the HUD when the
 * main or sub location changes. Setup must run first, because it collects the locations and has
 * each one turn its collider into bounds.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

public class LocationChangeTracker : MonoBehaviour
{
    private TrackedLocation[] locations;

    private TrackedLocation currentMainLocation;
    private TrackedLocation currentSubLocation;

    public void Setup()
    {
        locations = FindObjectsByType<TrackedLocation>(FindObjectsSortMode.None);
        foreach (var item in locations)
        {
            item.Setup();
        }
    }

    void Update()
    {
        var pos = PiperMain.p.game.playerObject.transform.position;
        // Starts from the current main location, so leaving every main area keeps the last name
        // shown; sub locations have no such carry-over and clear to "". When areas overlap, the
        // last match in the unsorted array wins.
        TrackedLocation nextLocation = currentMainLocation;
        TrackedLocation nextSubLocation = null;
        foreach (var item in locations)
        {
            if (item.locationBounds.Contains(pos))
            {
                if (item.isSubLocation)
                {
                    nextSubLocation = item;
                } else
                {
                    nextLocation = item; 
                }
            }
        }
        if (nextLocation != currentMainLocation)
        {
            currentMainLocation = nextLocation;
            PiperMain.p.game.hud.SetLocation(currentMainLocation != null ? currentMainLocation.locationName : "");
        }
        if (nextSubLocation != currentSubLocation)
        {
            currentSubLocation = nextSubLocation;
            PiperMain.p.game.hud.SetSubLocation(currentSubLocation != null ? currentSubLocation.locationName : "");
        }
    }
}
