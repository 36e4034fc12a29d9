/*
 * Runs one frame of pipe placement. With nothing under construction, it offers starting a pipe
 * from an end under the cursor or removing the pipe under the cursor. While building, it previews
 * the next segment, checks it with CanPlacePipe and queues the placement through the input action
 * manager. buildingFromHandle is the shared state: when set, building is in progress, and it moves
 * to each newly placed free end so that segments chain. InnerUpdate returns true only on the frame
 * building starts.
 */
using UnityEngine;

public partial class PipeInteraction {
    /// <summary>
    /// The one pipe end currently showing its arrow, kept so that its arrow can be hidden when the
    /// cursor moves.
    /// </summary>
    private ConnectionPointBody arrowShownOn;

    private unsafe bool InnerUpdate() {
        var game = PiperMain.p.game;
        var world = game.world;
        var soul = game.playerObject;
        bool leftClick = InputFixed.GetKeyDown(KeyCode.Mouse0);
        bool rightClick = InputFixed.GetKeyDown(KeyCode.Mouse1);

        var endUnderCursor = CheckPipeEndUnderCursor();
        ShowArrow(endUnderCursor);

        if (buildingFromHandle == null) {
            temporaryPipeBody.invalidate();
            placementMarker.localScale = new Vector3(0, 0, 0);
            gameHud.ChangeLeftClickPrompt(endUnderCursor ? "LMB: start pipe" : "", true);

            var pipeHit = CheckPipeUnderCursor();
            BrokenPipeBehaviour brokenPipe = null;
            // Only the first raycast hit counts, and only within the interaction reach.
            if (soul.raycastHitsCount > 0 && soul.raycastHits[0].distance <= interactDistance)
                brokenPipe = soul.raycastHits[0].collider.GetComponentInParent<BrokenPipeBehaviour>();

            if (pipeHit.actual)
                gameHud.ChangeRightClickPrompt("RMB: disconnect pipe", true);
            else if (brokenPipe != null)
                gameHud.ChangeRightClickPrompt("RMB: remove broken pipe", true);
            else
                gameHud.ChangeRightClickPrompt("", true);

            if (leftClick && endUnderCursor) {
                buildingFromHandle = new ConnectionPointNetworkIdentifier(world, endUnderCursor.getConnectionPoint());
                return true;
            }

            // Disconnecting takes precedence when both a pipe and a broken pipe could be targeted.
            if (rightClick && pipeHit.actual) {
                game.inputActionManager.addDisconnectPipe(world, pipeHit.closest.p);
            }
            else if (rightClick && brokenPipe != null) {
                game.inputActionManager.add(new DeletePropData { prop = new PropNetworkIdentifier(brokenPipe) });
            }

            return false;
        }

        gameHud.ChangeRightClickPrompt("RMB: cancel pipe", true);
        if (rightClick) {
            StopBuilding();
            return false;
        }

        // Right after a segment is placed its new pipe sphere exists only once the action has been applied.
        var from = buildingFromHandle.Value.tryGet(world);
        // A start point that already has a connection gets no preview and cannot be placed from.
        if (from == null || from->connectedTo != null) {
            temporaryPipeBody.invalidate();
            gameHud.ChangeLeftClickPrompt("", true);
            return false;
        }

        temporaryPipeBody.setFrom(from->getPosition(world), from->pipeType);
        var playerPos = mainCamera.transform.position;
        CanPlacePipeResult result;
        ConnectionPoint* to = null;
        // Snaps to an existing end only when it is a different point and accepts a connection from
        // this one. Otherwise the free end comes from UpdateCurrentPipeEndpoint and is read back
        // from temporaryPipeBody.toPos.
        if (endUnderCursor && endUnderCursor.getConnectionPoint() != from && endUnderCursor.CanConnectTo(from->body())) {
            to = endUnderCursor.getConnectionPoint();
            temporaryPipeBody.toPos = to->getPosition(world);
            result = CanPlacePipe.Check(from, to, playerPos, interactDistance, maxPipeLength);
        }
        else {
            UpdateCurrentPipeEndpoint();
            result = CanPlacePipe.Check(from, temporaryPipeBody.toPos, playerPos, interactDistance, maxPipeLength);
        }

        UpdatePipeMeshMaterial(result.canPlace);
        placementMarker.position = temporaryPipeBody.toPos;
        placementMarker.localScale = new Vector3(1, 1, 1);
        if (!result.canPlace)
            gameHud.ChangeLeftClickPrompt(result.errorMessage, true);
        else
            gameHud.ChangeLeftClickPrompt(to != null ? "LMB: connect pipe" : "LMB: place pipe", true);

        if (leftClick && result.canPlace) {
            if (to != null) {
                game.inputActionManager.addPipe(from, to);
                StopBuilding();
            }
            else {
                // The new free end becomes the next start, so building continues segment by
                // segment; connecting to an existing end ends building instead.
                buildingFromHandle = game.inputActionManager.addPipe(from, temporaryPipeBody.toPos);
            }
        }

        return false;
    }

    private void StopBuilding() {
        buildingFromHandle = null;
        temporaryPipeBody.invalidate();
        placementMarker.localScale = new Vector3(0, 0, 0);
        if (cameFromSuperTool)
            FindFirstObjectByType<InteractionModeSelector>().SkipToMode(0);
    }

    private void ShowArrow(ConnectionPointBody body) {
        // Skipping an unchanged target avoids re-toggling arrows every frame.
        if (arrowShownOn == body) return;
        if (arrowShownOn) arrowShownOn.SetArrowVisability(false);
        if (body) body.SetArrowVisability(true);
        arrowShownOn = body;
    }
}
