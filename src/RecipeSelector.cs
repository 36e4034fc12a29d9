/*
 * Vending-machine button that buys recipeToSet. The action is enabled only when the recipe's
 * research is unlocked and the Obtainium count covers its cost. The button shows one of three
 * objects based on those same two conditions, refreshed on a staggered schedule. Interact queues a
 * BuyItemData action, and the tooltip is built from the item's prototype.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class RecipeSelector : MachinePart, IInteractable, TooltipProvider
{
    public enum RecipeState
    {
        Locked,
        Unlocked,
        Selected,
    }

    public InventoryItemPrototypeId recipeToSet;

    [NonSerialized]
    private InventoryItemPrototypeId ownerRecipe;

    public GameObject lockedObject;
    public GameObject unlockedObject;
    public GameObject selectedObject;

    /// <summary>
    /// Interact ignores the button while this is Locked.
    /// </summary>
    public RecipeState state = RecipeState.Unlocked;

    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        var recipe = InventoryItemPrototypes.instance[recipeToSet].recipe;
        var recipeName = InventoryItemPrototypes.instance[recipeToSet].name;
        if (!PiperMain.p.game.world.data.researchData.getUnlocked(recipe.requiredResearch))
        {
            text = $"Recipe not researched {recipe.requiredResearch}";
            actionEnabled = false;
            errorMessage = "";
            return;
        }

        var prop = owner.gameObject.GetComponent<PropBehaviour>().propHandle.p;

        // Example: a cost of 5 with 3 Obtainium in the inventory gives "Not enough Obtainium".
        if (InventoryItemPrototypes.instance[recipeToSet].recipe.cost > PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium))
        {
            text = $"Not enough Obtainium";
            actionEnabled = false;
            errorMessage = "";
            return;
        }
        
        text = $"Craft {recipeName}";
        actionEnabled = true;
        errorMessage = "";
    }

    public unsafe void Interact(InteractionMode interactionMode)
    {
        if (state == RecipeState.Locked)
        {
            return;
        }

        var prop = owner.GetComponent<PropBehaviour>().propHandle.p;
        // Only a VendingMachine owner queues a purchase; any other prototype fails a release
        // assert.
        if (prop->prototypeId == PropPrototypeId.VendingMachine)
        {
            PiperMain.p.game.inputActionManager.add(new BuyItemData()
            {
                itemToBuy = recipeToSet,
            });
        } else { SUtil.ReleaseAssert(false); }
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    
    void Update()
    {
        const ulong durationFramesMod = 6ul;
        // Runs the visual update on one tick in six, chosen by instance ID so that selectors
        // spread their work. Example: instance ID 20 gives 20 % 6 = 2, so updates happen on ticks
        // 2, 8, 14 and so on.
        if ((ulong)gameObject.GetInstanceID() % durationFramesMod != PiperMain.p.game.world.data.currentTick % durationFramesMod)
        {
            return;
        }
        doVisualUpdate();
    }

    private void doVisualUpdate()
    {
        var item = InventoryItemPrototypes.instance[recipeToSet];
        bool unlockedPrereq = PiperMain.p.game.world.data.researchData.getUnlocked(item.recipe.requiredResearch);
        bool hasCost = item.recipe.cost <= PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);

        // Exactly one of the three objects is active: locked without the research, unlocked with
        // the research but too little Obtainium, and selected when both conditions hold.
        lockedObject.SetActive(!unlockedPrereq);
        unlockedObject.SetActive(unlockedPrereq && !hasCost);
        selectedObject.SetActive(unlockedPrereq && hasCost);
    }

    public void setOwnerRecipe(InventoryItemPrototypeId newRecipe)
    {
        ownerRecipe = newRecipe;
        // Refreshes at once instead of waiting for this selector's next scheduled tick.
        doVisualUpdate();
    }

    public TooltipElement createTooltip()
    {
        var t = new TooltipElement();
        InventoryItemPrototypes.instance.addItemTooltip(t, recipeToSet, true, true, true);

        return t;
    }

    public void updateTooltip(TooltipElement tooltip)
    {
    }
}
