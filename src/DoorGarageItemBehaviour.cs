/// <summary>
/// Ties the shared door behaviour to the garage item door prototype.
/// </summary>
public class DoorGarageItemBehaviour : DoorBehaviour
{
    public DoorGarageItemBehaviour() : base(PropPrototypeId.DoorGarageItem)
    {
    }
}
