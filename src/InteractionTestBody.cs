/*
 * A minimal IInteractable that always offers an enabled "Action one" verb with an empty error
 * message, accepts every interaction mode, and does nothing when used.
 */
using System;
using UnityEngine;

public class InteractionTestBody : MonoBehaviour, IInteractable
{
	public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
	{
		text = "Action one";
		actionEnabled = true;
		errorMessage = "";
	}

	public void Interact(InteractionMode interactionMode)
	{
	}

	public bool IsInteractable(InteractionMode interactionMode)
	{
		return true;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}
}
