/*
 * Every payload member starts at offset 0, so all of them overlay the same 64 bytes: writing one
 * overwrites the others, and only the member that matches the action's type holds meaningful data.
 * With sequenceNumber (4), type (4) and allocatorData (8) in front, these 64 bytes bring
 * InputAction to 80, the size that ClientToServerPacket reserves for each action.
 */
using System.Runtime.InteropServices;

// the data of an InputAction; the member in use follows from its type
[StructLayout(LayoutKind.Explicit, Size = 64)]
public struct InputActionData
{
    [FieldOffset(0)] public PlacePropData placeProp;
    [FieldOffset(0)] public PlacePropWithCostData placePropWithCost;
    [FieldOffset(0)] public RemovePropWithCraftCostRefundData removePropWithCraftCostRefund;
    [FieldOffset(0)] public DeletePropData deleteProp;
    [FieldOffset(0)] public MovePropData moveProp;
    [FieldOffset(0)] public SlotCrafterChangeRecipeData slotCrafterChangeRecipe;
    [FieldOffset(0)] public SlotCrafterSlotInteractionData slotCrafterSlotInteraction;
    [FieldOffset(0)] public SlotCrafterSuperSlotInteractionData slotCrafterSuperSlotInteraction;
    [FieldOffset(0)] public PlacePipeData placePipe;
    [FieldOffset(0)] public DisconnectPipeData disconnectPipe;
    [FieldOffset(0)] public PlacePlatformData placePlatform;
    [FieldOffset(0)] public DeletePlatformData deletePlatform;
    [FieldOffset(0)] public SetPropUpgradeSlotData setPropUpgradeSlot;
    [FieldOffset(0)] public CollectMakerOutputData collectMakerOutput;
    [FieldOffset(0)] public BuyItemData buyItem;
    [FieldOffset(0)] public CollectCollectableData collectCollectable;
    [FieldOffset(0)] public CollectPartData collectPart;
    [FieldOffset(0)] public DisintegrateData disintegrate;
    /// <summary>
    /// CollectSubstrate's payload is empty, so no bytes here carry meaning for that action.
    /// </summary>
    [FieldOffset(0)] public CollectSubstrateData collectSubstrate;
    [FieldOffset(0)] public CycleGoalSinkInputData cycleGoalSinkInput;
    [FieldOffset(0)] public InsertMakerInputData insertMakerInput;
}
