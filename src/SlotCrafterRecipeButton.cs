/*
 * Button that advances the owner's SlotCrafterBehavior to its next recipe. It is interactable only
 * while that behaviour reports any recipe available. Highlighting toggles its first child object,
 * which must exist.
 */
using UnityEngine;

public class SlotCrafterRecipeButton : MachinePart, IInteractable, IGetHighlighted
{
    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Change Recipe";
        actionEnabled = true;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        owner.GetComponent<SlotCrafterBehavior>().NextRecipe();
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return owner.GetComponent<SlotCrafterBehavior>().AnyRecipeAvailable();
    }

    public void HighlightOn()
    {
        transform.GetChild(0).gameObject.SetActive(true);
    }

    public void HighlightOff()
    {
        transform.GetChild(0).gameObject.SetActive(false);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
