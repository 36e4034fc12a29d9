/// <summary>
/// Collectable item behaviour bound to the plasma cell prop prototype only.
/// </summary>
public unsafe class CollectablePlasmaCellBehavior : CollectableItemBehavior
{
    public CollectablePlasmaCellBehavior() : base(PropPrototypeId.CollectablePlasmaCell)
    {
    }
}
