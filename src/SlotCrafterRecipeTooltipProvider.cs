/*
 * Builds a tooltip for the crafter's current recipe: a large heading with the output item's name
 * and amount, then a needs section with the input item and amount, then the fluid needs.
 * updateTooltip refreshes only the fluid part, so the heading and input lines stay as first built
 * until a new tooltip is created. The static helpers need only a PropHandle.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class SlotCrafterRecipeTooltipProvider : MonoBehaviour, TooltipProvider
{
	public SlotCrafterBehavior crafter;

	public TooltipElement createTooltip()
	{
		TooltipElement tooltipElement = new TooltipElement();
		SlotCrafterRecipe currentRecipe = SlotCrafterBehavior.GetCurrentRecipe(crafter.propHandle);
		InventoryItemPrototype inventoryItemPrototype = InventoryItemPrototypes.instance[currentRecipe.outputId];
		Label label = new Label
		{
			name = "heading",
			text = $"{inventoryItemPrototype.name} x{currentRecipe.outputAmount}"
		};
		label.AddToClassList("hudtext-large");
		tooltipElement.Add(label);
		addSlotCrafterRecipeTooltip(crafter.propHandle, tooltipElement);
		return tooltipElement;
	}

	public void updateTooltip(TooltipElement tooltip)
	{
		updateSlotCrafterRecipeTooltip(crafter.propHandle, tooltip);
	}

	public static void addSlotCrafterRecipeTooltip(PropHandle slotCrafter, TooltipElement tooltip)
	{
		SlotCrafterRecipe currentRecipe = SlotCrafterBehavior.GetCurrentRecipe(slotCrafter);
		InventoryItemPrototype inventoryItemPrototype = InventoryItemPrototypes.instance[currentRecipe.inputId];
		PropBehaviour.addNeedsSectionHeader(tooltip);
		Label label = new Label
		{
			name = "input",
			text = $"{inventoryItemPrototype.name} x{currentRecipe.inputAmount}"
		};
		label.AddToClassList("hudtext");
		tooltip.Add(label);
		// Passes includeHeader: false because the needs section header was already added just
		// above.
		PropBehaviour.addFluidOnlyNeedTooltip(slotCrafter, tooltip, includeHeader: false);
	}

	public static void updateSlotCrafterRecipeTooltip(PropHandle slotCrafter, TooltipElement tooltip)
	{
		PropBehaviour.updateFluidOnlyNeedTooltip(slotCrafter, tooltip);
	}
}
