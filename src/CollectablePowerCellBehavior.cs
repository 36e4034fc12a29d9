/// <summary>
/// Collectable item behaviour bound to the power cell prop prototype only.
/// </summary>
public unsafe class CollectablePowerCellBehavior : CollectableItemBehavior
{
    public CollectablePowerCellBehavior() : base(PropPrototypeId.CollectablePowerCell)
    {
    }
}
