/*
 * Lets the player spend a Socket item to upgrade one upgrade slot, outputIndex, on the owning
 * prop. Interaction is allowed while the slot is not yet upgraded and the inventory holds at least
 * one Socket. Interact queues a SetPropUpgradeSlotData action with upgraded set to true. The
 * particle feedback is optional: each visuals method returns at once when addSystem is unassigned.
 */
using UnityEngine;
using DG.Tweening;

public class SourceSocketPart : MachinePart, IInteractable, IGetHighlighted
{

    public int outputIndex;
    public HologramObject highlight;
    Tween tween;
    /// <summary>
    /// This is tweened from 0 to 1 over the one second from interactionTime. It reaches the
    /// particles only through UpdateVisuals.
    /// </summary>
    float progress;
    public ParticleSystem addSystem;

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = $"Add Socket";
        errorMessage = ErrorMessage();
        actionEnabled = errorMessage == "";
    }

    public string ErrorMessage()
    {
        if(PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.Socket) == 0){
			return $"Need 1x {InventoryItemPrototypeId.Socket}";
		}
        return "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        PiperMain.p.game.inputActionManager.add(new SetPropUpgradeSlotData()
        {
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>()),
            index = outputIndex, upgraded = true
        });
    }

    public float interactionTime()
    {
        return 1f;
    }

    public unsafe bool IsInteractable(InteractionMode interactionMode)
    {
        // The upgrade flag is read from the prop's data through the handle pointer. Once it is
        // set, this returns false whatever the inventory holds.
        return !owner.GetComponent<PropBehaviour>().propHandle.p->getUpgraded(outputIndex) && ErrorMessage() == "";
    }

    public unsafe void HighlightOn()
    {
        // No hologram appears over a slot that is already upgraded.
        if(!owner.GetComponent<PropBehaviour>().propHandle.p->getUpgraded(outputIndex))
        {
            highlight.HologramVisibility(true);
            highlight.SetState(ErrorMessage() == "");
        }
    }

    public void HighlightOff()
    {
        highlight.HologramVisibility(false);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public void StartVisuals()
    {
        if(addSystem == null) return;
        addSystem.Play();

        tween = DOTween.To(x =>
        {
            progress = x;
        }, 0, 1, interactionTime()).SetEase(Ease.OutQuad);
        tween.Play();
    }

    public void EndVisuals()
    {
        if(addSystem == null) return;
        addSystem.TriggerSubEmitter(0);
        ResetVisuals();
    }

    public void ResetVisuals()
    {
        if(addSystem == null) return;
        addSystem.Stop();
        tween.Kill();
        progress = 0;

        UpdateVisuals();
    }

    public void UpdateVisuals()
    {
        if(addSystem == null) return;

        var em = addSystem.emission;
        // At progress 0.5 this emits 500 particles per second. Ease.OutQuad makes progress rise
        // fastest early in the tween.
        em.rateOverTime = new ParticleSystem.MinMaxCurve(progress * 1000);

        var main = addSystem.main;
        var color = Utils.HSVToRGB(progress * 120, 1, 1);
        color.a = 0.5f;
        main.startColor = new ParticleSystem.MinMaxGradient(color);
    }
}
