/*
 * Exposes a slot crafter's handle and game object, and asks for its tooltip in both normal and
 * pipe views.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class TransmuterBehavior : SlotCrafterBehavior, IAmMovable
{
    public TransmuterBehavior() : base(PropPrototypeId.Fabricator)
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
    
    public TooltipVisibilityFlags getVisibilityFlags()
    {
        return TooltipVisibilityFlags.Normal | TooltipVisibilityFlags.PipeView;
    }
}
