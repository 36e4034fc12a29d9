/// <summary>
/// Multi-part collectable behaviour tied to the slide rack prop prototype.
/// </summary>
public unsafe class CollectableSlideRackBehaviour : MultiPartCollectable
{
    public CollectableSlideRackBehaviour() : base(PropPrototypeId.CollectableSlideRack)
    {
    }
}
