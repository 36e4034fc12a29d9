/// <summary>
/// Multi-part collectable behaviour tied to the long control desk prototype.
/// </summary>
public unsafe class CollectableControlDeskLongBehaviour : MultiPartCollectable
{
    public CollectableControlDeskLongBehaviour() : base(PropPrototypeId.CollectableControlDeskLong)
    {
    }
}
