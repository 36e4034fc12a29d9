/*
 * One input/output slot of a slot crafter, read from the owner's SlotCrafterBehavior prop data at
 * _editorOnlySlotIndex. Holding Left Shift switches both the shown verb and the interaction to the
 * behaviour's SuperInteraction. Otherwise the slot index goes to InteractWithSlot.
 */
using UnityEngine;

public class SlotCrafterSlot : MachinePart, IInteractable
{
    public int _editorOnlySlotIndex = 0;

    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        Prop* prop = owner.GetComponent<SlotCrafterBehavior>().propHandle.p;
        var hasInput = prop->data.slotCrafter.getInput(_editorOnlySlotIndex);
        var hasOutput = prop->data.slotCrafter.getOutput(_editorOnlySlotIndex);
        var recipe = Constants.fabricatorRecipes[prop->data.slotCrafter.recipe];

        // Precedence: output beats input, and Left Shift beats both. Example: a recipe with
        // inputAmount 2 and an empty slot shows "Put 2x" followed by the input id.
        text = hasInput ? $"Take {recipe.inputAmount}x {recipe.inputId}" : $"Put {recipe.inputAmount}x {recipe.inputId}";

        if (hasOutput)
        {
            text = $"Take {recipe.outputAmount}x {recipe.outputId}";
        }

        if (Input.GetKey(KeyCode.LeftShift))
        {
            text = "Superfill";
        }

        actionEnabled = true;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        if (Input.GetKey(KeyCode.LeftShift))
        {
            owner.GetComponent<SlotCrafterBehavior>().SuperInteraction();
        }
        else
        {
            owner.GetComponent<SlotCrafterBehavior>().InteractWithSlot(_editorOnlySlotIndex);
        }

    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    public override unsafe void updateVisualization()
    {
        base.updateVisualization();
        
        Prop* prop = owner.GetComponent<SlotCrafterBehavior>().propHandle.p;
        var hasInput = prop->data.slotCrafter.getInput(_editorOnlySlotIndex);
        var hasOutput = prop->data.slotCrafter.getOutput(_editorOnlySlotIndex);

        // Expects child objects named Output and Input. Find returns null if either is missing,
        // which would throw here.
        transform.Find("Output").gameObject.SetActive(hasOutput);
        transform.Find("Input").gameObject.SetActive(hasInput);
    }
}
