/*
 * Instantiates prefabs at spots drawn from a RandomTransformSelector deck and copies each spot's
 * world position and rotation. OneOfEach places every prefab once; OneRandomChoice places one
 * prefab picked at random. Spots are drawn without replacement, so OneOfEach needs at least as
 * many undrawn spots as there are prefabs.
 */
using System;
using UnityEngine;

public class PrefabRandomPlacer : MonoBehaviour
{
	public enum PlaceMode
	{
		OneOfEach,
		OneRandomChoice
	}

	public PlaceMode mode;

	public GameObject[] objectsToPlace;

	public RandomTransformSelector positionDeck;

	public void Place()
	{
		if (mode == PlaceMode.OneOfEach)
		{
			foreach (GameObject original in objectsToPlace)
			{
				Transform spot = positionDeck.DrawRandomTransform();
				GameObject obj = Instantiate(original);
				obj.transform.position = spot.position;
				obj.transform.rotation = spot.rotation;
			}
		}
		else if (mode == PlaceMode.OneRandomChoice)
		{
			GameObject original = objectsToPlace[UnityEngine.Random.Range(0, objectsToPlace.Length)];
			Transform spot = positionDeck.DrawRandomTransform();
			GameObject obj = Instantiate(original);
			obj.transform.position = spot.position;
			obj.transform.rotation = spot.rotation;
		}
	}
}
