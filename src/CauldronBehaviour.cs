/*
 * Machine behaviour for the cauldron prop that reads its first node to drive animation and tooltip
 * status, and exposes its handle and game object for moving. Connected mirrors the node's
 * satisfied flag. Satisfied needs any connection point on that node to be consuming, whatever the
 * fluid.
 */
using UnityEngine;
using UnityEngine.UIElements;

public unsafe class CauldronBehaviour : AnimatedMachineBehaviour, IAmMovable
{
    public CauldronBehaviour() : base(PropPrototypeId.Cauldron)
    {
    }

    public PropHandle GetHandle()
    {
        return propHandle;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    protected override bool IsConnected()
    {
        return propHandle.p->getNode(0).p->satisfied;
    }

    protected override bool IsSatisfied()
    {
        var node = propHandle.p->getNode(0).p;
        for (var i = 0; i < node->connectionPointCount; i++)
        {
            var cp = PiperMain.p.game.world.get(node->getConnectionPoint(i));
            // Stops at the first consuming point, and with no connection points the loop is
            // skipped and the result is false.
            if (cp->consuming) return true;
        }

        return false;
    }

    public new static TooltipElement staticCreateTooltip(PropHandle propHandle)
    {
        var t = baseStaticCreateTooltip(propHandle);
        addActiveStatusTooltip(t);
        addFluidOnlyNeedTooltip(propHandle, t, true);
        return t;
    }

    public new static void staticUpdateTooltip(PropHandle propHandle, TooltipElement tooltip)
    {
        baseStaticUpdateTooltip(propHandle, tooltip);
        updateFluidOnlyNeedTooltip(propHandle, tooltip);
        var node = propHandle.p->getNode(0).p;
        // The active row and its correctness both come from node 0's satisfied flag, the same
        // value IsConnected reports.
        tooltip.Q<StatusElement>("satisfied").status = node->satisfied ? "Active" : "Inactive";
        tooltip.Q<StatusElement>("satisfied").SetCorrectness(node->satisfied);
    }
}
