/*
 * Shows how much has been loaded into a stacking machine input and lets the player insert
 * Obtainium into it. resetVisualization must run before SetSlotMaxSize. It maps each child's
 * numeric name to that child's step indicator, and SetSlotMaxSize uses the map to pick the
 * indicator for the new capacity. SetAmount clamps the count and pushes it to the indicators.
 * GetPrimaryVerb reads capacity from the prop's itemMaker data, and Interact queues an
 * InsertMakerInputData action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class StackInputSlot : MachinePart, IInteractable
{
    public BaseIndicator hasItemIndicator;
    public BaseStepIndicator itemAmountIndicator;
    /// <summary>
    /// Keys are capacities parsed from the child object names.
    /// </summary>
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
            // Every child needs a name that int.Parse accepts, or a FormatException is thrown. Two
            // children with the same number make Add throw.
            int fillAmount = int.Parse(child.gameObject.name);
            stackIndicators.Add(fillAmount, child.GetComponent<BaseStepIndicator>());
        }
    }

    public void SetAmount(int newAmount)
    {
        amount = Math.Min(newAmount, maxAmount);
        if(hasItemIndicator != null)
        {
            hasItemIndicator.SetState(amount > 0);
        }
        // itemAmountIndicator is used without a null check, so it must be assigned in the
        // inspector or by SetSlotMaxSize first.
        itemAmountIndicator.SetState(amount);
    }

    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        var prop = owner.GetComponent<PropBehaviour>().propHandle.p;
        int inputMax = 0;
        int inputCount = 0;
        // Only the VendingMachine prototype supplies itemMaker capacity here. For any other
        // prototype, inputMax and inputCount stay 0.
        if (prop->prototypeId == PropPrototypeId.VendingMachine)
        {
            inputMax = prop->data.itemMaker.maxInput;
            inputCount = prop->data.itemMaker.inputCount;
        }
        else {
            SUtil.ReleaseAssert(false, "");
        }

        int obtainiumAmount = PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);
        // This inserts as much as both fits and is owned. For example, with maxInput 10,
        // inputCount 7 and 5 Obtainium held, it gives 3.
        int obtainiumToInsert = Math.Min(inputMax - inputCount, obtainiumAmount);
        if(obtainiumToInsert == 0)
        {
            text = $"Insert " + InventoryItemPrototypes.instance[InventoryItemPrototypeId.Obtainium].name;
            actionEnabled = false;
            errorMessage = "";
            return;
        }

        text = $"Insert {InventoryItemPrototypes.instance[InventoryItemPrototypeId.Obtainium].name} x{obtainiumToInsert}";
        actionEnabled = true;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        Debug.Log("Interacted with StackInput");
        PiperMain.p.game.inputActionManager.add(new InsertMakerInputData()
        {
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>()),
        });
    }

    public void SetSlotMaxSize(int newMax)
    {
        maxAmount = newMax;

        foreach (var child in stackIndicators)
        {
            child.Value.gameObject.SetActive(false);
        }

        BaseStepIndicator foundChild = null;
        for (int i = newMax; i > 0; i--)
        {
            // Because i starts at newMax and only falls, this test passes only on the first pass.
            // So only an indicator keyed exactly newMax is chosen.
            if (stackIndicators.ContainsKey(i) && i >= newMax)
            {
                foundChild = stackIndicators[i];
            }
        }

        if (foundChild == null)
        {
            // Otherwise the code falls back to the last entry the dictionary enumerates. Last
            // throws if the map has no entries.
            foundChild = stackIndicators.Last().Value;
        }
        itemAmountIndicator = foundChild;
        itemAmountIndicator.gameObject.SetActive(true);
        itemAmountIndicator.SetState(amount);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}
