/*
 * Upgrade slot on a prop where the player puts in or takes out an item. The slot's item type comes
 * from the owner prototype's upgradeSlots at upgradeIndex, and its filled state from the prop's
 * upgraded flag. Interact only queues a SetPropUpgradeSlotData action that flips that flag.
 * UpdateVisuals and resetVisualization refresh the indicators and cache hasItem. Latching sockets
 * use that cached value to refuse taking a loaded item back.
 */
using System;
using UnityEngine;

public class ItemSocket : MachinePart, IInteractable, IGetHighlighted
{
    public BaseIndicator lockedOnIndicator;
    public BaseIndicator lockedOffIndicator;
    public BaseIndicator filledIndicator;

    /// <summary>
    /// Replaces the default text; any "{itemName}" inside it is replaced with the slot item's name.
    /// </summary>
    public string customInsertText = "";

    public ResearchId requiredResearch = ResearchId.Base;

    /// <summary>
    /// Index into the prototype's upgradeSlots and into the prop's upgraded flags. The default -1
    /// is not a valid slot, so each socket needs it set.
    /// </summary>
    public int upgradeIndex = -1;

    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        actionEnabled = true;
        text = "";
        errorMessage = "";

        World world = PiperMain.p.game.world;
        Prop* prop = world.get(owner.GetComponent<PropBehaviour>().propHandle);
        var itemType = PropPrototypes.instance[prop->prototypeId].upgradeSlots[upgradeIndex].itemType;
        
        string itemName = "";
        if (itemType != InventoryItemPrototypeId.None)
        {
            itemName = InventoryItemPrototypes.instance[itemType].name;
        }
        bool upgraded = prop->getUpgraded(upgradeIndex);

        // Later steps override earlier ones, in this order: "Take" or "Put" plus the item name;
        // then the custom text; then the raw custom text for a slot without an item type; then
        // empty text for a filled latching socket.
        text = (upgraded ? "Take " : "Put ") + itemName;
        if (customInsertText != "")
        {
            text = customInsertText.Replace("{itemName}", itemName);
        }
        if (itemType == InventoryItemPrototypeId.None)
        {
            text = customInsertText;
        }

        if (hasItem && latching)
        {
            text = "";
            errorMessage = "";
        }

        // Can't load the item if we don't have it
        if (!upgraded && itemType != InventoryItemPrototypeId.None && PiperMain.p.game.world.data.inventory.getCount(itemType) == 0)
        {
            actionEnabled = false;
            errorMessage = $"Not enough {itemName}";
        }

        // Research is checked last, so its message replaces "Not enough" when both apply.
        if (!world.data.researchData.getUnlocked(requiredResearch))
        {
            actionEnabled = false;
            errorMessage = $"Requires research {requiredResearch}";
        }
    }

    public unsafe void Interact(InteractionMode interactionMode)
    {
        // Uses hasItem as cached by the last visual refresh, not a fresh read of the prop.
        if (hasItem && latching)
        {
            return;
        }
        World world = PiperMain.p.game.world;
        if (!world.data.researchData.getUnlocked(requiredResearch))
        {
            return;
        }

        bool upgraded = world.get(owner.GetComponent<PropBehaviour>().propHandle)->getUpgraded(upgradeIndex);

        // Requests the opposite of the current state, so one interaction either fills or empties
        // the slot. The change itself happens when the queued action is processed.
        PiperMain.p.game.inputActionManager.add(new SetPropUpgradeSlotData()
        { 
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>()),
            index = upgradeIndex,
            upgraded = !upgraded,
        });
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        if (hasItem && latching)
        {
            return false;
        }

        return true;
    }

    public unsafe void HighlightOn()
    {
        if (highlightGO != null)
        {
            highlightGO.SetActive(true);
            Prop* prop = PiperMain.p.game.world.get(owner.GetComponent<PropBehaviour>().propHandle);
            if (prop == null)
            {
                return;
            }
            
            // This local hasItem shadows the field. It means the inventory holds at least one of
            // the slot's item, not that the socket is filled.
            bool hasItem = PiperMain.p.game.world.data.inventory.getCount(PropPrototypes.instance[prop->prototypeId].upgradeSlots[upgradeIndex].itemType) > 0;

            foreach (var indicator in highlightGO.GetComponentsInChildren<BaseIndicator>(true))
            {
                indicator.SetState(hasItem);
            }
        }
    }

    public void HighlightOff()
    {
        if (highlightGO != null)
        {
            highlightGO.SetActive(false);
        }
    }

    public GameObject highlightGO;

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    /// <summary>
    /// When true, a filled socket cannot be emptied again through this part.
    /// </summary>
    public bool latching = false;
    private bool hasItem = false;

    public unsafe void UpdateVisuals()
    {
        Prop* prop = PiperMain.p.game.world.get(owner.GetComponent<PropBehaviour>().propHandle);
        var itemType = PropPrototypes.instance[prop->prototypeId].upgradeSlots[upgradeIndex].itemType;
        hasItem = prop->getUpgraded(upgradeIndex);
        // filledIndicator must be assigned for this line to work, whereas resetVisualization
        // simply returns early when it is missing.
        filledIndicator.SetState(hasItem);

        if (couldPutIndicator != null && itemType != InventoryItemPrototypeId.None)
        {
            // Lit when the slot is filled or the player holds at least one matching item; skipped
            // for slots without an item type.
            couldPutIndicator.SetState(hasItem || PiperMain.p.game.world.data.inventory.getCount(itemType) > 0);
        }
    }

    public override unsafe void resetVisualization()
    {
        base.resetVisualization();
        if (couldPutIndicator != null)
        {
            // Indicators start off on reset and get their real state later from UpdateVisuals or
            // HighlightOn.
            couldPutIndicator.Init(false);
        }
        if (filledIndicator == null)
        {
            return;
        }
        Prop* prop = PiperMain.p.game.world.get(owner.GetComponent<PropBehaviour>().propHandle);
        hasItem = prop->getUpgraded(upgradeIndex);
        filledIndicator.Init(hasItem);

        if (highlightGO != null)
        {
            foreach (var indicator in highlightGO.GetComponentsInChildren<BaseIndicator>())
            {
                indicator.Init(false);
            }
        }
    }

    public BaseIndicator couldPutIndicator;
}
