/// <summary>
/// Multi-part collectable behaviour tied to the carbine prop prototype, nothing more.
/// </summary>
public unsafe class CollectableCarbineBehaviour : MultiPartCollectable
{
    public CollectableCarbineBehaviour() : base(PropPrototypeId.CollectableCarbine)
    {
    }
}
