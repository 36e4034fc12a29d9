/// <summary>
/// Deconstructable single-item behaviour bound to the stool prop prototype, unchanged.
/// </summary>
public unsafe class CollectableStoolBehavior : DeconstructableSingleItemBehavior
{
    public CollectableStoolBehavior() : base(PropPrototypeId.CollectableStool)
    {
    }
}
