/*
 * Shows a consolidator's stored output and working state, and fills its hover tooltip. Update runs
 * on a staggered subset of ticks. It copies the stored count into the output slot and lights the
 * working indicator when any node is satisfied. IsConnected gives the base class that same node
 * test, and IsSatisfied gives it a storage-not-full test. The tooltip create method adds the named
 * labels that the update method later finds by name and fills, so create must run first.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class ConsolidatorBehaviour : AnimatedMachineBehaviour, IAmMovable
{
    public StackOutputSlotContinuous outputSlot;
    public BaseIndicator workingIndicator;
    public ConsolidatorBehaviour() : base(PropPrototypeId.Consolidator)
    {
    }
    
    public PropHandle GetHandle()
    {
        return propHandle;
    }

    public override void Update()
    {
        base.Update();
        ulong timeToUpdate = 12;
        // Work happens only in frames whose current tick matches the instance ID modulo 12. An ID
        // of 25 gives 1, so this consolidator updates on ticks 1, 13, 25 and so on.
        if (((ulong)gameObject.GetInstanceID()) % timeToUpdate != PiperMain.p.game.world.data.currentTick % timeToUpdate)
        {
            return;
        }
        unsafe
        {
            Prop* prop = PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId.Consolidator);
            // A null prop ends the update without touching the slot or the indicator.
            if (prop == null)
            {
                return;
            }

            int count = 0;
            for (int i = 0; i < prop->nodeCount; i++)
            {
                if (PiperMain.p.game.world.get(prop->getNode(i))->satisfied == true)
                {
                    count += 1;
                }
            }
            int maxStored = 300;
            outputSlot.SetAmount(prop->data.itemMaker.storedCount);
            // The slot's cap is the fixed 300 set here, not the prop's own maxStored.
            outputSlot.maxAmount = maxStored;
            if (workingIndicator != null)
            {
                workingIndicator.SetState(count > 0);
            }
        }
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        if (workingIndicator != null)
        {
            workingIndicator.Init(false);
        }
    }
    
    protected override bool IsConnected()
    {
        unsafe
        {
            for (int i = 0; i < propHandle.p->nodeCount; i++)
            {
                if (propHandle.p->getNode(i).p->satisfied == true)
                {
                    return true;
                }
            }
            return false;
        }
    }

    protected override bool IsSatisfied()
    {
        unsafe
        {
            // There is room while storedCount is below maxStored; equal counts mean full.
            return propHandle.p->data.itemMaker.storedCount < propHandle.p->data.itemMaker.maxStored;
        }
    }
    public GameObject GetGameObject()
    {
        return gameObject;
    }
    public static TooltipElement staticCreateTooltip(PropHandle propHandle)
    {
        TooltipElement tooltip = PropBehaviour.baseStaticCreateTooltip(propHandle);

        Label countLabel = new Label() { name = "count" };
        countLabel.AddToClassList("hudtext");
        tooltip.Add(countLabel);

        Label storedLabel = new Label() { name = "stored" };
        storedLabel.AddToClassList("hudtext");
        tooltip.Add(storedLabel);
        
        Label fullLabel = new Label() { name = "full" };
        fullLabel.AddToClassList("hudtext");
        Label nextLabel = new Label() { name = "next" };
        nextLabel.AddToClassList("hudtext");
       
        tooltip.Add(fullLabel);
        tooltip.Add(nextLabel);

        return tooltip;
    }
    
    public static void staticUpdateTooltip(PropHandle propHandle, TooltipElement tooltip)
    {
        PropBehaviour.baseStaticUpdateTooltip(propHandle, tooltip);
        World world = PiperMain.p.game.world;
        unsafe
        {
            Prop* prop = propHandle.p;
            int connectedCount = prop->data.itemMaker.connectionCount;
            tooltip.Q<Label>("count").text = $"Connected: {connectedCount} / {prop->nodeCount}";

            tooltip.Q<Label>("stored").text = $"Stored: {prop->data.itemMaker.storedCount} / {prop->data.itemMaker.maxStored}";

            // The next-item line is shown only while storage has room and at least one connection
            // exists.
            bool displayNext = prop->data.itemMaker.storedCount < prop->data.itemMaker.maxStored && connectedCount > 0;
        
            string fullText = "Time until full: Never";
            if (connectedCount > 0)
            {   
                // Time until full is the ticks left to the pending make plus one interval for each
                // further free slot. The interval is respawnTicksPerScrap divided by the
                // connection count and scaled by 0.8, then by the upgrade modifier when slot 0 is
                // upgraded. For example, 1000 respawn ticks and 2 connections give an interval of
                // 400. With 3 free slots and the next make 100 ticks away, the total is 2 × 400 +
                // 100 = 900 ticks, divided by TICKS_PER_SECOND before formatting.
                int remainingAvailable = prop->data.itemMaker.maxStored - prop->data.itemMaker.storedCount;
                int startToFirstEnd = (int)(prop->data.itemMaker.nextMakeTick - PiperMain.p.game.world.data.currentTick);
                int intervalLength = (int)(Constants.respawnTicksPerScrap / connectedCount * 0.8f);
                
                //handle upgrade
                if (prop->getUpgraded(0))
                {
                    intervalLength = (int)(intervalLength * Constants.consolidatorSpeedUpgradeMod);
                }
                
                int accumulatedFutureIntervals = intervalLength * (remainingAvailable - 1);
                int totalAccumulatedToFull = accumulatedFutureIntervals+startToFirstEnd;
                // When storage is full the text reads Output Full and the computed time is not
                // used.
                fullText = prop->data.itemMaker.storedCount == prop->data.itemMaker.maxStored ? "Output Full" : "Time until full: " + Utils.formatSecondsAsTime((ulong)totalAccumulatedToFull/Constants.TICKS_PER_SECOND);
            }

            tooltip.Q<Label>("full").text = fullText;
            tooltip.Q<Label>("next").style.display = displayNext ? DisplayStyle.Flex : DisplayStyle.None;
            if (!displayNext)
            {
                return;
            }
            tooltip.Q<Label>("next").text = "Time until next: " + Utils.formatSecondsAsTime((prop->data.itemMaker.nextMakeTick - world.data.currentTick) / Constants.TICKS_PER_SECOND);
        }
    }
}
