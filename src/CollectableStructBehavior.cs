/// <summary>
/// Collectable item behaviour bound to the struct prop prototype, adding nothing.
/// </summary>
public unsafe class CollectableStructBehavior : CollectableItemBehavior
{
    public CollectableStructBehavior() : base(PropPrototypeId.CollectableStruct)
    {
    }
}
