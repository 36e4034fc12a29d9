/*
 * Shows a machine's output as a fraction of capacity and collects all of it in one interaction.
 * SetAmount clamps the count, updates the optional indicators and enables the collider only while
 * something is held. Interact queues a CollectMakerOutputData action and clears the HUD tooltip.
 * It then plays a burst sized by the amount and empties the slot locally.
 */
using UnityEngine;

public class StackOutputSlotContinuous : MachinePart, IInteractable
{
    public BaseIndicator hasItemIndicator;
    public BaseContinuousIndicator itemAmountContinuousIndicator;

    public InventoryItemPrototypeId containedItem;
    public ParticleSystem collectedSystem;

    public int amount;
    public int maxAmount;

    public void SetAmount(int newAmount)
    {
        amount = Mathf.Min(newAmount, maxAmount);
        if(hasItemIndicator != null)
        {
            hasItemIndicator.SetState(amount > 0);
        }

        if(itemAmountContinuousIndicator != null){
            // The indicator receives a fraction from 0 to 1. For example, 3 of 12 gives 0.25.
            itemAmountContinuousIndicator.SetState((float)amount / maxAmount);
        }

        GetComponent<Collider>().enabled = amount > 0;
    }

    public bool IsFull()
    {
        return amount == maxAmount;
    }

    public void ClearToInventory()
    {
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        var item = InventoryItemPrototypes.instance[containedItem];
        text = $"Take {item.name} x{amount}";
        actionEnabled = true;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        PiperMain.p.game.inputActionManager.add(new CollectMakerOutputData()
        {
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>())
        });

        var gameHud = FindAnyObjectByType<GameHud>();
        gameHud.ClearTooltip();

        if(collectedSystem != null)
        {
            // This must run before SetAmount(0) below, because the burst size reads amount. For
            // example, 4 items give 40 particles.
            collectedSystem.emission.SetBurst(0, new ParticleSystem.Burst(0, 10 * amount));
            collectedSystem.Play();
        }

        // The amount is zeroed right after queueing, which also disables the collider.
        SetAmount(0);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return amount > 0;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public override void resetVisualization()
    {
        base.resetVisualization();
    }
}
