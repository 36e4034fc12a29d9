/*
 * Works in two states. When idle, ModeUpdate prompts for and reacts to the movable under the
 * crosshair. When placing, entered by setting currentlyPlacing or by clicking a prop to move,
 * PlacementUpdate drives a preview hologram. Clicks are read through InputFixed, so a press is
 * handled once. Changes are queued as input actions on the game's inputActionManager instead of
 * being applied to the world directly. FinishPlacing returns to idle, and also to selector mode 0
 * when the mode was entered from the super tool.
 */
using UnityEngine;

// Places currentlyPlacing (set by PlacementModeTrigger / the debug menu) where the crosshair meets a surface, by its item
// if the player has one, else for its craft cost. Moves or removes (refunding the craft cost) the movable prop whose body
// is under the crosshair: a SuperGrabZone always, any other once SpatialConfiguration is researched.
public class ObjectPlacerInteraction : InteractionMode {
    public PropPrototypeId currentlyPlacing;

    /// <summary>
    /// Non-null while an existing prop is being moved; it takes priority over currentlyPlacing.
    /// </summary>
    private PropNetworkIdentifier? movingProp = null;
    /// <summary>
    /// Taken from the moved prop so the preview and the move keep its facing; new props are placed
    /// with zero rotation.
    /// </summary>
    private float yaw;
    private PlatformHologram placementPreview;

    public override ResearchId requiredResearch => ResearchId.Base;

    public override string GetUIID() {
        return "placer-mode";
    }

    public override string GetEnglishName() {
        return "Object placement mode";
    }

    public override void SetupMode(UnityEngine.UIElements.VisualElement root) {
        base.SetupMode(root);
        // One hologram per mode, hidden until placement aims at a valid surface.
        placementPreview = Instantiate(Resources.Load<PlatformHologram>("PlacementHologram"));
        placementPreview.gameObject.SetActive(false);
    }

    public override void DeactivateMode() {
        base.DeactivateMode();
        movingProp = null;
        cameFromSuperTool = false;
        placementPreview.gameObject.SetActive(false);
    }

    public override bool ObjectOfInterestUnderCursor() {
        return GetMovableUnderCursor() != null;
    }

    public override bool ModeUpdate() {
        // enabled stays false until ActivateMode, so a placement set while the mode is inactive
        // only shows the idle prompts.
        if (enabled && (currentlyPlacing != 0 || movingProp != null))
            return PlacementUpdate();

        var movable = GetMovableUnderCursor();
        var prop = movable != null ? Utils.getPropBehaviour(movable.GetGameObject().transform) : null;
        if (prop == null) {
            gameHud.ChangeLeftClickPrompt("", true);
            gameHud.ChangeRightClickPrompt("", true);
            return false;
        }

        var prototype = PropPrototypes.instance[prop.PropPrototypeId];
        // A prop with neither a craft cost nor an item gets no remove prompt and ignores RMB.
        bool removable = prototype.craftCost > 0 || prototype.itemId != InventoryItemPrototypeId.None;
        gameHud.ChangeLeftClickPrompt($"LMB: move {prototype.name}", true);
        gameHud.ChangeRightClickPrompt(removable ? $"RMB: remove {prototype.name}" : "", true);

        if (InputFixed.GetKeyDown(KeyCode.Mouse0)) {
            // Returns right after capturing the prop and its current yaw; the next update goes
            // into PlacementUpdate.
            movingProp = new PropNetworkIdentifier(prop);
            yaw = prop.transform.eulerAngles.y;
            return true;
        }

        if (removable && InputFixed.GetKeyDown(KeyCode.Mouse1)) {
            PiperMain.p.game.inputActionManager.add(new RemovePropWithCraftCostRefundData { prop = new PropNetworkIdentifier(prop) });
        }

        return false;
    }

    private bool PlacementUpdate() {
        var world = PiperMain.p.game.world;
        // movingProp carries its own prototype id, so a move previews that prop's bounds.
        var placing = movingProp != null ? movingProp.Value.propPrototypeId : currentlyPlacing;
        var prototype = PropPrototypes.instance[placing];

        var needed = PlacementTargetProvider.PlacementTypes.Buildings;
        var placeable = prototype.prefab.GetComponent<PlaceableObject>();
        // A prefab without PlaceableObject can only go on Buildings surfaces.
        if (placeable != null) needed = placeable.placedOn;

        var surface = Utils.GetAttachSurfaceAtCursor(interactDistance);
        // Owning the item takes priority over paying Obtainium. For example, a craftCost of 5 with
        // 3 Obtainium and no item shows "Need 2 more Obtainium"; moves never need either.
        bool useItem = prototype.itemId != InventoryItemPrototypeId.None && world.data.inventory.getCount(prototype.itemId) > 0;
        int obtainium = world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium);
        string error = "";
        if (!surface.valid || (surface.placeTypes & needed) == 0)
            error = "Aim at a surface";
        else if (movingProp == null && !useItem && obtainium < prototype.craftCost)
            error = $"Need {prototype.craftCost - obtainium} more Obtainium";

        var rotation = movingProp != null ? new Vector3(0, yaw, 0) : Vector3.zero;
        // The preview appears on any valid surface, with setError flagging a wrong surface type or
        // a lack of Obtainium.
        placementPreview.gameObject.SetActive(surface.valid);
        if (surface.valid) {
            placementPreview.transform.position = surface.position;
            placementPreview.transform.rotation = Quaternion.Euler(rotation);
            var bounds = prototype.bounds;
            // The landing box is centred on the prototype's bounds and scaled to their extent; for
            // example, x from -1 to 3 gives centre 1 and width 4.
            placementPreview.landing.transform.localPosition = new Vector3((bounds.xMin + bounds.xMax) / 2, (bounds.yMin + bounds.yMax) / 2, (bounds.zMin + bounds.zMax) / 2);
            placementPreview.landing.transform.localScale = new Vector3(bounds.xMax - bounds.xMin, bounds.yMax - bounds.yMin, bounds.zMax - bounds.zMin);
            placementPreview.setError(error != "");
        }

        var verb = movingProp != null ? "move" : "place";
        gameHud.ChangeLeftClickPrompt(error != "" ? error : $"LMB: {verb} {prototype.name}", true);
        gameHud.ChangeRightClickPrompt("RMB: cancel", true);

        // RMB cancels even while an error shows; LMB acts only when there is none.
        if (InputFixed.GetKeyDown(KeyCode.Mouse1)) {
            FinishPlacing();
        }
        else if (error == "" && InputFixed.GetKeyDown(KeyCode.Mouse0)) {
            // A move costs nothing. A new prop is placed using the item if there is one, otherwise
            // for Obtainium if it has a cost, otherwise free.
            if (movingProp != null)
                PiperMain.p.game.inputActionManager.add(new MovePropData { prop = movingProp.Value, position = surface.position, eulerRotation = rotation });
            else if (useItem)
                PiperMain.p.game.inputActionManager.add(new PlacePropUsingItemData { propPrototypeId = placing, position = surface.position, eulerRotation = rotation });
            else if (prototype.craftCost > 0)
                PiperMain.p.game.inputActionManager.add(new PlacePropWithCostData { propPrototypeId = placing, position = surface.position, eulerRotation = rotation });
            else
                PiperMain.p.game.inputActionManager.add(new PlacePropData { propPrototypeId = placing, position = surface.position, eulerRotation = rotation });
            // Each click places one prop, then placement ends.
            FinishPlacing();
        }

        return false;
    }

    private void FinishPlacing() {
        currentlyPlacing = 0;
        movingProp = null;
        placementPreview.gameObject.SetActive(false);
        if (cameFromSuperTool)
            FindFirstObjectByType<InteractionModeSelector>().SkipToMode(0);
    }

    private IAmMovable GetMovableUnderCursor() {
        var soul = PiperMain.p.game.playerObject;
        // Only the first raycast hit counts, and only within interactDistance.
        if (soul.raycastHitsCount == 0 || soul.raycastHits[0].distance > interactDistance) return null;
        var movable = soul.raycastHits[0].collider.GetComponent<IAmMovable>();
        if (movable == null) return null;
        if (!movable.isSuperAccessable() && !PiperMain.p.game.world.data.researchData.getUnlocked(ResearchId.SpatialConfiguration)) return null;
        return movable;
    }
}
