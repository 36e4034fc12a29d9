/*
 * Empty VisualElement subclass used as the tooltip type that providers create and update.
 */
using UnityEngine.UIElements;

public class TooltipElement : VisualElement {
    public TooltipElement()
    {
    }
}
