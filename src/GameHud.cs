/*
 * Awake builds the whole element tree, Setup then adds the style sheet, the icons and the tooltip
 * manager, and doUpdate refreshes every widget from the game's world on each call. doUpdate,
 * ClearTooltip and SetTooltipValues need Setup to have run first, because the tooltip manager is
 * only created there. Inventory rows are added and removed by comparing each item's count with the
 * rows already shown. The remaining public methods pass single values on to the widgets or switch
 * the HUD's display.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// The player's screen-space HUD on the UI's UIDocument: compass, location toast, objectives, inventory, the tooltip
/// under the crosshair, the mouse button prompts and the tool bar's place ("bottom-center").
/// </summary>
public class GameHud : MonoBehaviour
{
    public StyleSheet styleSheet;
    public Sprite leftClickIcon;
    public Sprite rightClickIcon;

    /// <summary>
    /// Only toggleHud changes this, so after Setup hides the HUD for the main menu it is still
    /// true, and the first toggle sets it false and keeps the HUD hidden.
    /// </summary>
    public bool visible { get; private set; } = true;

    VisualElement hud;
    VisualElement center;
    TooltipManagerElement tooltipManager;
    CompassElement compass;
    LocationDisplayElement locationDisplay;
    QuestLogElement questLog;
    InventoryListElement inventoryList;
    InteractionPromptElement leftClickPrompt;
    InteractionPromptElement rightClickPrompt;
    Label substrateProgress;
    Label lifeSupportProgress;
    /// <summary>
    /// One row per item whose count was above zero at the last doUpdate; rows are only created and
    /// removed there.
    /// </summary>
    readonly Dictionary<InventoryItemPrototypeId, InventoryItemElement> inventoryItems = new();

    // The layout is there before PiperGame.Start, so that InteractionModeSelector.setupUi finds "bottom-center".
    void Awake()
    {
        hud = new VisualElement { name = "hud" };
        GetComponent<UIDocument>().rootVisualElement.Add(hud);

        var topLeft = addArea("top-left");
        compass = new CompassElement { name = "compass" };
        compass.style.width = 400;
        topLeft.Add(compass);
        locationDisplay = new LocationDisplayElement { name = "location-display" };
        topLeft.Add(locationDisplay);

        var topRight = addArea("top-right");
        questLog = new QuestLogElement { name = "quest-log" };
        topRight.Add(questLog);
        substrateProgress = new Label { name = "substrate-progress" };
        substrateProgress.AddToClassList("hudtext");
        topRight.Add(substrateProgress);
        lifeSupportProgress = new Label { name = "life-support-progress" };
        lifeSupportProgress.AddToClassList("hudtext");
        topRight.Add(lifeSupportProgress);

        inventoryList = new InventoryListElement { name = "inventory" };
        addArea("left").Add(inventoryList);

        center = addArea("center");
        var crosshair = new VisualElement { name = "crosshair" };
        crosshair.AddToClassList("crosshair");
        center.Add(crosshair);

        var bottomCenter = addArea("bottom-center");
        leftClickPrompt = new InteractionPromptElement { name = "left-click-prompt" };
        bottomCenter.Add(leftClickPrompt);
        rightClickPrompt = new InteractionPromptElement { name = "right-click-prompt" };
        bottomCenter.Add(rightClickPrompt);
    }

    /// <summary>
    /// Appends a named child of hud with the shared "hud-area" class, so the areas sit in the tree
    /// in the order Awake creates them.
    /// </summary>
    VisualElement addArea(string areaName)
    {
        var area = new VisualElement { name = areaName };
        area.AddToClassList("hud-area");
        hud.Add(area);
        return area;
    }

    public void Setup(bool mainMenuMode)
    {
        hud.styleSheets.Add(styleSheet);
        leftClickPrompt.icon = leftClickIcon;
        rightClickPrompt.icon = rightClickIcon;
        // The tooltip manager is created here rather than in Awake, so anything that reaches it
        // before Setup meets a null reference.
        tooltipManager = new TooltipManagerElement { name = "tooltip-manager" };
        center.Add(tooltipManager);
        if (mainMenuMode)
        {
            // This hides the HUD without changing visible, which is still true.
            hud.style.display = DisplayStyle.None;
        }
        FindFirstObjectByType<LocationChangeTracker>().Setup();
    }

    public void doUpdate()
    {
        World world = PiperMain.p.game.world;
        tooltipManager.update();
        questLog.update();
        // questLog.update has already run, so the compass and the substrate label below read the
        // same shouldShowSubstrateProgress this call.
        compass.UpdateElement(PiperMain.p.game.playerObject.transform, questLog.shouldShowSubstrateProgress);
        locationDisplay.UpdateElement();

        // Each enum value is checked on every call; for example a count going 0 to 3 creates a row
        // that slides in showing 3, 3 to 0 removes the row and its entry, and a later nonzero
        // count creates a fresh row.
        foreach (InventoryItemPrototypeId id in Enum.GetValues(typeof(InventoryItemPrototypeId)))
        {
            int count = world.data.inventory.getCount(id);
            inventoryItems.TryGetValue(id, out InventoryItemElement item);
            if (count > 0 && item == null)
            {
                item = new InventoryItemElement { name = "item-" + id };
                // The sprite path uses the lower-cased enum name, so each item needs a sprite
                // named "icon-" plus that name under Resources/Sprites.
                item.icon = Resources.Load<Sprite>("Sprites/icon-" + id.ToString().ToLower());
                item.title = InventoryItemPrototypes.instance[id].name;
                inventoryList.Add(item);
                item.SlideIn();
                inventoryItems[id] = item;
            }
            else if (count == 0 && item != null)
            {
                item.RemoveFromHierarchy();
                inventoryItems.Remove(id);
                // Clearing item stops the quantity from being set on the row just removed.
                item = null;
            }
            if (item != null)
            {
                item.quantity = count;
            }
        }
        inventoryList.UpdateElement();

        substrateProgress.style.display = questLog.shouldShowSubstrateProgress ? DisplayStyle.Flex : DisplayStyle.None;
        // The fraction is scaled and truncated by the int cast, so 0.457 shows "45%".
        substrateProgress.text = $"Next Substrate: {(int)(PropLogic.GetNextSubstrateCompletion(world) * 100)}%";
        lifeSupportProgress.style.display = questLog.shouldShowLifeSupportProgress ? DisplayStyle.Flex : DisplayStyle.None;
        // The remaining life support points are formatted as a number of seconds.
        lifeSupportProgress.text = "Life support: " + Utils.formatSecondsAsTime(world.data.goalData.lifeSupportPointsRemaining);
    }

    public void toggleHud()
    {
        visible = !visible;
        hud.style.display = visible ? DisplayStyle.Flex : DisplayStyle.None;
    }

    public void SetLocation(string location)
    {
        locationDisplay.location = location;
    }

    public void SetSubLocation(string subLocation)
    {
        locationDisplay.subLocation = subLocation;
    }

    public void ClearTooltip()
    {
        tooltipManager.ClearTooltip();
    }

    public void SetPipeGUIStyle(bool pipeVision)
    {
        // The "pipe-vision" class on the root lets style rules change the look of every HUD
        // element while pipe vision is on.
        hud.EnableInClassList("pipe-vision", pipeVision);
    }

    public void SetTooltipValues(bool canTipThroughWalls, float tipViewDistance, TooltipVisibilityFlags flags)
    {
        tooltipManager.canTipThroughWalls = canTipThroughWalls;
        tooltipManager.tipViewDistance = tipViewDistance;
        tooltipManager.currentVisibilityFlags = flags;
    }

    public void ChangeLeftClickPrompt(string text, bool enabled)
    {
        leftClickPrompt.setAction(text, enabled);
    }

    public void ChangeRightClickPrompt(string text, bool enabled)
    {
        rightClickPrompt.setAction(text, enabled);
    }
}
