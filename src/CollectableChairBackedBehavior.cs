/// <summary>
/// Deconstructable single-item behaviour bound to the backed chair prop prototype.
/// </summary>
public unsafe class CollectableChairBackedBehavior : DeconstructableSingleItemBehavior
{
    public CollectableChairBackedBehavior() : base(PropPrototypeId.CollectableChairBacked)
    {
    }
}
