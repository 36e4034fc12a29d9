/// <summary>
/// Deconstructable single-item behaviour bound to the short canister prop prototype.
/// </summary>
public unsafe class CollectableCanisterShortBehavior : DeconstructableSingleItemBehavior
{
    public CollectableCanisterShortBehavior() : base(PropPrototypeId.CollectableCanisterShort)
    {
    }
}
