/// <summary>
/// Multi-part collectable behaviour tied to the drone prop prototype, nothing more.
/// </summary>
public unsafe class CollectableDroneBehavior : MultiPartCollectable
{
    public CollectableDroneBehavior() : base(PropPrototypeId.CollectableDrone)
    {
    }
}
