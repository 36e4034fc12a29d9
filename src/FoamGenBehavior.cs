/*
 * Animates a foam generator and builds its tooltip. Node 0's satisfied flag decides connection and
 * the tooltip status, and consumption on any connection point decides satisfaction. Each frame,
 * the animator speed grows with the number of consuming input points.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class FoamGenBehavior : AnimatedMachineBehaviour
{
    
    public FoamGenBehavior() : base(PropPrototypeId.FoamGen)
    {
    }
    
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
            // Any consuming connection point, input or not, is enough.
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

    public override unsafe void  Update()
    {
        base.Update();
        Node* node = propHandle.p->getNode(0).p;
        int count = 0;
        for (int i = 0; i < node->connectionPointCount; i++)
        {
            ConnectionPoint* cp = PiperMain.p.game.world.get(node->getConnectionPoint(i));
            if (cp->connectionType == ConnectionPointType.Input)
            {
                if (cp->consuming)
                {
                    count++;
                }
            }
        }
        // Only input points count toward speed: 0.9 plus 0.25 for each consuming one, so two give
        // 1.4.
        float workSpeed = 0.9f + count * 0.25f;
        GetComponent<Animator>().SetFloat("workspeed", workSpeed);
    }
}
