/// <summary>
/// Multi-part collectable behaviour tied to the workshop table prop prototype.
/// </summary>
public unsafe class CollectableWorkshopTableBehaviour : MultiPartCollectable
{
    public CollectableWorkshopTableBehaviour() : base(PropPrototypeId.CollectableWorkshopTable)
    {
    }
}
