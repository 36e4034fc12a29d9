using System;
using System.Collections.Generic;
using UnityEngine;

public class RandomTransformSelectorSelector : MonoBehaviour
{
	private List<DrawableSelector> decks;

	public string deckType = "default";

	public void ResetDecks(RandomTransformSelector origin)
	{
		decks = new List<DrawableSelector>();
		List<RandomTransformSelector> list = System.Linq.Enumerable.ToList(UnityEngine.Object.FindObjectsOfType<RandomTransformSelector>());
		list.Remove(origin);
		foreach (RandomTransformSelector item in list)
		{
			if (item.deckType == deckType)
			{
				decks.Add(new DrawableSelector
				{
					selector = item
				});
			}
		}
	}

	public Transform DrawRandomTransform()
	{
		DrawableSelector[] array = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(decks, (DrawableSelector dd) => !dd.empty));
		int num = UnityEngine.Random.Range(0, System.Linq.Enumerable.Count(array));
		DrawableSelector obj = array[num];
		Transform result = obj.selector.DrawRandomTransform();
		obj.drawnTimes++;
		if (obj.selector.GetUndrawn() == 0)
		{
			obj.empty = true;
		}
		return result;
	}

	public Transform DrawRandomTransformWithTimes(int maxTimes)
	{
		DrawableSelector[] array = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(decks, (DrawableSelector dd) => !dd.empty && dd.drawnTimes <= maxTimes));
		if (array.Length == 0)
		{
			Debug.Log("No Selectors to draw from!");
			return null;
		}
		int num = UnityEngine.Random.Range(0, System.Linq.Enumerable.Count(array));
		DrawableSelector obj = array[num];
		Transform result = obj.selector.DrawRandomTransform();
		obj.drawnTimes++;
		if (obj.selector.GetUndrawn() == 0)
		{
			obj.empty = true;
		}
		return result;
	}
}
public class DrawableSelector
{
	public RandomTransformSelector selector;

	public bool empty;

	public int drawnTimes;
}
