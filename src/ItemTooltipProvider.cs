/*
 * Fills a fresh TooltipElement with the configured item's tooltip through the shared prototype
 * registry; updateTooltip leaves it unchanged.
 */
using UnityEngine;

public class ItemTooltipProvider : MonoBehaviour, TooltipProvider
{
	public InventoryItemPrototypeId itemToShow;

	public TooltipElement createTooltip()
	{
		TooltipElement tooltipElement = new TooltipElement();
		InventoryItemPrototypes.instance.addItemTooltip(tooltipElement, itemToShow, false, false, true);
		return tooltipElement;
	}

	public void updateTooltip(TooltipElement tooltip)
	{
	}
}
