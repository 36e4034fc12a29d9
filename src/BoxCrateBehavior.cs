/// <summary>
/// Openable behaviour bound to the box crate prop prototype, adding nothing else.
/// </summary>
public unsafe class BoxCrateBehavior : OpenableBehavior
{
    public BoxCrateBehavior() : base(PropPrototypeId.BoxCrate)
    {
    }
}
