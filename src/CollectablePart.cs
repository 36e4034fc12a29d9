/*
 * Handles one removable piece of a multi-part prop: it decides whether the piece may be taken
 * apart, explains why not, and animates the removal. Its part data comes from
 * Constants.multiPartCollectableMap, keyed by the owner's MultiPartCollectable prototype and this
 * part's partIndex. Collected flags are read straight from the owner's Prop through a raw pointer.
 * Init must run before the collection checks, because it fills childParts. ErrorMessage drives
 * both the shown verb and IsInteractable, and Interact hands the part to the owner's
 * MultiPartCollectable. The start, end and reset visuals share one tween-driven progress value,
 * which also hides the tooltip.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UIElements;

public class CollectablePart : MachinePart, IInteractable, IGetHighlighted, TooltipProvider
{
    /// <summary>
    /// Holds every CollectablePart below this one in the hierarchy, grandchildren included, but not
    /// this part itself. It is filled by Init and stays null until then.
    /// </summary>
    private CollectablePart[] childParts = null;
    /// <summary>
    /// Position of this part in the owner's part list; it is used both to look up part data and as
    /// the index passed to getCollected.
    /// </summary>
    public int partIndex = 0;

    public string verb = "Disassemble";
    public float collectTime = 0.25f;
    public int deconParticles = 300;

    public float interactionTime()
    {
        return collectTime;
    }
    
    private GameObject highlight;

    public void Init()
    {
        // GetComponentsInChildren also returns this object's own component, so it is filtered out.
        // Without that, CanBeCollected would test its own flag and could call itself endlessly.
        childParts = GetComponentsInChildren<CollectablePart>().Where(c => c != this).ToArray();
        highlight = GameObject.Find("Highlight");
    }

    public string GetPartName()
    {
        var propId = owner.GetComponent<MultiPartCollectable>().PropPrototypeId;
        return Constants.multiPartCollectableMap[propId][partIndex].name;
    }

    /// <summary>
    /// Returns true only when the required prior part, if set, is collected; every child part is
    /// already collected and passes this same check; and the part's research is unlocked. Example:
    /// a trunk whose crown child is still attached returns false at the first child.
    /// </summary>
    public unsafe bool CanBeCollected()
    {
        var propId = owner.GetComponent<MultiPartCollectable>().PropPrototypeId;
        var partData = Constants.multiPartCollectableMap[propId][partIndex];
        Prop* prop = owner.GetComponent<MultiPartCollectable>().propHandle.p;

        // If I need a different part which is "before" me in the order, it must have been collected
        if (RequiredPriorPart != null && !prop->data.multiPart.getCollected(RequiredPriorPart.partIndex))
        {
            return false;
        }

        // Disassembling the parent means disassembling the child parts.
        // For example, destroying a plant when the crown is still attached is not possible.
        foreach (var childPart in childParts)
        {
            if (!prop->data.multiPart.getCollected(childPart.partIndex))
            {
                return false;
            }
            // Recursing here means a child that is blocked by its own prior part or its own
            // descendants also blocks this part.
            if (!childPart.CanBeCollected())
            {
                return false;
            }
        }

        var r = PiperMain.p.game.world.data.researchData;

        if (!r.getUnlocked(partData.requiredResearchId))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the first blocking reason, or an empty string when nothing blocks; callers treat ""
    /// as enabled. Research is checked before order here, unlike CanBeCollected, so a part missing
    /// both shows the research message. Only each child's collected flag decides a child message.
    /// </summary>
    public unsafe string ErrorMessage()
    {
        var propId = owner.GetComponent<MultiPartCollectable>().PropPrototypeId;
        var partData = Constants.multiPartCollectableMap[propId][partIndex];
        var r = PiperMain.p.game.world.data.researchData;
        if (!r.getUnlocked(partData.requiredResearchId))
        {
            return $"Requires research {partData.requiredResearchId}";
        }

        Prop* prop = owner.GetComponent<MultiPartCollectable>().propHandle.p;

        // If I need a different part which is "before" me in the order, it must have been collected
        if (RequiredPriorPart != null && !prop->data.multiPart.getCollected(RequiredPriorPart.partIndex))
        {
            return $"{RequiredPriorPart.GetPartName().FirstCharacterToUpper()} must be removed first";
        }

        // Disassembling the parent means disassembling the child parts.
        // For example, destroying a plant when the crown is still attached is not possible.
        foreach (var childPart in childParts)
        {
            childPart.ErrorMessage();
            if (!prop->data.multiPart.getCollected(childPart.partIndex))
            {
                return $"{childPart.GetPartName().FirstCharacterToUpper()} must be removed first";
            }
        }

        return "";
    }

    // Returns all collectable parts that can be collected in one go
    public unsafe List<int> GetCollectedIndexes()
    {
        // An already collected part yields an empty list, which also ends recursion at children
        // that are gone. Otherwise this part comes first, followed by indexes gathered from each
        // child that passes CanBeCollected. Example: uncollected part 0 with an uncollected,
        // unblocked child 2 gives [0, 2].
        Prop* prop = owner.GetComponent<MultiPartCollectable>().propHandle.p;
        List<int> collectedIndexes = new List<int>();

        if (prop->data.multiPart.getCollected(partIndex))
        {
            return collectedIndexes;
        }

        collectedIndexes.Add(partIndex);

        // Disassembling the parent means disassembling the child parts.
        // For example, destroying a plant when the crown is still attached is not possible.
        foreach (var childPart in childParts)
        {

            if (childPart.CanBeCollected())
            {
                var childCollection = childPart.GetCollectedIndexes();
                // Concat builds a new list each time. The order stays this part's index first,
                // then each child's group in childParts order.
                collectedIndexes = collectedIndexes.Concat(childCollection).ToList();
            }
        }

        return collectedIndexes;
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        var propId = owner.GetComponent<MultiPartCollectable>().PropPrototypeId;
        var partData = Constants.multiPartCollectableMap[propId][partIndex];

        // Example: verb "Disassemble", prototype name "Tree" and part "crown" give "Disassemble
        // Tree Crown".
        text = verb +  " " + PropPrototypes.instance[propId].name + " " + partData.name.FirstCharacterToUpper();
        errorMessage = ErrorMessage();
        // The action is enabled exactly when ErrorMessage found no blocking reason.
        actionEnabled = errorMessage == "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        // The owner's MultiPartCollectable does the actual collection; this method adds no checks
        // of its own.
        owner.GetComponent<MultiPartCollectable>().CollectPart(this);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return ErrorMessage() == "";
    }

    public void HighlightOn()
    {
    }

    public void HighlightOff()
    {
    }

    public GameObject GetGameObject()
    {
        return this.gameObject;
    }

    /// <summary>
    /// Adds up to two lines: the item needed to remove the part, and the item and amount it yields.
    /// A part with neither gives an empty tooltip element.
    /// </summary>
    public TooltipElement createTooltip()
    {
        var element = new TooltipElement();

        var propId = owner.GetComponent<MultiPartCollectable>().PropPrototypeId;
        var partData = Constants.multiPartCollectableMap[propId][partIndex];
        if (partData.neededItem != InventoryItemPrototypeId.None)
        {
            var text = new Label();
            text.text = $"Requires 1x {partData.neededItem} to remove";
            text.AddToClassList("hudtext");
            element.Add(text);
        }
        if (partData.obtainedItem != InventoryItemPrototypeId.None)
        {
            var text = new Label();
            text.text = $"Gives {partData.obtainedAmount}x {partData.obtainedItem} when removed";
            text.AddToClassList("hudtext");
            element.Add(text);
        }

        return element;
    }

    public void updateTooltip(TooltipElement tooltip)
    {
        // Hidden while a removal is in progress, from StartVisuals until ResetVisuals sets
        // progress back to zero.
        tooltip.style.visibility = progress > 0.0f ? Visibility.Hidden : Visibility.Visible;
    }


    /// <summary>
    /// Optional; every visual method checks it for null before using it.
    /// </summary>
    public ParticleSystem collectedSystem;

    private Tween tween;
    /// <summary>
    /// Removal progress from 0 to 1, written by the tween. Any value above zero counts as being
    /// interacted with.
    /// </summary>
    private float progress;

    public void StartVisuals()
    {
        if (collectedSystem != null)
        {
            collectedSystem.Play();
        }

        // Tweens progress from 0 to 1 over collectTime with a quadratic ease-in, so particle rate
        // and colour build up slowly at first.
        tween = DOTween.To(x => {
            progress = x;
        }, 0.0f, 1.0f, interactionTime()).SetEase(Ease.InQuad);
        tween.Play();

        HighlightOff();
    }

    public void EndVisuals()
    {
        Debug.Log("Trigger sub emitter");
        if (collectedSystem != null)
        {
            // Fires the first sub-emitter for the finished removal before ResetVisuals stops the
            // system.
            collectedSystem.TriggerSubEmitter(0);
        }

        ResetVisuals();
    }

    public void ResetVisuals()
    {
        if (collectedSystem != null) 
        { 
            collectedSystem.Stop();
        }

        // The tween is killed before progress is zeroed, so a running tween cannot write a value
        // back afterwards.
        tween.Kill();
        progress = 0.0f;
        UpdateVisuals();
    }

    public void UpdateVisuals() 
    {
        if (collectedSystem == null)
        {
            return;
        }

        var emission = collectedSystem.emission;
        // Emission scales with progress: at 0.5 with 300 deconParticles it emits 150 per second.
        emission.rateOverTime = progress * deconParticles;

        var main = collectedSystem.main;
        // The hue value moves from 0 to 120 as progress goes from 0 to 1, and alpha is fixed at
        // 0.5.
        var newColor = Utils.HSVToRGB(progress * 120.0f, 1.0f, 1.0f);
        newColor.a = 0.5f;
        main.startColor = newColor;
    }

    public bool IsHighlightable(InteractionMode interactionMode)
    {
        return interactionMode is FingerInteraction;

    }

    public bool IsBeingInteractedWith()
    {
        return progress > 0.0f;
    }

    /// <summary>
    /// Part that must already be collected before this one; null means there is no ordering
    /// requirement.
    /// </summary>
    public CollectablePart RequiredPriorPart = null;
}
