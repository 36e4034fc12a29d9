using static PropLogic;

/// <summary>
/// Ties PropBehaviour to the SourceMatter prototype and adds nothing else.
/// </summary>
public class SourceMatterBehaviour : PropBehaviour
{
    public SourceMatterBehaviour() : base(PropPrototypeId.SourceMatter)
    {
    }
}
