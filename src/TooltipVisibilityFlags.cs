/// <summary>
/// Bit flags for the views a tooltip shows in; combine with |.
/// </summary>
[System.Flags]
public enum TooltipVisibilityFlags
{
    Normal = 1,
    PipeView = 2,
}
