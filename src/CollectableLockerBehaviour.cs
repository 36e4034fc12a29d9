/// <summary>
/// Multi-part collectable behaviour tied to the locker prop prototype, nothing more.
/// </summary>
public unsafe class CollectableLockerBehaviour : MultiPartCollectable
{
    public CollectableLockerBehaviour() : base(PropPrototypeId.CollectableLocker)
    {
    }
}
