/*
 * Live view and interaction point for the substrate maker. Players can take substrate only while
 * getAvailableSubstrates reports at least one. Interacting queues a CollectSubstrateData action
 * and plays the collect particles locally, leaving the transfer to the action's processing. Every
 * frame, Update drives the ready light, particle indicator, progress bar and animator from that
 * same availability test.
 */
using UnityEngine;
using UnityEngine.UIElements;
using static PropLogic;

public class SubstrateMakerBehaviour : PropBehaviour, IInteractable
{
    public BaseIndicator substrateReadyIndicator;
    public BaseContinuousIndicator substrateProgressIndicator;
    public BaseIndicator particleIndicator;

    public ParticleSystem collectSystem;

    public SubstrateMakerBehaviour() : base(PropPrototypeId.SubstrateMaker)
    {
    }
    
    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Take Tech Substrate";
        actionEnabled = getAvailableSubstrates(PiperMain.p.game.world) > 0;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        PiperMain.p.game.inputActionManager.add(new CollectSubstrateData());
        collectSystem.Play();
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return getAvailableSubstrates(PiperMain.p.game.world) > 0;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public override void Update()
    {
        base.Update();

        bool isAnyAvailable = getAvailableSubstrates(PiperMain.p.game.world) > 0;
        // Shows a full bar while substrate is waiting; otherwise it shows how far the next one has
        // progressed.
        float completion = isAnyAvailable
            ? 1.0f
            : GetNextSubstrateCompletion(PiperMain.p.game.world);
        

        substrateReadyIndicator.SetState(isAnyAvailable, false);
        // The particle effect runs only while nothing is ready, the inverse of the ready light.
        particleIndicator.SetState(!isAnyAvailable, false);

        substrateProgressIndicator.SetState(isAnyAvailable ? 1.0f : completion);

        GetComponent<Animator>().SetBool("complete", isAnyAvailable);
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        bool isAvailable = getAvailableSubstrates(PiperMain.p.game.world) > 0;
        substrateReadyIndicator.Init(isAvailable);

    }

    public static TooltipElement staticCreateTooltip(PropHandle propHandle)
    {
        TooltipElement container = baseStaticCreateTooltip(propHandle);
        
        InventoryItemPrototypes.instance.addItemTooltip(container, InventoryItemPrototypeId.Substrate, false, false, true);

        
        
        return container;
    }

    public static void staticUpdateTooltip(PropHandle propHandle, TooltipElement tooltip)
    {
        baseStaticUpdateTooltip(propHandle, tooltip);
        bool any = getAvailableSubstrates(PiperMain.p.game.world) > 0;
        // Hides the whole tooltip while no substrate is available.
        tooltip.style.display = any ? DisplayStyle.Flex : DisplayStyle.None;
    }
}
