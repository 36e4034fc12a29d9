/*
 * Lets an object show another object's tooltip: Awake finds the TooltipProvider on target, and
 * each interface call is forwarded to it.
 */
using UnityEngine;

public class TooltipPassthrough : MonoBehaviour, TooltipProvider {
    public GameObject target;

    TooltipProvider targetReal;

    public void Awake()
    {
        SUtil.ReleaseAssert(target != null);
        targetReal = target.GetComponent<TooltipProvider>();
        SUtil.ReleaseAssert(targetReal != null);
        // If target is this object and GetComponent returns this component, each forwarded call
        // would call itself without end.
        SUtil.ReleaseAssert(targetReal != this);

        if (target == null || targetReal == null) {
            Destroy(this);
        }
    }

    public TooltipElement createTooltip()
    {
        return targetReal.createTooltip();
    }

    public void updateTooltip(TooltipElement tooltip)
    {
        targetReal.updateTooltip(tooltip);
    }

    public TooltipVisibilityFlags getVisibilityFlags()
    {
        return targetReal.getVisibilityFlags();
    }
}
