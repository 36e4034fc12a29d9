/// <summary>
/// Multi-part collectable behaviour tied to the single control desk prototype.
/// </summary>
public unsafe class CollectableControlDeskSingleBehaviour : MultiPartCollectable
{
    public CollectableControlDeskSingleBehaviour() : base(PropPrototypeId.CollectableControlDeskSingle)
    {
    }
}
