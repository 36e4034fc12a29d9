/// <summary>
/// Deconstructable single-item behaviour bound to the cart prop prototype, unchanged.
/// </summary>
public unsafe class CollectableCartBehavior : DeconstructableSingleItemBehavior
{
    public CollectableCartBehavior() : base(PropPrototypeId.CollectableCart)
    {
    }
}
