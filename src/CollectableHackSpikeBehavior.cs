/// <summary>
/// Collectable item behaviour bound to the hack spike prop prototype only.
/// </summary>
public unsafe class CollectableHackSpikeBehavior : CollectableItemBehavior
{
    public CollectableHackSpikeBehavior() : base(PropPrototypeId.CollectableHackSpike)
    {
    }
}
