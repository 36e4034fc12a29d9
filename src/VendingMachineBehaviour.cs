/*
 * Live object for vending machines. On one tick in twelve, staggered by instance id, it clears
 * every recipe button's owner recipe and refreshes its visuals, skipping the refresh when the
 * handle no longer resolves to a vending machine. It also exposes its handle and game object for
 * code that moves it.
 */
using UnityEngine;
using static PropLogic;

public class VendingMachineBehaviour : PropBehaviour, IAmMovable
{
    public RecipeSelector[] recipeButtons;
    public VendingMachineBehaviour() : base(PropPrototypeId.VendingMachine)
    {
    }
    
    public override unsafe void Update()
    {
        ulong modulo = 12;
        if ((ulong)gameObject.GetInstanceID() % modulo != PiperMain.p.game.world.data.currentTick % modulo) return;

        World world = PiperMain.p.game.world;

        if (world.tryGet(propHandle, PropPrototypeId.VendingMachine) == null) return;
        
        foreach (RecipeSelector recipeButton in recipeButtons)
        {
            recipeButton.setOwnerRecipe(InventoryItemPrototypeId.None);
        }
        
        updateVisualisation();
    }

    public PropHandle GetHandle()
    {
        return this.propHandle;
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }
}
