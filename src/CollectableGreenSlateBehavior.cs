/// <summary>
/// Collectable item behaviour bound to the green slate prop prototype only.
/// </summary>
public unsafe class CollectableGreenSlateBehavior : CollectableItemBehavior
{
    public CollectableGreenSlateBehavior() : base(PropPrototypeId.CollectableGreenSlate)
    {
    }
}
