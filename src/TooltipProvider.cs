/// <summary>
/// Tooltip contract; the visibility flags are Normal unless an implementer overrides
/// getVisibilityFlags.
/// </summary>
public interface TooltipProvider {
    TooltipElement createTooltip();
    void updateTooltip(TooltipElement tooltip);

    public TooltipVisibilityFlags getVisibilityFlags()
    {
        return TooltipVisibilityFlags.Normal;
    }
}
