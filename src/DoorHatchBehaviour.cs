/// <summary>
/// Ties the shared door behaviour to the hatch door prototype.
/// </summary>
public class DoorHatchBehaviour : DoorBehaviour
{
    public DoorHatchBehaviour() : base(PropPrototypeId.DoorHatch)
    {
    }
}
