/*
 * A tool mode, available after CanisterRecycling research, that removes the IDisintegrate target
 * under the crosshair within reach. Each update sets the left-click prompt to empty, to the item
 * that is needed, or to the action, and it disintegrates the target on a mouse press.
 */
using UnityEngine;

public class DisintegrateInteraction : InteractionMode {
    public override ResearchId requiredResearch => ResearchId.CanisterRecycling;

    public override string GetUIID() {
        return "disintegrate-mode";
    }

    public override string GetEnglishName() {
        return "Disintegration mode";
    }

    public override bool ModeUpdate() {
        var soul = PiperMain.p.game.playerObject;
        IDisintegrate target = null;
        // Only the first hit counts; the target is looked up on the collider itself first and then
        // through its prop.
        if (soul.raycastHitsCount > 0 && soul.raycastHits[0].distance <= interactDistance)
            target = soul.raycastHits[0].collider.GetComponent<IDisintegrate>() ?? Utils.getPropBehaviour<IDisintegrate>(soul.raycastHits[0].transform);

        if (target == null) {
            gameHud.ChangeLeftClickPrompt("", true);
            return false;
        }

        // When the target refuses, the prompt names the item that GetCost returns for this mode.
        if (!target.CanBeDisintegrated(this)) {
            gameHud.ChangeLeftClickPrompt($"Need a {InventoryItemPrototypes.instance[target.GetCost(this)].name}", true);
            return false;
        }

        gameHud.ChangeLeftClickPrompt("LMB: disintegrate", true);
        if (InputFixed.GetKeyDown(KeyCode.Mouse0))
            target.Disintegrate(this);
        // Every path of this method returns false.
        return false;
    }
}
