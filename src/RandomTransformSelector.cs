/*
 * Uses this object's children as a deck built in Awake. DrawRandomTransform picks uniformly among
 * the children not yet drawn and marks the pick, so each child comes back at most once until the
 * deck is rebuilt. GetUndrawn counts what remains, and GetTransforms returns the live list rather
 * than a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
		DrawableTransform[] undrawn = transforms.Where(dtf => !dtf.drawn).ToArray();
		DrawableTransform picked = undrawn[UnityEngine.Random.Range(0, undrawn.Length)];
		picked.drawn = true;
		return picked.transform;
	}

	private void ResetTransformDeck()
	{
		transforms = new List<DrawableTransform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			transforms.Add(new DrawableTransform
			{
				transform = base.transform.GetChild(i)
			});
		}
	}

	public int GetUndrawn()
	{
		return transforms.Count(dd => !dd.drawn);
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
