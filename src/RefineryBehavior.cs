/*
 * Drives an animated machine from the prop's first node. IsConnected returns that node's satisfied
 * flag, and IsSatisfied is true only while some connection point of the node is consuming. The
 * handle and game object are exposed for moving. The tooltip gets an Active/Inactive badge plus
 * fluid inputs and outputs, which staticUpdateTooltip keeps current.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class RefineryBehavior : AnimatedMachineBehaviour, IAmMovable
{
	public RefineryBehavior() : base(PropPrototypeId.Refinery) { }

	public PropHandle GetHandle()
	{
		return propHandle;
	}

	public GameObject GetGameObject()
	{
		return gameObject;
	}

	protected override unsafe bool IsConnected()
	{
		return propHandle.p->getNode(0).p->satisfied;
	}

	protected override unsafe bool IsSatisfied()
	{
		Node* node=propHandle.p->getNode(0).p;
		for(int cpIndex=0;cpIndex<node->connectionPointCount;cpIndex++)
		{
			if(PiperMain.p.game.world.get(node->getConnectionPoint(cpIndex))->consuming)
			{
				return true;
			}
		}
		return false;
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
		// The badge shows the node's satisfied flag, the same value IsConnected returns, not the
		// consuming check used by IsSatisfied.
		tooltip.Q<StatusElement>("satisfied").status=node->satisfied ? "Active" : "Inactive";
		tooltip.Q<StatusElement>("satisfied").SetCorrectness(node->satisfied);
	}
}
