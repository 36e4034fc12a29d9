/*
 * Draws spots from every other RandomTransformSelector in the scene with the same deckType. It
 * picks a deck at random, then a spot within that deck. ResetDecks must run before any draw to
 * build the deck list. Each entry counts the draws it has served and is flagged empty once its
 * selector has no undrawn spots, so later draws skip it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RandomTransformSelectorSelector : MonoBehaviour
{
	private List<DrawableSelector> decks;

	public string deckType = "default";

	public void ResetDecks(RandomTransformSelector origin)
	{
		decks = new List<DrawableSelector>();
		List<RandomTransformSelector> selectors = FindObjectsOfType<RandomTransformSelector>().ToList();
		selectors.Remove(origin);
		foreach (RandomTransformSelector item in selectors)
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
		// At least one non-empty deck must remain, or indexing the empty candidate array throws.
		DrawableSelector[] candidates = decks.Where(dd => !dd.empty).ToArray();
		DrawableSelector deck = candidates[UnityEngine.Random.Range(0, candidates.Length)];
		Transform result = deck.selector.DrawRandomTransform();
		deck.drawnTimes++;
		if (deck.selector.GetUndrawn() == 0)
		{
			deck.empty = true;
		}
		return result;
	}

	public Transform DrawRandomTransformWithTimes(int maxTimes)
	{
		// drawnTimes <= maxTimes lets a deck serve maxTimes + 1 draws; for example, with maxTimes
		// 0 each deck is eligible once and then excluded.
		DrawableSelector[] candidates = decks.Where(dd => !dd.empty && dd.drawnTimes <= maxTimes).ToArray();
		if (candidates.Length == 0)
		{
			Debug.Log("No Selectors to draw from!");
			return null;
		}
		DrawableSelector deck = candidates[UnityEngine.Random.Range(0, candidates.Length)];
		Transform result = deck.selector.DrawRandomTransform();
		deck.drawnTimes++;
		if (deck.selector.GetUndrawn() == 0)
		{
			deck.empty = true;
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
