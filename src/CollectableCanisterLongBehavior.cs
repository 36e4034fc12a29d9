/// <summary>
/// Deconstructable single-item behaviour bound to the long canister prop prototype.
/// </summary>
public unsafe class CollectableCanisterLongBehavior : DeconstructableSingleItemBehavior
{
    public CollectableCanisterLongBehavior() : base(PropPrototypeId.CollectableCanisterLong)
    {
    }
}
