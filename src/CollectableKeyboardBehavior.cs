/// <summary>
/// Deconstructable single-item behaviour bound to the keyboard prop prototype, unchanged.
/// </summary>
public unsafe class CollectableKeyboardBehavior : DeconstructableSingleItemBehavior
{
    public CollectableKeyboardBehavior() : base(PropPrototypeId.CollectableKeyboard)
    {
    }
}
