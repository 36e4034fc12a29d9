/*
 * The contract for objects the hand tool can use: a verb with its enabled state and error text,
 * and the interaction itself. Default members allow highlighting and set no hold time, and their
 * visual hooks for timed holds do nothing unless an implementer overrides them.
 */
using UnityEngine;

public interface IInteractable
{
    void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage);
    void Interact(InteractionMode interactionMode);
    bool IsInteractable(InteractionMode interactionMode);
    GameObject GetGameObject();

    public bool IsHighlightable(InteractionMode interactionMode)
    {
        return true;
    }

    // seconds the button must be held; 0 acts on the click
    public float interactionTime()
    {
        return 0;
    }

    public void StartVisuals()
    {
    }

    public void UpdateVisuals()
    {
    }

    public void EndVisuals()
    {
    }

    public void ResetVisuals()
    {
    }
}
