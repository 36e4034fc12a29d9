/// <summary>
/// Collectable item behaviour bound to the component prop prototype, adding nothing.
/// </summary>
public unsafe class CollectableComponentBehavior : CollectableItemBehavior
{
    public CollectableComponentBehavior() : base(PropPrototypeId.CollectableComponent)
    {
    }
}
