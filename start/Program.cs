using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

// The host's part: builds in code the scenes the game loads (their objects, as the editor would have placed them) and
// runs the stand-in player loop on the input commands read from the file named on the command line, or standard input.
// Words after "--" are the game's own command (run_tests, inspect_padding), read by PiperMain.
public static class Program
{
    public static void Main(string[] args)
    {
        SceneManager.sceneBuilder = buildScene;
        string inputFile = args.TakeWhile(a => a != "--").FirstOrDefault();
        using TextReader input = inputFile != null ? File.OpenText(inputFile) : Console.In;
        StandInPlayer.Run("LoadingScene", input);
    }

    // LoadingScene, PlayScene and AnimationTestScene hold the same objects; their content comes from the level chunks
    // that PiperMain instantiates (none in AnimationTestScene).
    public static void buildScene(string sceneName)
    {
        var respawn = new GameObject("Respawn").AddComponent<RespawnTransform>();

        var ui = new GameObject("UI");
        var document = ui.AddComponent<UIDocument>();
        ui.AddComponent<ScreenUIHolder>();
        var hud = ui.AddComponent<GameHud>();
        hud.styleSheet = Resources.Load<StyleSheet>("UI/Hud");
        hud.leftClickIcon = Resources.Load<Sprite>("Sprites/icon-lmb");
        hud.rightClickIcon = Resources.Load<Sprite>("Sprites/icon-rmb");
        var menuStyle = Resources.Load<StyleSheet>("UI/Menu");
        ui.AddComponent<MainMenu>().styleSheet = menuStyle;
        ui.AddComponent<EscapeMenu>().styleSheet = menuStyle;
        ui.AddComponent<DebugMenu>().styleSheet = menuStyle;

        var player = new GameObject("Player");
        player.transform.position = respawn.transform.position;
        var cameraObject = new GameObject("PlayerCamera");
        cameraObject.transform.SetParent(player.transform, false);
        cameraObject.transform.localPosition = new Vector3(0, 1.7f, 0);
        var camera = cameraObject.AddComponent<Camera>();
        cameraObject.tag = "MainCamera";
        cameraObject.AddComponent<PipeVision>().enabled = false;
        player.AddComponent<FirstPersonController>().characterCamera = camera;

        var marker = new GameObject("PlacementMarker").transform;
        var pipeTool = player.AddComponent<PipeInteraction>();
        pipeTool.mainCamera = camera;
        pipeTool.pipeHologramPrefab = Resources.Load<GameObject>("PipeHologram");
        pipeTool.goodPlacement = Resources.Load<Material>("Materials/HologramGood");
        pipeTool.badPlacement = Resources.Load<Material>("Materials/HologramBad");
        pipeTool.placementMarker = marker;
        var platformTool = player.AddComponent<PlatformInteraction>();
        platformTool.interactorTransform = cameraObject.transform;
        var finger = player.AddComponent<FingerInteraction>();
        var objectPlacer = player.AddComponent<ObjectPlacerInteraction>();
        var superTool = player.AddComponent<SuperTool>();
        superTool.controlledModes = new InteractionMode[] { finger, pipeTool, platformTool, objectPlacer };
        var selector = new GameObject("InteractionModeSelector").AddComponent<InteractionModeSelector>();
        selector.uiRoot = document;
        // the tool bar (keys 1..): the tools of the toolbar first, then the super tool's own modes
        selector.allModes = new() { superTool, pipeTool, platformTool, player.AddComponent<DisintegrateInteraction>(),
            player.AddComponent<PipeVisionInteractionMode>(), player.AddComponent<PipePaintTool>(), finger, objectPlacer };
        finger.visibleOnToolbar = false;
        objectPlacer.visibleOnToolbar = false;
        foreach (var mode in selector.allModes)
        {
            mode.toolbarSprite = Resources.Load<Sprite>("Sprites/" + mode.uiID);
            mode.enabled = false;
        }

        new GameObject("LocationChangeTracker").AddComponent<LocationChangeTracker>();

        new GameObject("CameraSwitcher").AddComponent<CameraSwitcherPiperspace>();
        for (int i = 0; i < 5; i++)
        {
            float angle = i * 72 * Mathf.Deg2Rad;
            var cutsceneObject = new GameObject("CutsceneCamera" + i);
            cutsceneObject.transform.position = new Vector3(12 * Mathf.Cos(angle), 4, 12 * Mathf.Sin(angle));
            cutsceneObject.transform.rotation = Quaternion.LookRotation(-cutsceneObject.transform.position);
            cutsceneObject.AddComponent<Camera>().enabled = false;
            cutsceneObject.AddComponent<CutsceneCamera>().index = i;
            cutsceneObject.AddComponent<PipeVision>().enabled = false;
            cutsceneObject.AddComponent<CutscenePipeVisionController>();
            var tweenTarget = new GameObject("CutsceneCameraTarget" + i).transform;
            tweenTarget.position = cutsceneObject.transform.position * 0.5f + Vector3.up * 2;
            tweenTarget.rotation = cutsceneObject.transform.rotation;
            cutsceneObject.AddComponent<SinglePointOTT>().copyFrom = tweenTarget;
        }

        // last: its Awake starts the game (PiperMain.init or the pending scene change) on the objects above
        new GameObject("PiperMainMaker").AddComponent<PiperMainMaker>();
    }
}
