/// <summary>
/// Multi-part collectable behaviour tied to the rifle prop prototype, nothing more.
/// </summary>
public unsafe class CollectableRifleBehaviour : MultiPartCollectable
{
    public CollectableRifleBehaviour() : base(PropPrototypeId.CollectableRifle)
    {
    }
}
