/*
 * Each update picks the interactable under the crosshair, moves the highlight when the target
 * changes and sets the left-click prompt. It then either acts on a press or counts held time until
 * the hold duration is reached. A change of target, a released button or a disabled action cancels
 * a running hold and resets its visuals.
 */
using UnityEngine;

// The hand: interacts with the IInteractable under the crosshair, at once on a click or after holding the button for its interactionTime().
public class FingerInteraction : InteractionMode
{
    private IInteractable current;
    /// <summary>
    /// -1 means no hold is running; otherwise it holds the seconds held so far.
    /// </summary>
    private float heldTime = -1;

    public override ResearchId requiredResearch => ResearchId.Base;

    public override string GetUIID()
    {
        return "finger-mode";
    }

    public override string GetEnglishName()
    {
        return "Interaction mode";
    }

    public override bool ObjectOfInterestUnderCursor()
    {
        return interactableUnderCursor() != null;
    }

    public override void DeactivateMode()
    {
        select(null);
        base.DeactivateMode();
    }

    public override bool ModeUpdate()
    {
        select(interactableUnderCursor());
        if (current == null)
        {
            gameHud.ChangeLeftClickPrompt("", true);
            return false;
        }

        current.GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage);
        // The verb may be enabled while the target still refuses this mode, and either case
        // disables the action.
        actionEnabled &= current.IsInteractable(this);
        // When enabled, the prompt shows "LMB: " plus the verb; otherwise it shows the error
        // message, or the verb when the message is empty.
        gameHud.ChangeLeftClickPrompt(actionEnabled ? "LMB: " + text : errorMessage == "" ? text : errorMessage, actionEnabled);
        if (!actionEnabled || !Input.GetKey(KeyCode.Mouse0))
        {
            cancelHold();
            return false;
        }

        float holdFor = current.interactionTime();
        if (holdFor <= 0)
        {
            if (InputFixed.GetKeyDown(KeyCode.Mouse0))
            {
                current.Interact(this);
            }
            return false;
        }

        // A hold starts only on a fresh press, so a button already held when the target came under
        // the cursor does not start one.
        if (heldTime < 0 && InputFixed.GetKeyDown(KeyCode.Mouse0))
        {
            heldTime = 0;
            current.StartVisuals();
        }
        if (heldTime >= 0)
        {
            // Each update adds Time.fixedDeltaTime; for example, at 0.02 a 1-second hold completes
            // after about 50 updates, counting the one with the press.
            heldTime += Time.fixedDeltaTime;
            current.UpdateVisuals();
            if (heldTime >= holdFor)
            {
                // The hold is reset before Interact, so a further hold needs a new press.
                heldTime = -1;
                current.EndVisuals();
                current.Interact(this);
            }
        }
        return false;
    }

    private IInteractable interactableUnderCursor()
    {
        var player = PiperMain.p.game.playerObject;
        PropBehaviour firstProp = null;
        // Walks the hits in the order updateRaycast stored them and stops at the first one beyond
        // interactDistance.
        for (int i = 0; i < player.raycastHitsCount && player.raycastHits[i].distance <= interactDistance; i++)
        {
            var collider = player.raycastHits[i].collider;
            var prop = collider.GetComponentInParent<PropBehaviour>();
            // the other colliders of a prop (its body, its connection points) do not hide the parts it carries
            if (i > 0 && (prop == null || prop != firstProp))
            {
                return null;
            }
            var interactable = collider.GetComponentInParent<IInteractable>();
            if (interactable != null)
            {
                // one that can't be used now stays under the cursor to show why
                interactable.GetPrimaryVerb(out _, out bool actionEnabled, out _);
                return interactable.IsInteractable(this) || !actionEnabled ? interactable : null;
            }
            // A hit that is neither interactable nor part of a prop blocks everything behind it.
            if (prop == null)
            {
                return null;
            }
            firstProp = prop;
        }
        return null;
    }

    private void select(IInteractable interactable)
    {
        if (interactable == current)
        {
            return;
        }
        cancelHold();
        // The cast to UnityEngine.Object uses Unity's null check, so a destroyed interactable is
        // not unhighlighted.
        if (current as Object != null)
        {
            highlight(false);
        }
        current = interactable;
        if (current != null)
        {
            highlight(true);
        }
    }

    private void highlight(bool on)
    {
        var highlighted = (current as Component).GetComponent<IGetHighlighted>();
        // Nothing happens when the component has no IGetHighlighted or the interactable declines
        // highlighting in this mode.
        if (highlighted == null || !current.IsHighlightable(this))
        {
            return;
        }
        if (on)
        {
            highlighted.HighlightOn();
        }
        else
        {
            highlighted.HighlightOff();
        }
    }

    private void cancelHold()
    {
        if (heldTime >= 0)
        {
            heldTime = -1;
            // current is still the target that started the hold, because select cancels before
            // replacing it.
            current.ResetVisuals();
        }
    }
}
