using System;
using System.Collections.Generic;
using UnityEngine;

public class RandomTransformSelector : MonoBehaviour
{
	private List<DrawableTransform> transforms = new List<DrawableTransform>();

	public string deckType = "default";

	public int size => transforms.Count;

	private void Awake()
	{
		ResetTransformDeck();
	}

	public Transform DrawRandomTransform()
	{
		DrawableTransform[] undrawn = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(transforms, (DrawableTransform dtf) => !dtf.drawn));
		DrawableTransform picked = undrawn[UnityEngine.Random.Range(0, System.Linq.Enumerable.Count(undrawn))];
		picked.drawn = true;
		return picked.transform;
	}

	private void ResetTransformDeck()
	{
		transforms = new List<DrawableTransform>();
		for (int i = 0; i < base.transform.childCount; i++)
		{
			transforms.Add(new DrawableTransform
			{
				transform = base.transform.GetChild(i)
			});
		}
	}

	public int GetUndrawn()
	{
		return System.Linq.Enumerable.Count(System.Linq.Enumerable.Where(transforms, (DrawableTransform dd) => !dd.drawn));
	}

	public List<DrawableTransform> GetTransforms()
	{
		return transforms;
	}
}
public class DrawableTransform
{
	public Transform transform;

	public bool drawn;
}
