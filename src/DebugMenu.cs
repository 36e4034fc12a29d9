/*
 * Builds a debug panel with UI Toolkit and drives it from an external frame loop. The panel offers
 * cheat buttons, replay recording and playback, and a list of saved replays. Setup must run once
 * before doUpdate, because doUpdate looks up elements that Setup creates and toggles the container
 * it builds. Button handlers either act at once or queue work in callbacks, which the next
 * doUpdate runs. ErrorHandler hooks Unity's threaded log event and ends the process on the first
 * error, exception or assert.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UIElements;

public class DebugMenu : MonoBehaviour
{
    // Overall menu state
    VisualElement uiRoot;
    public StyleSheet styleSheet;

    bool menuOpen = false;
    VisualElement container;
    VisualElement rightContainer;
    VisualElement leftContainer;

    /// <summary>
    /// Actions queued by UI handlers. doUpdate runs them in order and then clears the list, so each
    /// queued action runs exactly once.
    /// </summary>
    List<Action> callbacks = new();
    /// <summary>
    /// Read only when a replay block button is clicked, so edits to the speed field or the scene
    /// dropdown apply to the next click without rebuilding the list.
    /// </summary>
    float replaySpeed = 1f;
    string replaySceneName = "AnimationTestScene";

    /// <summary>
    /// Needs a UIDocument on the same GameObject. At call time it also needs PiperMain.p.game and a
    /// GameHud in the scene, because the labels of the tech and UI toggles read their current
    /// state.
    /// </summary>
    public void Setup()
    {
        uiRoot = GetComponent<UIDocument>().rootVisualElement;
        uiRoot.styleSheets.Add(styleSheet);

        container = new();
        uiRoot.Add(container);
        container.AddToClassList("menu");
        container.AddToClassList("debug");
        
        rightContainer = new VisualElement();
        leftContainer = new VisualElement();
        container.Add(leftContainer);
        container.Add(rightContainer);

        rightContainer.AddToClassList("column");
        leftContainer.AddToClassList("column");

        var give_items = new Button { name = "give_items", text = "Give Items" };
        give_items.RegisterCallback<MouseUpEvent>(_ =>
        {
            // Queued rather than run here, so the inventory change happens during the next
            // doUpdate instead of inside the mouse event.
            callbacks.Add(() =>
            {
                // Every prototype id except the None and MAX_VALUE markers gets its count raised
                // by 9999.
                foreach (var id in (InventoryItemPrototypeId[])Enum.GetValues(typeof(InventoryItemPrototypeId)))
                {
                    switch (id)
                    {
                        case InventoryItemPrototypeId.None:
                        case InventoryItemPrototypeId.MAX_VALUE:
                            break;
                        default:
                            PiperMain.p.game.world.data.inventory.adjustCount(id, 9999);
                            break;
                    }
                }
            });
        });
        leftContainer.Add(give_items);

        // Created without text: doUpdate rewrites it as "Noclip: ON/OFF" on every frame while the
        // menu is open.
        var noclip = new Button { name = "noclip" };
        noclip.RegisterCallback<MouseUpEvent>(_ =>
        {
            var controller = PiperMain.p.game.playerObject;
            controller.noclip = !controller.noclip;
        });
        leftContainer.Add(noclip);

        var resetAir = new Button { name = "resetAir", text = "Reset Life Support" };
        resetAir.RegisterCallback<MouseUpEvent>(_ =>
        {
            PiperMain.p.game.world.data.goalData.lifeSupportPointsRemaining = Constants.lifeSupportInitialTimeRemaining;
        });
        leftContainer.Add(resetAir);

        // The label shows the flag as it was at Setup. The handler flips the flag and then
        // rewrites the label from the new value.
        var allTech = new Button { name = "unlockTechs", text = $"Toggle All Techs {PiperMain.p.game.world.data.goalData.debugTechCheat}" };
        allTech.RegisterCallback<MouseUpEvent>(_ =>
        {
            PiperMain.p.game.world.data.goalData.debugTechCheat = !PiperMain.p.game.world.data.goalData.debugTechCheat;
            allTech.text = $"Toggle All Techs {PiperMain.p.game.world.data.goalData.debugTechCheat}";
        });
        leftContainer.Add(allTech);

        var toggleUi = new Button { name = "toggleUi", text = $"Toggle ui: {FindObjectOfType<GameHud>().visible}" };
        toggleUi.RegisterCallback<MouseUpEvent>(_ =>
        {
            FindObjectOfType<GameHud>().toggleHud();
            toggleUi.text = $"Toggle ui: {FindObjectOfType<GameHud>().visible}";
        });
        leftContainer.Add(toggleUi);

        var toggleRecordReplay = new Button { name = "toggleRecordReplay", text = "Record Replay: OFF" };
        toggleRecordReplay.RegisterCallback<MouseUpEvent>(_ =>
        {
            if (PiperMain.p.game.isRecordingReplay())
            {
                PiperMain.p.game.stopRecordingReplay();
            }
            else
            {
                PiperMain.p.game.startRecordingReplay();
            }

            // Update button text to show current state
            toggleRecordReplay.text = "Record Replay: " + (PiperMain.p.game.isRecordingReplay() ? "ON" : "OFF");
        });
        leftContainer.Add(toggleRecordReplay);

        var playReplay = new Button { name = "playReplayButton", text = "Play Replay" };
        playReplay.RegisterCallback<MouseUpEvent>(_ =>
        {
            // Plays from LoadingScene with null args, block index -1 and speed 1, ignoring the
            // speed field and the scene dropdown.
            PiperMain.p.goToReplay("LoadingScene", null, -1, 1f);
        });
        leftContainer.Add(playReplay);

        var finishSubstrate = new Button { name = "finishSubstrateButton", text = "Finish Substrate" };
        finishSubstrate.RegisterCallback<MouseUpEvent>(_ =>
        {
            PiperMain.p.game.world.data.goalData.researchPointsProduced = Constants.juicePerSubstrate;
        });
        leftContainer.Add(finishSubstrate);

        var replaysPane = new VisualElement { name = "replays" };
        rightContainer.Add(replaysPane);
        // The menu starts hidden until SetMenuState opens it through F1.
        container.style.display = DisplayStyle.None;

        var replaySpeedInput = new TextField { name = "speed", value = replaySpeed.ToString() };
        replaySpeedInput.RegisterCallback<ChangeEvent<string>>(evt =>
        {
            // Text that does not parse leaves the previous speed. For example, "2.5" sets 2.5,
            // while "abc" keeps whatever was there, 1 at first.
            if (float.TryParse(evt.newValue, out var speed))
            {
                replaySpeed = speed;
            }
        });
        rightContainer.Add(replaySpeedInput);

        // No initial value is set, so replaySceneName keeps its field default until the user picks
        // a choice.
        var replaySceneInput = new DropdownField { name = "sceneSelector", choices = new() { "AnimationTestScene", "LoadingScene" } };
        replaySceneInput.RegisterCallback<ChangeEvent<string>>(evt =>
        {
            replaySceneName = evt.newValue;
        });
        rightContainer.Add(replaySceneInput);
        
        var setTenX = new Button { name = "setTenExRate", text = "Set 10x update rate" };
        setTenX.RegisterCallback<MouseUpEvent>(_ =>
        {
            ((SingleplayerNetworkManager)PiperMain.p.game.networkManager).updateRate = 10;
        });
        leftContainer.Add(setTenX);

        var placeAether = new Button { name = "placeAether", text = "Place Aether" };
        placeAether.RegisterCallback<MouseUpEvent>(_ =>
        {
            var objectPlacer = FindObjectOfType<ObjectPlacerInteraction>();
            // This and Place Spark differ only in the prop id. Both flag the placer as coming from
            // the super tool and switch straight into its mode.
            objectPlacer.cameFromSuperTool = true;
            objectPlacer.currentlyPlacing = PropPrototypeId.SourceSingle;
            FindObjectOfType<InteractionModeSelector>().SkipToMode(objectPlacer);
        });
        leftContainer.Add(placeAether);

        var placeSpark = new Button { name = "placeSpark", text = "Place Spark" };
        placeSpark.RegisterCallback<MouseUpEvent>(_ =>
        {
            var objectPlacer = FindObjectOfType<ObjectPlacerInteraction>();
            objectPlacer.cameFromSuperTool = true;
            objectPlacer.currentlyPlacing = PropPrototypeId.SourceSpark;
            FindObjectOfType<InteractionModeSelector>().SkipToMode(objectPlacer);
        });
        leftContainer.Add(placeSpark);
    }

    void SetUpReplayList()
    {
        var replaysPane = rightContainer.Q<VisualElement>("replays");
        replaysPane.Clear();

        var replaysDir = new DirectoryInfo(Constants.replaysFolder);
        if (!replaysDir.Exists)
        {
            // With no folder the pane stays empty, with no heading either.
            return;
        }

        var replays = replaysDir.GetFiles();

        VisualElement replayList = replaysPane;
        var replayHeading = new Label { name = "replayheading", text = "Load Replay" };
        replayHeading.AddToClassList("heading");
        replayList.Add(replayHeading);

        foreach (var replay in replays)
        {
            Button blockButton;

            var replayItemRoot = new VisualElement { name = replay.Name };
            replayItemRoot.AddToClassList("replay-item");
            replayList.Add(replayItemRoot);

            replayItemRoot.Add(new Label { text = replay.Name });

            for (var i = 0; i < 5; i++) {
                // Each closure needs its own copy, because the for-loop variable i is a single
                // variable shared by every iteration.
                var blockIndex = i;
                blockButton = new Button();
                blockButton.text = blockIndex.ToString();
                blockButton.name = replay.Name + "-" + blockIndex;
                blockButton.RegisterCallback<MouseUpEvent>(_ =>
                {
                    string[] replaySceneArgs = null;
                    // AnimationTestScene gets an empty argument array. Every other scene gets
                    // null.
                    if (replaySceneName == "AnimationTestScene")
                    {
                        replaySceneArgs = new string[] { };
                    }
                    PiperMain.p.goToReplay(replaySceneName, replaySceneArgs, blockIndex, replaySpeed);
                });
                replayItemRoot.Add(blockButton);
            }
        }
    }

    /// <summary>
    /// Called once per frame by the owner. It runs queued callbacks, handles the F1 toggle, and
    /// refreshes the live parts of the open menu.
    /// </summary>
    public void doUpdate()
    {

        // This runs before the open check, so work queued from the menu still runs on a frame
        // where F1 has just closed it.
        foreach (var cb in callbacks)
        {
            cb();
        }
        callbacks.Clear();

        if (InputFixed.GetKeyDown(KeyCode.F1))
        {
            SetMenuState(!menuOpen);
        }
        if (!menuOpen)
        {
            return;
        }

        // The list is rebuilt every frame while the menu is open, so new replay files show up
        // without reopening it.
        SetUpReplayList();

        container.Q<Button>("noclip").text = "Noclip: " + (PiperMain.p.game.playerObject.noclip ? "ON" : "OFF");
        // Recording is offered only when the network manager is not a Client.
        container.Q<Button>("toggleRecordReplay").style.display = PiperMain.p.game.networkManager is Client ? DisplayStyle.None : DisplayStyle.Flex;
    }

    /// <summary>
    /// Shows or hides the container and passes the same state to the first FirstPersonController
    /// found.
    /// </summary>
    public void SetMenuState(bool state)
    {
        menuOpen = state;
        container.style.display = menuOpen ? DisplayStyle.Flex : DisplayStyle.None;
        FindFirstObjectByType<FirstPersonController>().SetMenuState(state);
    }
}

/// <summary>
/// Turns any error, exception or assert log into a process exit with code 1. Call setup before
/// logging starts and teardown to unhook.
/// </summary>
public static class ErrorHandler
{
    private static object mutex;
    private static bool hasShownError;

    public static void setup()
    {
        // Creates the lock object that the callback uses, so setup must run before the callback
        // can fire.
        mutex = new();
        hasShownError = false;
        Application.logMessageReceivedThreaded += logMessageReceivedThreadedCallback;
    }

    public static void teardown()
    {
        Application.logMessageReceivedThreaded -= logMessageReceivedThreadedCallback;
    }

    public static void update()
    {
    }

    private static void logMessageReceivedThreadedCallback(
        string logEntry,
        string stackTrace,
        LogType logType
        )
    {
        // Plain logs and warnings pass through. Only these three types end the process.
        if (logType != LogType.Exception && logType != LogType.Error && logType != LogType.Assert)
        {
            return;
        }

        // Log events can arrive on several threads. The lock lets only one of them write the dump
        // and terminate.
        lock (mutex)
        {
            Debug.Log("FATAL ERRROR");
            Debug.Log(logEntry + "\n" + stackTrace);
            Debug.Log("\n\n");
            Console.Out.Flush();
            Console.Error.Flush();

            // The output streams are flushed just before this, so the dumped entry and stack trace
            // reach the console before the process is killed with exit code 1.
            NativeFuncs.TerminateProcess(NativeFuncs.GetCurrentProcess(), 1);
        }
    }
}
