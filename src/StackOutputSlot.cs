/*
 * Displays the fill of a stacking output and lets the player take items from the owning prop's
 * refreshable data. resetVisualization must run before SetSlotMaxSize, which picks one child step
 * indicator by capacity from a map keyed by child names. The displayed amount comes from
 * SetAmount, but the verb text and Interact read the prop's refreshable flags directly. An index
 * counts as takeable when getCollected returns true for it, and Interact queues a CollectPartData
 * for the first such index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StackOutputSlot : MachinePart, IInteractable
{
    public BaseIndicator hasItemIndicator;
    public BaseStepIndicator itemAmountIndicator;
    Dictionary<int, BaseStepIndicator> stackIndicators;

    public int amount;
    public int maxAmount;

    public override void resetVisualization()
    {
        base.resetVisualization();

        stackIndicators = new Dictionary<int, BaseStepIndicator>();
        for (int i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            // Child names must parse as integers and be unique, or int.Parse or Dictionary.Add
            // throws.
            int fillAmount = int.Parse(child.gameObject.name);
            stackIndicators.Add(fillAmount, child.GetComponent<BaseStepIndicator>());
        }
    }

    public void SetAmount(int newAmount)
    {
        // Clamping keeps amount at or below maxAmount, so IsFull's equality test holds once the
        // slot reaches capacity.
        amount = Math.Min(newAmount, maxAmount);
        if(hasItemIndicator != null)
        {
            hasItemIndicator.SetState(amount > 0);
        }

        if(itemAmountIndicator != null){
            itemAmountIndicator.SetState(amount);
        }
    }

    public bool IsFull()
    {
        return amount == maxAmount;
    }

    public void ClearToInventory()
    {
    }

    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        var prop = owner.GetComponent<PropBehaviour>().propHandle.p;
        var itemName = InventoryItemPrototypes.instance[prop->data.refreshable.givenItem].name;

        int takeableCount = 0;
        // For example, with maxAmount 3 and getCollected returning false, true, true,
        // takeableCount is 2.
        for(int i = 0; i < prop->data.refreshable.maxAmount; i++)
        {
            if(prop->data.refreshable.getCollected(i))
            {
                takeableCount++;
            }
        }

        if(takeableCount > 0)
        {
            // The label shows amountPerPull, not the number of takeable entries.
            text = $"Take {itemName} x{prop->data.refreshable.amountPerPull}";
            actionEnabled = true;
            errorMessage = "";
            return;
        }
        else
        {
            text = $"Take {itemName} x0";
            actionEnabled = false;
            errorMessage = "";
            return;
        }
    }

    public unsafe void Interact(InteractionMode interactionMode)
    {
        var prop = owner.GetComponent<PropBehaviour>().propHandle.p;
        int freshItemIndex = -1;
        for (int i = 0; i < prop->data.refreshable.maxAmount; i++)
        {
            if (prop->data.refreshable.getCollected(i))
            {
                freshItemIndex = i;
                // The loop stops at the first hit, which is index 1 in the example above.
                break;
            }
        }
        Debug.Log($"Collecting {freshItemIndex}");
        // When no index is takeable, nothing is queued.
        if(freshItemIndex == -1)
        {
            return;
        }
        PiperMain.p.game.inputActionManager.add(new CollectPartData()
        {
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>()),
            partIndex = freshItemIndex
        });
    }

    public void SetSlotMaxSize(int newMax)
    {
        maxAmount = newMax;

        foreach(var child in stackIndicators)
        {
            child.Value.gameObject.SetActive(false);
        }

        BaseStepIndicator foundChild = null;
        for (int i = newMax; i > 0; i--)
        {
            // Counting down from newMax, only i equal to newMax passes, so the exact key is the
            // only possible match.
            if(stackIndicators.ContainsKey(i) && i >= newMax)
            {
                foundChild = stackIndicators[i];
            }
        }

        if(foundChild == null)
        {
            // This falls back to the last entry the dictionary enumerates. Last throws on an empty
            // map.
            foundChild = stackIndicators.Last().Value;
        }
        itemAmountIndicator = foundChild;
        itemAmountIndicator.gameObject.SetActive(true);
        itemAmountIndicator.SetState(amount);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        // This uses the locally set amount, not the prop flags that GetPrimaryVerb counts.
        return amount > 0;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
