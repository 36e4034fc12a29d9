/// <summary>
/// Deconstructable single-item behaviour bound to the control chair prop prototype.
/// </summary>
public unsafe class CollectableChairControlBehavior : DeconstructableSingleItemBehavior
{
    public CollectableChairControlBehavior() : base(PropPrototypeId.CollectableChairControl)
    {
    }
}
