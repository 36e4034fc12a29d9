/// <summary>
/// Multi-part collectable behaviour tied to the Obtainium tank prop prototype.
/// </summary>
public unsafe class CollectableObtainiumTankBehavior : MultiPartCollectable
{
    public CollectableObtainiumTankBehavior() : base(PropPrototypeId.CollectableObtainiumTank)
    {
    }
}
