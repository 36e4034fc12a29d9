/*
 * Makes a prop something the player can take. The interaction verb names the item stored in the
 * prop's collectable data, and taking it is gated on that data's required research. Interact hands
 * a collect action naming this prop to the input action manager instead of touching the inventory
 * itself. The tooltip describes the given item, and the visual hooks and interaction time are
 * empty defaults for subclasses to override.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class CollectableItemBehavior : PropBehaviour, IInteractable
{
    /// <summary>
    /// None of the methods shown read these three fields, since they all use the prop's collectable
    /// data.
    /// </summary>
    [FormerlySerializedAs("givenItem")] public InventoryItemPrototypeId editorOnly_givenItem =
        InventoryItemPrototypeId.GreenSlate; //THIS IS ONLY FOR OVERRIDES IN EDITOR do not use

    [FormerlySerializedAs("amount")] public int editorOnly_amount = 1;

    public ResearchId editorOnly_requiredResearch = ResearchId.Base;
    //THIS IS ONLY FOR OVERRIDES IN EDITOR do not use

    public CollectableItemBehavior(PropPrototypeId propPrototypeId) : base(propPrototypeId)
    {
    }

    public virtual float interactionTime()
    {
        return 0;
    }

    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Take " + InventoryItemPrototypes.instance[propHandle.p->data.collectable.givenItem].name;
        var err = ErrorMessage();
        // An empty error string is the enabled signal, so GetPrimaryVerb, ErrorMessage and
        // IsInteractable all follow one research rule.
        actionEnabled = err == "";
        errorMessage = err;
    }

    public unsafe string ErrorMessage()
    {
        if (!PiperMain.p.game.world.data.researchData.getUnlocked(propHandle.p->data.collectable.requiredId))
            return $"Requires research {propHandle.p->data.collectable.requiredId}";
        return "";
    }

    public unsafe void Interact(InteractionMode interactionMode)
    {
        // Rechecks the research lock so that a direct call cannot send a collect action while the
        // item is still locked.
        if (!PiperMain.p.game.world.data.researchData.getUnlocked(propHandle.p->data.collectable.requiredId)) return;
        PiperMain.p.game.inputActionManager.add(new CollectCollectableData {prop = new PropNetworkIdentifier(this)});
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return ErrorMessage() == "";
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public static unsafe TooltipElement staticCreateTooltip(PropHandle propHandle)
    {
        var t = new TooltipElement();
        var p = propHandle.p;
        InventoryItemPrototypes.instance.addItemTooltip(t, p->data.collectable.givenItem, false, false, true);
        return t;
    }

    public virtual void StartVisuals()
    {
    }

    public virtual void EndVisuals()
    {
    }

    public virtual void UpdateVisuals()
    {
    }

    public virtual void ResetVisuals()
    {
    }

    public virtual bool IsBeingInteractedWith()
    {
        return false;
    }
}
