/// <summary>
/// Ties the shared door behaviour to the maintenance door prototype.
/// </summary>
public class DoorMaintBehaviour : DoorBehaviour
{
    public DoorMaintBehaviour() : base(PropPrototypeId.DoorMaint)
    {
    }
}
