/*
 * Switches the player into Pipe-Vision and back. Activation enables the scene's PipeVision
 * component, switches the HUD to pipe style, and freezes the player by recording a fake position
 * and turning on noclip; deactivation undoes each step. While the mode is active,
 * createOrUpdateTooltip reads what the render pass reports the player is looking at and builds a
 * tooltip for it.
 */
using UnityEngine;

public class PipeVisionInteractionMode : InteractionMode {
    private PipeVision pipeVision = null!;
    private TooltipElement? currentTooltip;
    private ConnectionPair previousLookingAtPipe;
    private PropHandle previousLookingAtProp;
    private ConnectionPointHandle previousLookingAtConnectionPoint;

    public override ResearchId requiredResearch => ResearchId.Base;
    public override string GetUIID() => "pipevision-mode";
    public override string GetEnglishName() => "Pipe-Vision mode";
	public override void ActivateMode() {
        base.ActivateMode();
        // Includes inactive objects, so a PipeVision that starts disabled is still found; enabling
        // it hooks its render pass into the camera.
        pipeVision = GameObject.FindFirstObjectByType<PipeVision>(FindObjectsInactive.Include);
        pipeVision.enabled = true;

        gameHud.SetPipeGUIStyle(true);
        gameHud.SetTooltipValues(true, interactDistance, TooltipVisibilityFlags.PipeView);

        // Freeze player in place.
        var player = GetComponent<FirstPersonController>()!;
        player.fakePosition = transform.position;
        player.noclip = true;
    }
    /// <summary>
    /// Builds a new tooltip only when any of the three looked-at targets changes, checking pipe,
    /// then prop, then connection point; a pipe counts only when both ends are set. On every call
    /// the current tooltip is then refreshed in place. Null is returned when nothing is targeted.
    /// </summary>
    public unsafe TooltipElement? createOrUpdateTooltip() {
        if (this.previousLookingAtPipe != this.pipeVision.renderPass.lookingAtPipe || this.previousLookingAtProp != this.pipeVision.renderPass.lookingAtProp || this.previousLookingAtConnectionPoint != this.pipeVision.renderPass.lookingAtConnectionPoint) {
            this.previousLookingAtPipe = this.pipeVision.renderPass.lookingAtPipe;
            this.previousLookingAtProp = this.pipeVision.renderPass.lookingAtProp;
            this.previousLookingAtConnectionPoint = this.pipeVision.renderPass.lookingAtConnectionPoint;

            currentTooltip = null;
            if (this.previousLookingAtPipe.a != null && this.previousLookingAtPipe.b != null) {
                currentTooltip = PipeBody.staticCreateTooltip(this.previousLookingAtPipe);
            } else if (this.previousLookingAtProp != null) {
                // The prop's prototype, looked up by its prototype id, builds the tooltip.
                currentTooltip = PropPrototypes.instance[this.previousLookingAtProp.p->prototypeId].createTooltip(this.previousLookingAtProp);
            } else if (this.previousLookingAtConnectionPoint != null) {
                currentTooltip = ConnectionPointBody.staticCreateTooltip(this.previousLookingAtConnectionPoint);
            }
        }

        if (currentTooltip != null) {
            // Below lines are guaranteed to not create a new object. it will runtime cast the DSAContentObject and set the background instead.
            if (this.previousLookingAtPipe.a != null && this.previousLookingAtPipe.b != null)
                PipeBody.staticUpdateTooltip(this.previousLookingAtPipe, currentTooltip);
            else if (this.previousLookingAtProp != null)
                PropPrototypes.instance[this.previousLookingAtProp.p->prototypeId].updateTooltip(this.previousLookingAtProp, currentTooltip);
            else if (this.previousLookingAtConnectionPoint != null)
                ConnectionPointBody.staticUpdateTooltip(this.previousLookingAtConnectionPoint, currentTooltip);
        }

        return currentTooltip;
    }
    public override void DeactivateMode() {
        base.DeactivateMode();
        this.pipeVision.enabled = false;
		gameHud.SetPipeGUIStyle(false);

        var firstPersonController = GetComponent<FirstPersonController>()!;
        // Moves the player back to the position recorded on activation before noclip is turned
        // off.
        firstPersonController.returnToFakePosition();
        firstPersonController.noclip = false;
    }
}
