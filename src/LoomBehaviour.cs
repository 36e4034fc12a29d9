/*
 * Reports a loom's state to the animation base class and to its tooltip. Node 0's satisfied flag
 * gives connection and the Active or Inactive status. Consumption on any connection point marks
 * the loom satisfied.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class LoomBehaviour : AnimatedMachineBehaviour, IAmMovable
{

    public LoomBehaviour() : base(PropPrototypeId.Loom)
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
        unsafe
        {
            return propHandle.p->getNode(0).p->satisfied;
        }
    }

    protected override bool IsSatisfied()
    {
        unsafe
        {
            Node* node = propHandle.p->getNode(0).p;
            // One consuming point is enough; with no connection points the loom is never
            // satisfied.
            for (int i = 0; i < node->connectionPointCount; i++)
            {
                if (PiperMain.p.game.world.get(node->getConnectionPoint(i))->consuming)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// The new modifier hides the inherited static method, so the loom builds its own tooltip with
    /// status and fluid-need sections.
    /// </summary>
    public static new TooltipElement staticCreateTooltip(PropHandle propHandle)
    {
        TooltipElement tooltip = PropBehaviour.baseStaticCreateTooltip(propHandle);

        PropBehaviour.addActiveStatusTooltip(tooltip);
        
        PropBehaviour.addFluidOnlyNeedTooltip(propHandle, tooltip);

        return tooltip;
    }
    
    
    public static new void staticUpdateTooltip(PropHandle propHandle, TooltipElement tooltip)
    {
        PropBehaviour.baseStaticUpdateTooltip(propHandle, tooltip);
        PropBehaviour.updateFluidOnlyNeedTooltip(propHandle, tooltip);
        unsafe
        {
            Node* node = propHandle.p->getNode(0).p;

            // The status text and its correctness both follow node 0's satisfied flag.
            tooltip.Q<StatusElement>("satisfied").status = node->satisfied ? "Active" : "Inactive";
            tooltip.Q<StatusElement>("satisfied").SetCorrectness(node->satisfied);
        }
    }
}
