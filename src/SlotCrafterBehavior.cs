/*
 * Live view of slot-based crafting machines. It shows the Recipes child model that matches the
 * prop's current recipe, drives a progress indicator, and turns player actions such as slot
 * interaction, super interaction and recipe cycling into input actions queued on the input manager
 * instead of changing the prop directly. The recipe list is built only for the Fabricator
 * prototype, and tooltips describe the current recipe's output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;
using static UnityEngine.UIElements.Length;

public class SlotCrafterBehavior : AnimatedMachineBehaviour
{
   

    
    /// <summary>
    /// Rebuilt from the fabricator recipe keys on every reset and visual update, and filled only
    /// for Fabricator props.
    /// </summary>
    protected List<InventoryItemPrototypeId> recipes; 
    protected int recipeIndex;
    public BaseContinuousIndicator progressIndicator;

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        UpdateRecipeSetup();
    }

    unsafe void UpdateRecipeSetup()
    {
        if (PropPrototypeId == PropPrototypeId.Fabricator)
        {
            recipes = Constants.fabricatorRecipes.Keys.ToList();
            recipeIndex = recipes.IndexOf(propHandle.p->data.slotCrafter.recipe);
        }
        
        Transform recipesTransform = transform.Find("Recipes");
        for (int i = 0; i < recipesTransform.childCount; i++)
        {
            Transform child = recipesTransform.GetChild(i);
            // Child names must equal the recipe id's ToString form; only the matching child stays
            // active.
            child.gameObject.SetActive(child.name == recipes[recipeIndex].ToString());
        }
    }
    
    public void InteractWithSlot(int slotIndex)
    {
        PiperMain.p.game.inputActionManager.add(new SlotCrafterSlotInteractionData()
        {
            prop = new PropNetworkIdentifier(this),
            slotIndex = slotIndex,
        });
    }

    public void SuperInteraction()
    {
        PiperMain.p.game.inputActionManager.add(new SlotCrafterSuperSlotInteractionData()
        {
            prop = new PropNetworkIdentifier(this),
        });
    }

    public void NextRecipe()
    {
        // Wraps around, so with three recipes index 2 becomes 0; the prop's recipe changes only
        // once the queued action is processed, and the next refresh re-reads the index from the
        // prop.
        recipeIndex = (recipeIndex + 1) % recipes.Count;
        PiperMain.p.game.inputActionManager.add(new SlotCrafterChangeRecipeData()
        {
            prop = new PropNetworkIdentifier(this),
            recipe = recipes[recipeIndex],
        });
        
    }

    public override unsafe void updateVisualisation()
    {
        base.updateVisualisation();
        UpdateRecipeSetup();
        
        if (progressIndicator == null)
            return;
        
        float progress = 0.0f;
        // A next make tick of ulong.MaxValue means nothing is scheduled, so progress stays 0.
        if (propHandle.p->data.slotCrafter.nextMakeTick < ulong.MaxValue)
        {
            int completeTime = Constants.fabricatorRecipes[propHandle.p->data.slotCrafter.recipe].craftTime;

            // The fraction of craft time still remaining: a next make tick of 150, current tick
            // 120 and craft time 60 give 30 / 60 = 0.5.
            progress = (float)(propHandle.p->data.slotCrafter.nextMakeTick - PiperMain.p.game.world.data.currentTick) /completeTime;
        }
        progressIndicator.SetState(progress);
    }

    protected override unsafe bool IsConnected()
    {
        return propHandle.p->getNode(0).p->satisfied;
    }
    
    protected override unsafe bool IsSatisfied()
    {
        
        bool anySlotCrafting = false;
        // A slot counts as crafting when it holds an input but no output yet; one such slot is
        // enough.
        for (int i = 0; i < propHandle.p->data.slotCrafter.slotCount; i++)
        {
            if (propHandle.p->data.slotCrafter.getInput(i) && !propHandle.p->data.slotCrafter.getOutput(i))
            {
                anySlotCrafting = true;
            }
        }
        
        return IsConnected() && anySlotCrafting;
    }

    public bool AnyRecipeAvailable()
    {
        return true;
    }
    
    /// <summary>
    /// Returns null for any prototype other than Fabricator, so staticCreateTooltip needs a
    /// Fabricator prop.
    /// </summary>
    public static unsafe SlotCrafterRecipe GetCurrentRecipe(PropHandle propHandle)
    {
        if (propHandle.p->prototypeId == PropPrototypeId.Fabricator)
        {
            return Constants.fabricatorRecipes[propHandle.p->data.slotCrafter.recipe];
        }
        
        return null;
    }
    
    /// <summary>
    /// Subclasses pass their own prototype id through to the base behaviour.
    /// </summary>
    protected SlotCrafterBehavior(PropPrototypeId propPrototypeId) : base(propPrototypeId)
    {
    }

    

    public static TooltipElement staticCreateTooltip(PropHandle propHandle)
    {
        TooltipElement container = baseStaticCreateTooltip(propHandle);

        SlotCrafterRecipe recipe = GetCurrentRecipe(propHandle);
        InventoryItemPrototype output = InventoryItemPrototypes.instance[recipe.outputId];
        var title = new Label() { name = "crafting-heading" };
        title.text = $"Crafting {output.name} x{recipe.outputAmount}";
        
        title.AddToClassList("hudtext");
        container.Add(title);

        

        SlotCrafterRecipeTooltipProvider.addSlotCrafterRecipeTooltip(propHandle, container);

        return container;
    }
    
    public static void staticUpdateTooltip(PropHandle propHandle, TooltipElement tooltip)
    {
        baseStaticUpdateTooltip(propHandle, tooltip);
        
        SlotCrafterRecipeTooltipProvider.updateSlotCrafterRecipeTooltip(propHandle, tooltip);
    }
    
}
