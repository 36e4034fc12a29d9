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
			GameObject[] array = objectsToPlace;
			foreach (GameObject original in array)
			{
				Transform transform = positionDeck.DrawRandomTransform();
				GameObject obj = UnityEngine.Object.Instantiate(original);
				obj.transform.position = transform.position;
				obj.transform.rotation = transform.rotation;
			}
		}
		else if (mode == PlaceMode.OneRandomChoice)
		{
			GameObject original2 = objectsToPlace[UnityEngine.Random.Range(0, objectsToPlace.Length)];
			Transform transform2 = positionDeck.DrawRandomTransform();
			GameObject obj2 = UnityEngine.Object.Instantiate(original2);
			obj2.transform.position = transform2.position;
			obj2.transform.rotation = transform2.rotation;
		}
	}
}
