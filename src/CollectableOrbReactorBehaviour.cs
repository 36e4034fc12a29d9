/// <summary>
/// Multi-part collectable behaviour tied to the orb reactor prop prototype.
/// </summary>
public unsafe class CollectableOrbReactorBehaviour : MultiPartCollectable
{
    public CollectableOrbReactorBehaviour() : base(PropPrototypeId.CollectableOrbReactor)
    {
    }
}
