/// <summary>
/// Collectable item behaviour bound to the override module prop prototype only.
/// </summary>
public unsafe class CollectableOverrideModuleBehavior : CollectableItemBehavior
{
    public CollectableOverrideModuleBehavior() : base(PropPrototypeId.CollectableOverrideModule)
    {
    }
}
