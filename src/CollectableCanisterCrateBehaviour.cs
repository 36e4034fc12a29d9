/// <summary>
/// Multi-part collectable behaviour tied to the canister crate prop prototype.
/// </summary>
public unsafe class CollectableCanisterCrateBehaviour : MultiPartCollectable
{
    public CollectableCanisterCrateBehaviour() : base(PropPrototypeId.CollectableCanisterCrate)
    {
    }
}
