/*
 * Visualises and describes an end-goal sink whose activity depends on node 0 being satisfied.
 * updateVisualisation turns the satisfied particle system on only when the node is satisfied and
 * no substrates are available. It then scales bursts and emission by the item's value. The tooltip
 * pair uses the same value calculation to report the effort contributed, or the effort that would
 * be contributed.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;

public class EndGoalSinkBehaviour : AnimatedMachineBehaviour, IAmMovable
{
    [FormerlySerializedAs("startingInput")] public FluidPrototypeId editorOnly_startingInput = FluidPrototypeId.Matter;
    public ParticleSystemIndicator satisfiedSystem;
    
    public EndGoalSinkBehaviour() : base(PropPrototypeId.EndGoalSink)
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
            // Connection and satisfaction both reduce to node 0's satisfied flag.
            return propHandle.p->getNode(0).p->satisfied;
        }
    }

    protected override bool IsSatisfied()
    {
        unsafe
        {
            return propHandle.p->getNode(0).p->satisfied;
        }
    }

    public override void updateVisualisation()
    {
        base.updateVisualisation();
        
        satisfiedSystem.SetState(IsSatisfied() == true);

        if (IsSatisfied() == false)
        {
            return;
        }
        
        // Any available substrates in the world hold the particles off, even while the sink is
        // satisfied.
        bool shouldHoldOff = PropLogic.getAvailableSubstrates(PiperMain.p.game.world) > 0;
        satisfiedSystem.SetState(shouldHoldOff == false);

        if (shouldHoldOff == true)
        {
            return;
        }
        
        unsafe
        {
            Prop* prop = propHandle.p;

            ConnectionPoint* cp = prop->getNode(0).p->getConnectionPoint(0).p;
            // The value is the table entry for the first connection point's item type divided by
            // 1000, and each upgraded slot doubles it. An entry of 2000 with both upgrades gives
            // 8. Then flowRate is 8 / 100 × 50 = 4, giving a burst of 4 and an emission rate of
            // 0.8.
            float valueFactor = Constants.goalSinkNodeValues[cp->staticItemType] / 1000f;
            if (prop->getUpgraded(0))
            {
                valueFactor *= 2;
            }

            if (prop->getUpgraded(1))
            {
                valueFactor *= 2;
            }
            float baseRate = 50;
            float flowRate = valueFactor / 100 * baseRate;
            satisfiedSystem.SetBurstAmount(Mathf.CeilToInt(flowRate));
            satisfiedSystem.SetEmissionRate(flowRate / 5);
        }
    }

    /// <summary>
    /// The new modifier hides the base static method, so this type supplies its own tooltip layout.
    /// </summary>
    public static new TooltipElement staticCreateTooltip(PropHandle propHandle)
    {
        TooltipElement tooltip = PropBehaviour.baseStaticCreateTooltip(propHandle);

        PropBehaviour.addActiveStatusTooltip(tooltip);
        
        PropBehaviour.addFluidOnlyNeedTooltip(propHandle, tooltip);

        Label outputLabel = new Label();
        outputLabel.text = "Produces:";
        outputLabel.AddToClassList("hudtext");
        outputLabel.AddToClassList("tooltipsection");
        tooltip.Add(outputLabel);

        Label broadcastCount = new Label(){ name = "outputcount" };
        broadcastCount.text = $"Contributing 0 effort";
        broadcastCount.AddToClassList("hudtext");
        broadcastCount.style.marginLeft = 5;
        tooltip.Add(broadcastCount);

        return tooltip;
    }
    
    
    public static new void staticUpdateTooltip(PropHandle propHandle, TooltipElement tooltip)
    {
        PropBehaviour.baseStaticUpdateTooltip(propHandle, tooltip);
        PropBehaviour.updateFluidOnlyNeedTooltip(propHandle, tooltip);
        unsafe
        {            
            Prop* prop = propHandle.p;

            Node* node = prop->getNode(0).p;
            ConnectionPoint* cp = node->getConnectionPoint(0).p;
            tooltip.Q<StatusElement>("satisfied").status = node->satisfied ? "Active" : "Inactive";
            tooltip.Q<StatusElement>("satisfied").SetCorrectness(node->satisfied);
            float valueFactor = Constants.goalSinkNodeValues[cp->staticItemType] / 1000f;
            if (prop->getUpgraded(0))
            {
                valueFactor *= 2;
            }

            if (prop->getUpgraded(1))
            {
                valueFactor *= 2;
            }
            // The same factor is shown whether or not the node is satisfied; only the wording
            // changes.
            tooltip.Q<Label>("outputcount").text = node->satisfied ?  $"Contributing {valueFactor} effort": $"Would contribute {valueFactor} effort";
        }
    }
}
