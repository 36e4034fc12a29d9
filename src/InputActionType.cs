/// <summary>
/// The kinds of InputAction; the type stored in an action tells which InputActionData member holds
/// its payload.
/// </summary>
public enum InputActionType
{
    PlaceProp, PlacePropUsingItem, PlacePropWithCost, RemovePropWithCraftCostRefund, DeleteProp, MoveProp,
    SlotCrafterChangeRecipe, SlotCrafterSlotInteraction, SlotCrafterSuperSlotInteraction, PlacePipe, DisconnectPipe,
    PlacePlatform, DeletePlatform, SetPropUpgradeSlot, CollectMakerOutput, BuyItem, CollectCollectable, CollectPart,
    Disintegrate, CollectSubstrate, CycleGoalSinkInput, InsertMakerInput,
}
