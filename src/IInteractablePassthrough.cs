/*
 * Forwards each IInteractable call to the IInteractable component on target, fetched anew per
 * call, so GetGameObject returns the target's object rather than this one.
 */
using System;
using UnityEngine;

/// <summary>
/// The true flag turns any code that references this type into a compile error, while the class
/// itself still builds.
/// </summary>
[Obsolete("This doesn't work anymore because of how checking in interactable works", true)]
public class IInteractablePassthrough : MonoBehaviour, IInteractable {
    public GameObject target;

    void Awake() {
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
        target.GetComponent<IInteractable>().GetPrimaryVerb(out text, out actionEnabled, out errorMessage);
    }

    public void Interact(InteractionMode interactionMode) {
        target.GetComponent<IInteractable>().Interact(interactionMode);
    }

    public bool IsHighlightable(InteractionMode interactionMode) {
        return target.GetComponent<IInteractable>().IsHighlightable(interactionMode);
    }

    public bool IsInteractable(InteractionMode interactionMode) {
        return target.GetComponent<IInteractable>().IsInteractable(interactionMode);
    }

    public GameObject GetGameObject() {
        return target.GetComponent<IInteractable>().GetGameObject();
    }
}
