/*
 * Replenishable pickup on a prop, gated by the research id stored in the prop's refreshable data.
 * A true getCollected flag for collectableIndex is read as the item being present. Only then is
 * the part interactable, visible and collidable. Interact queues a CollectPartData action.
 * updateVisualization plays the taken particles when the flag drops from true to false, and the
 * start, end and reset visuals animate a shared progress value.
 */
using DG.Tweening;
using UnityEngine;

public class LootablePart : MachinePart, IInteractable
{
    public int collectableIndex = 0;

    public float collectionTime = 0.25f;

    public ParticleSystem takenSystem;

    public int maxParticles = 300;

    private Tween tween;
    private float progress;

    // Replenishable things
    private bool wasFull = false;

    /// <summary>
    /// Seeds wasFull from the current state, so a reset is not mistaken for a fresh take and does
    /// not play particles.
    /// </summary>
    public override unsafe void resetVisualization()
    {
        base.resetVisualization();
        Prop* prop = owner.GetComponent<PropBehaviour>().propHandle.p;
        wasFull = prop->data.refreshable.getCollected(collectableIndex);
    }

    public override unsafe void updateVisualization()
    {
        base.updateVisualization();
        bool isFull = owner.GetComponent<PropBehaviour>().propHandle.p->data.refreshable.getCollected(collectableIndex);
        if (!isFull && wasFull)
        {
            takenSystem.Play();
        }

        // Disabling the collider as well as the renderer removes the empty part physically, not
        // just visually.
        GetComponent<MeshRenderer>().enabled = isFull;
        GetComponent<Collider>().enabled = isFull;

        wasFull = isFull;
    }

    public unsafe void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        var prop = owner.GetComponent<PropBehaviour>().propHandle.p;
        text = "";
        actionEnabled = false;
        errorMessage = ErrorMessage();
        // Text appears only while the item is present; otherwise the verb stays empty and
        // disabled.
        if (prop->data.refreshable.getCollected(collectableIndex))
        {
            RefreshableItemExtraData reFill = prop->data.refreshable;
            var itemStr = InventoryItemPrototypes.instance[reFill.givenItem].name;
            // Example: an amountPerPull of 2 gives "Take x2 " followed by the item's name.
            text = $"Take x{reFill.amountPerPull} {itemStr}";
            actionEnabled = errorMessage == "";
        }
    }

    public unsafe string ErrorMessage()
    {
        var prop = owner.GetComponent<PropBehaviour>().propHandle.p;
        var r = PiperMain.p.game.world.data.researchData;
        if (!r.getUnlocked(prop->data.refreshable.requiredId))
        {
            return $"Requires research {prop->data.refreshable.requiredId}";
        }
        return "";
    }

    public unsafe void Interact(InteractionMode interactionMode)
    {
        var prop = owner.GetComponent<PropBehaviour>().propHandle.p;
        var r = PiperMain.p.game.world.data.researchData;
        if (!r.getUnlocked(prop->data.refreshable.requiredId))
        {
            return;
        }
        // Sends collectableIndex as partIndex, so the action refers to the same flag checked here.
        PiperMain.p.game.inputActionManager.add(new CollectPartData()
        {
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>()),
            partIndex = collectableIndex
        });
    }

    public bool IsHighlightable(InteractionMode interactionMode)
    {
        return interactionMode is FingerInteraction;
    }

    public unsafe bool IsInteractable(InteractionMode interactionMode)
    {
        Prop* prop = owner.GetComponent<PropBehaviour>().propHandle.p;
        return prop->data.refreshable.getCollected(collectableIndex) && ErrorMessage() == "";
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    public float interactionTime()
    {
        return collectionTime;
    }

    public void StartVisuals()
    {
        // takenSystem is required here and in the other visual methods, which do not check it for
        // null.
        takenSystem.Play();

        tween = DOTween.To(x => {
            progress = x;
        }, 0.0f, 1.0f, interactionTime()).SetEase(Ease.OutQuad);
        tween.Play();
    }

    public void EndVisuals()
    {
        Debug.Log("Trigger sub emitter");
        takenSystem.TriggerSubEmitter(0);

        ResetVisuals();
    }

    public void ResetVisuals()
    {
        takenSystem.Stop();

        tween.Kill();

        progress = 0.0f;
        UpdateVisuals();
    }

    public void UpdateVisuals()
    {
        var emission = takenSystem.emission;
        // At progress 0.5 with 300 maxParticles, this emits 150 particles per second.
        emission.rateOverTime = progress * maxParticles;

        var main = takenSystem.main;
        var newColor = Utils.HSVToRGB(progress * 120.0f, 1.0f, 1.0f);
        newColor.a = 0.5f;
        main.startColor = newColor;
    }
}
