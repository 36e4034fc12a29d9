/*
 * Lets the player build chains of platform segments. With no start chosen, a left click picks an
 * existing platform or a surface point as the start, and a right click queues deletion of the
 * platform under the cursor. Once a start exists, each valid left click submits a segment to the
 * input action manager, whose returned identifier becomes the next start, and a right click
 * cancels. Every ModeUpdate adjusts the reach with the scroll wheel, resolves the target and
 * endpoints, derives the error flags, and updates the prompts and both holograms before reading
 * clicks, all around the shared startPosition.
 */
using DG.Tweening;
using Pipeliner.Magic;
using UnityEngine;
using Utility;
using VisualElements;

public class PlatformInteraction : InteractionMode {
    public Transform interactorTransform;
    private const float maxInteractionRange = 30f;
    private const float minInteractionRange = 3f;
    private const float interactionRangeStep = 1f;
    private const float maxSegmentLength = 15f;
    /// <summary>
    /// Scroll-adjusted reach, kept between 3 and 30 units in steps of 1.
    /// </summary>
    private float _currentInteractionRange = maxInteractionRange;

    private float currentInteractionRange {
        get {
            // Before a start is picked, the reach is fixed at 15 units regardless of scrolling.
            if (startPosition.isInvalid()) return maxSegmentLength;

            return _currentInteractionRange;
        }
    }

    private PlatformHologram platformHologramStart;
    private PlatformHologram platformHologramEnd;
    /// <summary>
    /// INVALID means no segment is in progress; otherwise it holds the start point, either an
    /// existing platform or a position with a grounded flag.
    /// </summary>
    private PlatformPointNetworkIdentifier startPosition = PlatformPointNetworkIdentifier.INVALID;

    public override void SetupMode(UnityEngine.UIElements.VisualElement root) {
        base.SetupMode(root);

        var platformHologramPrefab = Resources.Load<PlatformHologram>("PlatformHologram");
        SUtil.ReleaseAssert(platformHologramPrefab != null);

        // Two preview copies of the prefab, one for each segment end, with landing and strip
        // hidden until needed.
        platformHologramStart = Instantiate(platformHologramPrefab);
        platformHologramEnd = Instantiate(platformHologramPrefab);

        platformHologramStart.landing.SetActive(false);
        platformHologramStart.strip.SetActive(false);
        platformHologramEnd.landing.SetActive(false);
        platformHologramEnd.strip.SetActive(false);
    }

    public override ResearchId requiredResearch => ResearchId.PipeDecking;

    public override string GetUIID() {
        return "platform-mode";
    }

    public override string GetEnglishName() {
        return "Platform manipulation mode";
    }

    public override void DeactivateMode() {
        base.DeactivateMode();
        // Deactivation abandons any segment in progress and hides both previews.
        startPosition = PlatformPointNetworkIdentifier.INVALID;
        platformHologramStart.landing.SetActive(false);
        platformHologramStart.strip.SetActive(false);
        platformHologramEnd.landing.SetActive(false);
        platformHologramEnd.strip.SetActive(false);
    }

    public override bool ObjectOfInterestUnderCursor() {
        return getPlatformUnderCursor() != null;
    }

    public override unsafe bool ModeUpdate() {
        var game = PiperMain.p.game;
        var world = game.world;
        var scroll = Input.mouseScrollDelta.y;
        if (scroll != 0)
            _currentInteractionRange = Mathf.Clamp(_currentInteractionRange + Mathf.Sign(scroll) * interactionRangeStep,
                minInteractionRange, maxInteractionRange);

        var targetPlatformBehaviour = getPlatformUnderCursor();
        Prop* targetPlatform = targetPlatformBehaviour != null ? targetPlatformBehaviour.propHandle.p : null;
        var attachSurfaceAtCursor = Utils.GetAttachSurfaceAtCursor(currentInteractionRange);
        var positions = calculateFinalPositions(targetPlatformBehaviour, attachSurfaceAtCursor);

        // A platform is rejected as a target when both its next and previous neighbours exist, or
        // when it is the platform the segment starts from.
        bool targetPlatformIsInvalidConnectionTarget = targetPlatform != null &&
            ((world.tryGet(targetPlatform->data.platform.next) != null && world.tryGet(targetPlatform->data.platform.previous) != null) ||
             (startPosition.isPlatform && startPosition.u.platform.tryGet(world) == targetPlatform));
        // Lengths are compared squared: start (0,0,0) to end (12,0,10) gives 244, which is above
        // 225, so that segment of about 15.6 units is too long.
        bool segmentTooLong = !startPosition.isInvalid() && positions.end != Utils.INVALID_VECTOR3 &&
                              (positions.end - positions.start).sqrMagnitude > maxSegmentLength * maxSegmentLength;
        // Two ungrounded points in a row are refused: a floating start needs either a grounded end
        // or a platform end.
        bool tryingToPlaceSecondFloatingPlatform = !startPosition.isInvalid() && !startPosition.grounded &&
                                                   !positions.endIdentifier.isPlatform && !positions.endIdentifier.grounded;
        // Errors apply only while a segment is in progress.
        bool placementError = !startPosition.isInvalid() && (positions.end == Utils.INVALID_VECTOR3 || segmentTooLong ||
                              tryingToPlaceSecondFloatingPlatform || targetPlatformIsInvalidConnectionTarget);

        updateToolLabels(targetPlatform, targetPlatformIsInvalidConnectionTarget, attachSurfaceAtCursor, segmentTooLong,
            tryingToPlaceSecondFloatingPlatform);
        // When this component is disabled, both positions become invalid, which hides the
        // previews.
        updateHolograms(targetPlatformBehaviour, enabled ? positions.start : Utils.INVALID_VECTOR3,
            enabled ? positions.end : Utils.INVALID_VECTOR3, placementError);

        bool leftClick = InputFixed.GetKeyDown(KeyCode.Mouse0);
        bool rightClick = InputFixed.GetKeyDown(KeyCode.Mouse1);
        if (startPosition.isInvalid()) {
            if (leftClick && targetPlatform != null && !targetPlatformIsInvalidConnectionTarget) {
                startPosition = new PlatformPointNetworkIdentifier(targetPlatform);
                // Returning true reports a switch request; SuperTool then makes this the active
                // mode.
                return true;
            }

            if (leftClick && targetPlatform == null && attachSurfaceAtCursor.valid) {
                // A new start on a surface is stored as a grounded position at the offset point.
                startPosition = new PlatformPointNetworkIdentifier(positions.start, true);
                return true;
            }

            if (rightClick && targetPlatform != null)
                game.inputActionManager.add(new DeletePlatformData { platform = new PropNetworkIdentifier(targetPlatformBehaviour) });
        }
        else if (rightClick) {
            startPosition = PlatformPointNetworkIdentifier.INVALID;
            finishPlacing();
        }
        else if (leftClick && !placementError) {
            // Placement chains: the returned identifier becomes the next segment's start, and an
            // invalid return ends placement.
            startPosition = game.inputActionManager.addPlacePlatform(startPosition, positions.endIdentifier);
            if (startPosition.isInvalid()) finishPlacing();
        }

        return false;
    }

    private void finishPlacing() {
        // Finishing hands control back to the selector's mode 0 only when this mode was entered
        // through SuperTool.
        if (!cameFromSuperTool) return;
        cameFromSuperTool = false;
        FindFirstObjectByType<InteractionModeSelector>().SkipToMode(0);
    }

    /// <summary>
    /// Prompt priority while placing: "too long" wins, then the grounded requirement, then connect
    /// or place; the right-click prompt always offers cancel.
    /// </summary>
    private unsafe void updateToolLabels(Prop* targetPlatform, bool targetPlatformIsInvalidConnectionTarget,
        Utils.PlacementInfo attachSurfaceAtCursor, bool segmentTooLong, bool tryingToPlaceSecondFloatingPlatform) {
        if (startPosition.isInvalid()) {
            if (targetPlatform != null) {
                if (targetPlatformIsInvalidConnectionTarget) {
                    // A platform with both neighbours, or the start platform, offers no left-click
                    // action.
                    gameHud.ChangeLeftClickPrompt("", true);
                }
                else {
                    gameHud.ChangeLeftClickPrompt("LMB: extend platform", true);
                }

                gameHud.ChangeRightClickPrompt("RMB: delete platform", true);
            }
            else if (attachSurfaceAtCursor.valid) {
                gameHud.ChangeLeftClickPrompt("LMB: start platform", true);
                gameHud.ChangeRightClickPrompt("", true);
            }
            else {
                gameHud.ChangeLeftClickPrompt("", true);
                gameHud.ChangeRightClickPrompt("", true);
            }
        }
        else {
            if (!segmentTooLong) {
                if (tryingToPlaceSecondFloatingPlatform) {
                    gameHud.ChangeLeftClickPrompt("Next segment must be grounded", true);
                }
                else {
                    if (targetPlatform != null) {
                        if (targetPlatformIsInvalidConnectionTarget) {
                            gameHud.ChangeLeftClickPrompt("", true);
                        }
                        else {
                            gameHud.ChangeLeftClickPrompt("LMB: connect platform", true);
                        }
                    }
                    else if (attachSurfaceAtCursor.valid) {
                        gameHud.ChangeLeftClickPrompt("LMB: place platform", true);
                    }
                    else {
                        gameHud.ChangeLeftClickPrompt("", true);
                    }
                }
            }
            else {
                gameHud.ChangeLeftClickPrompt("Segment too long", true);
            }

            gameHud.ChangeRightClickPrompt("RMB: cancel platform", true);
        }
    }

    private void updateHolograms(PlatformBehaviour targetPlatformBehaviour, Vector3 finalStart, Vector3 finalEnd,
        bool placementError) {
        if (finalStart != Utils.INVALID_VECTOR3) {
            platformHologramStart.transform.position = finalStart;
        }

        if (finalEnd != Utils.INVALID_VECTOR3) {
            platformHologramEnd.transform.position = finalEnd;
            platformHologramEnd.strip.transform.position = finalEnd;
            // The strip sits at the end point, faces the start, and is stretched along its local z
            // axis by the segment length.
            platformHologramEnd.strip.transform.LookAt(finalStart);
            platformHologramEnd.strip.transform.localScale = new Vector3(1, 1, Vector3.Distance(finalStart, finalEnd));
        }

        // Landings are shown only at ends that are not existing platforms: at the start when it is
        // not a platform, and at the end when the cursor is on no platform.
        platformHologramStart.landing.SetActive(finalStart != Utils.INVALID_VECTOR3 && !startPosition.isPlatform);
        platformHologramEnd.landing.SetActive(finalEnd != Utils.INVALID_VECTOR3 &&
                                              targetPlatformBehaviour == null);
        platformHologramEnd.strip.SetActive(finalEnd != Utils.INVALID_VECTOR3);

        platformHologramStart.setError(placementError);
        platformHologramEnd.setError(placementError);
    }

    /// <summary>
    /// Start and end world positions for the previews, plus the end identifier that placement
    /// submits.
    /// </summary>
    private struct FinalPositions {
        public Vector3 start;
        public Vector3 end;
        public PlatformPointNetworkIdentifier endIdentifier;
    }

    private unsafe FinalPositions calculateFinalPositions(
        PlatformBehaviour targetPlatformBehaviour,
        Utils.PlacementInfo attachSurfaceAtCursor) {
        var world = PiperMain.p.game.world;
        var output = new FinalPositions {
            start = Utils.INVALID_VECTOR3,
            end = Utils.INVALID_VECTOR3,
            endIdentifier = PlatformPointNetworkIdentifier.INVALID
        };

        // With no start, only a start preview on a free surface is computed, and the end stays
        // invalid.
        if (startPosition.isInvalid()) {
            if (attachSurfaceAtCursor.valid) {
                if (targetPlatformBehaviour == null)
                    output.start = calculateOffsetPosition(attachSurfaceAtCursor);
            }
        }
        else {
            if (startPosition.isPlatform) {
                // If the start platform no longer resolves, the start becomes invalid and the end
                // calculation below is skipped.
                output.start = startPosition.u.platform.tryGet(world) != null
                    ? startPosition.u.platform.tryGet(world)->position
                    : Utils.INVALID_VECTOR3;
            }
            else {
                output.start = startPosition.u.position;
            }

            if (output.start != Utils.INVALID_VECTOR3) {
                // A hovered platform becomes the end only if it resolves and lies within 15 units
                // of the start.
                if (targetPlatformBehaviour != null && targetPlatformBehaviour.propHandle.p != null) {
                    output.endIdentifier = new PlatformPointNetworkIdentifier(targetPlatformBehaviour.propHandle.p);
                    var pos = output.endIdentifier.getPosition(world);
                    if (pos == Utils.INVALID_VECTOR3 || (pos - output.start).sqrMagnitude > maxSegmentLength * maxSegmentLength) {
                        output.endIdentifier = PlatformPointNetworkIdentifier.INVALID;
                    }
                }

                // Otherwise the end falls back to an offset surface point, marked grounded.
                if (output.endIdentifier.getPosition(world) == Utils.INVALID_VECTOR3) {
                    if (attachSurfaceAtCursor.valid) {
                        output.endIdentifier = new PlatformPointNetworkIdentifier(
                            calculateOffsetPosition(attachSurfaceAtCursor), true);
                    }
                }
            }
        }


        // If there is still no end, it floats at the current reach along the interactor's facing,
        // ungrounded; with a reach of 10 it lands at the interactor position plus forward times
        // 10.
        if (!(output.start == Utils.INVALID_VECTOR3 || startPosition.isInvalid())) {
            if (output.endIdentifier.getPosition(world) == Utils.INVALID_VECTOR3) {
                output.endIdentifier = new PlatformPointNetworkIdentifier(
                    interactorTransform.position + interactorTransform.forward * currentInteractionRange, false);
            }
        }

        output.end = output.endIdentifier.getPosition(world);


        return output;
    }

    private static Vector3 calculateOffsetPosition(Utils.PlacementInfo attachSurface) {
        var thickness = 1f;
        // Determine how perpendicular the surface is to a vertical surface (horizontal surfaces are most perpendicular)
        var output = 0f;
        var factor = Mathf.Abs(attachSurface.normal.y);
        // The offset along the normal runs from 1 on a wall (normal.y 0) to 0.1 on a floor or
        // ceiling (|normal.y| 1); normal.y 0.5 gives 0.55.
        output = Mathf.Lerp(thickness, thickness / 10f, factor);
        return attachSurface.position + attachSurface.normal * output;
    }

    private PlatformBehaviour getPlatformUnderCursor() {
        var soul = PiperMain.p.game.playerObject;
        if (soul.raycastHitsCount == 0) return null;
        var hit = soul.raycastHits[0];
        // Only the first hit is checked, against the current reach, so before a start is picked
        // the limit is 15 units.
        if (hit.distance > currentInteractionRange) return null;
        return Utils.getPropBehaviour<PlatformBehaviour>(hit.transform);
    }
}
