/// <summary>
/// Deconstructable single-item behaviour bound to the screen prop prototype, unchanged.
/// </summary>
public unsafe class CollectableScreenBehavior : DeconstructableSingleItemBehavior
{
    public CollectableScreenBehavior() : base(PropPrototypeId.CollectableScreen)
    {
    }
}
