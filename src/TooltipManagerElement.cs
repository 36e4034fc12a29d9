/*
 * Keeps at most one tooltip as its child, chosen on each call to update from one of two sources.
 * While the scene's PipeVisionInteractionMode component is enabled the tooltip comes from it;
 * otherwise it comes from the TooltipProvider on the collider first hit by the player's crosshair
 * ray. Switching between the modes drops the current tooltip and provider.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Galrara.PiperCircuit.SourceGenerator;

public class TooltipManagerElement : VisualElement

{
    [PiperField]
    public TooltipVisibilityFlags currentVisibilityFlags = TooltipVisibilityFlags.Normal;
    [PiperField]
    public float tipViewDistance = 5;
    [PiperField]
    TooltipProvider previousTooltipProvider;
    [PiperField]
    TooltipElement currentTooltip;
    [PiperField]
    public bool canTipThroughWalls;
    PipeVisionInteractionMode pipeVision;
    bool pipeVisionWasEnabled;

    public TooltipManagerElement()
    {
        // Looked up once at construction, so update relies on that component already existing in
        // the scene.
        pipeVision = Object.FindFirstObjectByType<PipeVisionInteractionMode>();
    }

    public void update()
    {
        if(pipeVisionWasEnabled != pipeVision.enabled)
        {
            previousTooltipProvider = null;
            currentTooltip = null;
            Clear();
        }

        if (pipeVision.enabled)
        {
            pipeVisionUpdate();
        }
        else
        {
            normalModeUpdate();
        }
        pipeVisionWasEnabled = pipeVision.enabled;
    }

    public void pipeVisionUpdate()
    {
        TooltipElement tip = pipeVision.createOrUpdateTooltip();
        if (currentTooltip != tip)
        {
            Clear();
            Add(tip);
            currentTooltip = tip;
        }
    }

    public void normalModeUpdate()
    {
        TooltipProvider tooltipProvider = getTooltipProviderUnderCrosshair();

        // Any change of target, including to nothing, removes the old tooltip before a new one is
        // created.
        if (currentTooltip != null && tooltipProvider != previousTooltipProvider)
        {
            currentTooltip = null;
            Clear();
        }

        if (tooltipProvider != null && tooltipProvider != previousTooltipProvider)
        {
            currentTooltip = tooltipProvider.createTooltip();
            Add(currentTooltip);
        }

        if (currentTooltip != null)
        {
            // Runs on every call, so the shown tooltip is refreshed while the target stays the
            // same.
            tooltipProvider.updateTooltip(currentTooltip);
        }

        previousTooltipProvider = tooltipProvider;
    }

    TooltipProvider getTooltipProviderUnderCrosshair()
    {
        FirstPersonController p = PiperMain.p.game.playerObject;

        if (p.raycastHitsCount == 0 || p.raycastHits[0].distance > tipViewDistance)
        {
            return null;
        }

        RaycastHit first = p.raycastHits[0];

        // Shifts the layer index into a single bit so it can be compared with the LAYER_TERRAIN
        // value.
        if (1 << first.collider.gameObject.layer == Constants.LAYER_TERRAIN)
        {
            return null;
        }

        if (first.collider.GetComponent<TooltipProvider>() == null)
        {
            return null;
        }

        return first.collider.GetComponent<TooltipProvider>();
    }

    public void ClearTooltip()
    {
        // previousTooltipProvider is kept, so normalModeUpdate builds no new tooltip until the
        // crosshair target changes.
        currentTooltip = null;
        Clear();
    }
}
