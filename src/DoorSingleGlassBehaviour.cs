/// <summary>
/// Ties the shared door behaviour to the single glass door prototype.
/// </summary>
public class DoorSingleGlassBehaviour : DoorBehaviour
{
    public DoorSingleGlassBehaviour() : base(PropPrototypeId.DoorSingleGlass)
    {
    }
}
