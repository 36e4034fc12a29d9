/// <summary>
/// Ties the shared door behaviour to the single item door prototype.
/// </summary>
public class DoorSingleItemBehaviour : DoorBehaviour
{
    public DoorSingleItemBehaviour() : base(PropPrototypeId.DoorSingleItem)
    {
    }
}
