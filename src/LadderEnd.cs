/*
 * Interactable that teleports the player to destination's position, always enabled, with the
 * configurable verb text and no error message. The highlight hologram is hidden in Awake and
 * toggled by HighlightOn and HighlightOff, and both interfaces' GetGameObject return this object.
 */
using UnityEngine;

public class LadderEnd : MonoBehaviour, IInteractable, IGetHighlighted {
    public HologramObject highlight;
    public Transform destination;
    public string verbText = "Climb Down";

    void Awake() {
        if (highlight != null)
            highlight.gameObject.SetActive(false);
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage) {
        text = verbText;
        actionEnabled = true;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode) {
        PiperMain.p.game.playerObject.teleport(destination.position);
    }

    public bool IsInteractable(InteractionMode interactionMode) {
        return true;
    }

    public void HighlightOn() {
        highlight.HologramVisibility(true);
    }

    public void HighlightOff() {
        highlight.HologramVisibility(false);
    }

    GameObject IGetHighlighted.GetGameObject() {
        return gameObject;
    }

    GameObject IInteractable.GetGameObject() {
        return gameObject;
    }
}
