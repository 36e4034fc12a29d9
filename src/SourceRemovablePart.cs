/*
 * Makes a collectable piece of a multi-part prop removable by the player. Removal depends on
 * research and on an optional needed item, both read from Constants.multiPartCollectableMap for
 * the owner's prototype and partIndex. ErrorMessage is the single gate: GetPrimaryVerb,
 * IsInteractable and HighlightOn all treat an empty result as allowed. Interact only queues a
 * CollectPartData action, and the part disappears when updateVisualization next sees the prop's
 * collected flag. The visuals methods drive a particle effect from a tweened progress value, which
 * also hides the tooltip while removal is underway.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UIElements;

public class SourceRemovablePart : MachinePart, IInteractable, IGetHighlighted, TooltipProvider
{
    public int partIndex;
    /// <summary>
    /// This is optional: both highlight methods skip it when it is unassigned.
    /// </summary>
    public HologramObject highlightObject;
    public ParticleSystem takenSystem;
    bool wasCollected;
    Tween tween;
    float progress;
    public float removeTime = 0.25f;
    public int deconParticles = 1000;

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Remove";
        errorMessage = ErrorMessage();
        actionEnabled = errorMessage == "";
    }

    public string ErrorMessage()
    {
        PropPrototypeId id = owner.GetComponent<PropBehaviour>().PropPrototypeId;
        // The research check runs first, so a part needing both research and an item reports only
        // the research message.
        CollectablePartData partData = Constants.multiPartCollectableMap[id][partIndex];

        if (!PiperMain.p.game.world.data.researchData.getUnlocked(partData.requiredResearchId))
        {
            return $"Requires research {partData.requiredResearchId}";
        }
        if (partData.neededItem != InventoryItemPrototypeId.None && PiperMain.p.game.world.data.inventory.getCount(partData.neededItem) == 0)
        {
            return $"Need 1x {partData.neededItem}";
        }
        return "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        PiperMain.p.game.inputActionManager.add(new CollectPartData()
        {
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>()),
            partIndex = partIndex
        });
    }

    public float interactionTime()
    {
        return removeTime;
    }

    public unsafe override void resetVisualization()
    {
        base.resetVisualization();
        var prop = owner.GetComponent<PropBehaviour>().propHandle.p;
        // Prop data is read through the handle's pointer. The object is hidden when this index is
        // already collected, so a reset does not show a removed part.
        gameObject.SetActive(!prop->data.multiPart.getCollected(partIndex));
        wasCollected = prop->data.multiPart.getCollected(partIndex);
    }

    public unsafe override void updateVisualization()
    {
        base.updateVisualization();
        var prop = owner.GetComponent<PropBehaviour>().propHandle.p;
        wasCollected = prop->data.multiPart.getCollected(partIndex);
        gameObject.SetActive(!wasCollected);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return ErrorMessage() == "";
    }

    public void HighlightOn()
    {
        if(highlightObject != null){
            highlightObject.HologramVisibility(true);
            highlightObject.SetState(ErrorMessage() == "");
        }
    }

    public void HighlightOff()
    {
        if(highlightObject != null){
            highlightObject.HologramVisibility(false);
        }
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public TooltipElement createTooltip()
    {
        TooltipElement ele = new TooltipElement();
        PropPrototypeId id = owner.GetComponent<PropBehaviour>().PropPrototypeId;
        CollectablePartData partData = Constants.multiPartCollectableMap[id][partIndex];

        if (partData.neededItem != InventoryItemPrototypeId.None)
        {
            var l = new Label();
            l.text = $"Requires 1x {partData.neededItem} to remove";
            l.AddToClassList("hudtext");
            ele.Add(l);
        }

        if (partData.obtainedItem != InventoryItemPrototypeId.None)
        {
            var l = new Label();
            l.text = $"Gives {partData.obtainedAmount}x {partData.obtainedItem} when removed";
            l.AddToClassList("hudtext");
            ele.Add(l);
        }

        return ele;
    }

    public void updateTooltip(TooltipElement tooltip)
    {
        // The tooltip stays hidden while progress is above zero, which covers the whole removal
        // tween until ResetVisuals sets it back to 0.
        tooltip.style.visibility = progress > 0 ? Visibility.Hidden : Visibility.Visible;
    }

    public void StartVisuals()
    {
        takenSystem.Play();

        // The tween only writes progress, so the particle system changes only when UpdateVisuals
        // is called. With Ease.InQuad and removeTime 0.25, progress is about 0.25 at the halfway
        // point.
        tween = DOTween.To(x =>
        {
            progress = x;
        }, 0, 1, interactionTime()).SetEase(Ease.InQuad);
        tween.Play();
        HighlightOff();
    }

    public void EndVisuals()
    {
        Debug.Log("Trigger sub emitter");
        // Sub-emitter 0 fires as the finishing burst, before ResetVisuals stops the system.
        takenSystem.TriggerSubEmitter(0);
        ResetVisuals();
    }

    public void ResetVisuals()
    {
        takenSystem.Stop();
        tween.Kill();
        progress = 0;

        UpdateVisuals();
    }

    public void UpdateVisuals()
    {
        var em = takenSystem.emission;
        // rateOverTime is per second, so at progress 0.5 with deconParticles 1000 the system emits
        // 500 particles per second. After a reset it emits 0.
        em.rateOverTime = new ParticleSystem.MinMaxCurve(progress * deconParticles);

        var main = takenSystem.main;
        // The hue argument climbs from 0 to 120 as progress goes from 0 to 1. Alpha is fixed at
        // half.
        var color = Utils.HSVToRGB(progress * 120, 1, 1);
        color.a = 0.5f;
        main.startColor = new ParticleSystem.MinMaxGradient(color);
    }

    public bool IsHighlightable(InteractionMode interactionMode)
    {
        // Only finger-mode interaction highlights this part.
        return interactionMode is FingerInteraction;
    }

    public bool IsBeingInteractedWith()
    {
        return progress > 0;
    }
}
