/// <summary>
/// Ties the shared door behaviour to the triple panel door prototype.
/// </summary>
public class DoorTriplePanelBehaviour : DoorBehaviour
{
    public DoorTriplePanelBehaviour() : base(PropPrototypeId.DoorTriplePanel)
    {
    }
}
