/*
 * Shows or hides each connection point of the first node body according to the prop's per-point
 * upgrade flag. It also builds a tooltip with an Active/Inactive status badge plus fluid input and
 * output lists. staticCreateTooltip builds the tooltip once, and staticUpdateTooltip refreshes it
 * by finding the elements created there by name and class.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

public class MultiSourceBehaviour : PropBehaviour
{
	public bool editorOnly_firstSourceActive;

	public MultiSourceBehaviour(PropPrototypeId id) : base(id) { }

	public override unsafe void updateVisualisation()
	{
		base.updateVisualisation();

		// The loop index is used both for this body list and for getUpgraded, so the bodies must
		// stay in the same order as the prop's upgrade flags.
		List<ConnectionPointBody> ccpBodies=myNodeBodies[0].myConnectionPointBodies;
		for(int cpIndex=0;cpIndex<ccpBodies.Count;cpIndex++)
		{
			ConnectionPointBody ccpBody=ccpBodies[cpIndex];
			bool upgraded=propHandle.p->getUpgraded(cpIndex);
			// The parent object is toggled rather than the body itself, so everything under that
			// parent is shown or hidden together.
			ccpBody.transform.parent.gameObject.SetActive(upgraded);	//The source type is determined by the upgrade's state.
		}
	}

	public new static TooltipElement staticCreateTooltip(PropHandle propHandle)
	{
		TooltipElement tooltip=baseStaticCreateTooltip(propHandle);
		addActiveStatusTooltip(tooltip);
		addFluidOnlyNeedTooltip(propHandle,tooltip);
		return tooltip;
	}

	public new static unsafe void staticUpdateTooltip(PropHandle propHandle,TooltipElement tooltip)
	{
		baseStaticUpdateTooltip(propHandle,tooltip);
		updateFluidOnlyNeedTooltip(propHandle,tooltip);

		Node* node=propHandle.p->getNode(0).p;
		// Q finds the "satisfied" badge that addActiveStatusTooltip added during
		// staticCreateTooltip, so the tooltip must have been built by that method.
		tooltip.Q<StatusElement>("satisfied").status=node->satisfied ? "Active" : "Inactive";
		tooltip.Q<StatusElement>("satisfied").SetCorrectness(node->satisfied);
	}
}
