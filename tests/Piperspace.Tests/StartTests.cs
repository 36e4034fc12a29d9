/*
 * Checks game startup, the main and escape menus, the debug menu, settings, saves, autosaves and
 * replays. The command-line tests launch the game as a separate dotnet process through runGame and
 * check only its console text and exit code. The other tests boot the game in this process through
 * GameHarness, drive it with scripted commands such as "key", "click", "hold" and "frames", and
 * then inspect PiperMain.p, the world, scene names and the screen text. Tests that write to the
 * profile, save or replay folder snapshot that folder first and restore it in finally, so the
 * folder is put back even when an assertion fails. After each boot, load or scene change, the
 * tests re-read GameHarness.game and PiperMain.p rather than keeping older references.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    // the game as its own process: dotnet Piperspace.dll -- <command>
    static (int exitCode, string output) runGame(params string[] command)
    {
        // The game assembly is found through PiperMain's type, so the child process runs the build
        // these tests are compiled against; the working directory is that build folder, so paths
        // the game resolves against the current directory point there.
        var dll = typeof(PiperMain).Assembly.Location;
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = Path.GetDirectoryName(dll), RedirectStandardInput = true,
            RedirectStandardOutput = true, RedirectStandardError = true };
        // Each word is added as its own argument, so no quoting is needed; the game receives "--"
        // ahead of the command words.
        info.ArgumentList.Add(dll);
        info.ArgumentList.Add("--");
        foreach (var word in command)
        {
            info.ArgumentList.Add(word);
        }
        using var process = Process.Start(info);
        // Standard input is closed at once, so a game that reads the console sees end of input
        // instead of waiting for typing that never comes.
        process.StandardInput.Close();
        // Standard error is drained asynchronously while standard output is read to the end;
        // reading both synchronously could deadlock if the child filled the error pipe while the
        // test was blocked on output.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        // The wait is capped at 120000 ms (two minutes), so a game that never exits fails the test
        // instead of hanging the run.
        Assert.True(process.WaitForExit(120000));
        // Output and error are joined, so assertions find a message whichever stream it was
        // written to.
        return (process.ExitCode, output + error.Result);
    }

    [Fact]
    public void A1_StartShowsMainMenu()
    {
        GameHarness.Boot();
        var game = GameHarness.game;
        // The main menu is a room object in the loading scene, not a scene of its own; "(Clone)"
        // is the name Unity gives an instantiated prefab.
        Assert.Equal("LoadingScene", SceneManager.GetActiveScene().name);
        Assert.Equal(GameState.MainMenu, PiperMain.p.gameState);
        Assert.True(game.mainMenuMode);
        Assert.NotNull(PiperMain.p.settings);
        Assert.NotNull(PropPrototypes.instance);
        Assert.NotNull(GameObject.Find("MainMenuRoom(Clone)"));
        // In the screen text, named elements appear as "#name", so Contains checks that each menu
        // button is present.
        var screen = GameHarness.Screen();
        foreach (var button in new[] { "newGame", "demoScene", "load", "join", "ip" })
        {
            Assert.Contains("#" + button, screen);
        }
        // Save is offered only once a game is running; B2 clicks it from the escape menu.
        Assert.DoesNotContain("#save", screen);
    }

    [Fact]
    public void A2_RunTestsPassesAndExitsZero()
    {
        var (exitCode, output) = runGame("run_tests");
        // Both the success line and exit code 0 are required, so a suite that prints success but
        // exits badly still fails.
        Assert.Contains("all tests passed successfully!", output);
        Assert.Contains("EXIT SUCCESS", output);
        Assert.Equal(0, exitCode);
    }

    [Fact]
    public void A3_InspectPaddingPrintsLayouts()
    {
        var (exitCode, output) = runGame("inspect_padding");
        // The reported struct sizes are pinned, so any change to the fields of these three types
        // changes these numbers and fails the test.
        Assert.Contains("InputAction: size 80", output);
        Assert.Contains("PlayerData: size 104", output);
        Assert.Contains("ClientToServerPacket: size 1328", output);
        Assert.Contains("padding total:", output);
        Assert.Equal(0, exitCode);
        // With a type name after the command, only that type is reported, so the PlayerData line
        // must be absent.
        Assert.DoesNotContain("PlayerData: size", runGame("inspect_padding", "InputAction").output);
    }

    [Fact]
    public void A4_UnknownCommandIsFatal()
    {
        var (exitCode, output) = runGame("no_such_command");
        // An unknown command must print its error text, skip the success line and exit with code
        // 1.
        Assert.Contains("bad args", output);
        Assert.Contains("FATAL ERRROR", output);
        Assert.DoesNotContain("EXIT SUCCESS", output);
        Assert.Equal(1, exitCode);
    }

    [Fact]
    public void A5_SettingsPersistBetweenRuns()
    {
        // The snapshot is taken before settings.txt is deleted, so the finally block can bring
        // back the user's real settings.
        var profile = GameHarness.snapshot(Constants.profileFolder);
        try
        {
            // Without the file, Boot starts from defaults, which must still produce a non-empty
            // player id.
            File.Delete(Path.Join(Constants.profileFolder, "settings.txt"));
            GameHarness.Boot();
            var settings = PiperMain.p.settings;
            var id = settings.playerId;
            Assert.NotEqual(NetUid.Empty, id);
            settings.playerName = "Tester";
            settings.lastServerAddress = "steamNetIp://127.0.0.1:27015";
            settings.disableSteam = true;
            settings.save();

            // The second Boot must read the saved values back: the same id, name and flag, the
            // game's own player name, and the address shown in the menu text.
            GameHarness.Boot();
            settings = PiperMain.p.settings;
            Assert.Equal(id, settings.playerId);
            Assert.Equal("Tester", settings.playerName);
            Assert.True(settings.disableSteam);
            Assert.Equal("Tester", GameHarness.game.playerName);
            Assert.Contains("steamNetIp://127.0.0.1:27015", GameHarness.Screen());
        }
        finally
        {
            GameHarness.restore(Constants.profileFolder, profile);
        }
    }

    [Fact]
    public void B1_MainMenuNewGameAndDemoScene()
    {
        // NewGame leaves the menu for a local single-player game: the spawn area replaces the menu
        // room, and the toolbar replaces the menu buttons.
        GameHarness.NewGame();
        var game = GameHarness.game;
        Assert.Equal(GameState.Local, PiperMain.p.gameState);
        Assert.True(game.IsSinglePlayer());
        Assert.NotNull(GameObject.Find("SpawnArea(Clone)"));
        Assert.Null(GameObject.Find("MainMenuRoom(Clone)"));
        var screen = GameHarness.Screen();
        Assert.Contains("#mode-toolbar", screen);
        Assert.DoesNotContain("#newGame", screen);

        GameHarness.Boot();
        GameHarness.Run("click demoScene");
        // runUntil polls until the condition holds; the ?. covers the frames in which the game is
        // still being replaced, and the text names what was awaited.
        GameHarness.runUntil(() => GameHarness.game?.playerObject != null, "the demo scene");
        Assert.Equal("AnimationTestScene", SceneManager.GetActiveScene().name);
        // The demo scene is a different Unity scene and has no spawn area.
        Assert.Null(GameObject.Find("SpawnArea(Clone)"));

        GameHarness.Boot();
        int frame = Time.frameCount;
        GameHarness.Run("click quit", "frames 1");
        // After quit, the single requested frame does not advance Time.frameCount, so no further
        // frame runs once quit is clicked.
        Assert.Equal(frame, Time.frameCount);
    }

    [Fact]
    public void B2_EscapeMenu()
    {
        var saves = GameHarness.snapshot(Constants.saveGameFolder);
        try
        {
            GameHarness.NewGame();
            var game = GameHarness.game;
            // The respawn point is read before the player walks away for 30 frames, so the later
            // equality proves that unstuck teleported the player back to it.
            var respawn = UnityEngine.Object.FindFirstObjectByType<RespawnTransform>().transform.position;
            GameHarness.Run("hold W 30");
            Assert.NotEqual(respawn, game.playerObject.transform.position);

            GameHarness.Run("key Escape", "frames 1");
            Assert.Contains("Singleplayer", GameHarness.Screen());
            GameHarness.Run("click unstuck", "frames 1");
            Assert.Equal(respawn, game.playerObject.transform.position);

            // Save is given two frames to write save.bin.
            GameHarness.Run("click save", "frames 2");
            Assert.True(File.Exists(Path.Join(Constants.saveGameFolder, "save.bin")));

            // Host and stop hosting must switch the same game into multiplayer hosting and back to
            // single player.
            GameHarness.Run("click host", "frames 2");
            Assert.True(game.IsHostingMP());
            Assert.Contains("Hosting server", GameHarness.Screen());
            GameHarness.Run("click stophosting", "frames 2");
            Assert.True(game.IsSinglePlayer());

            GameHarness.Run("click quitToMenu");
            // Quitting to the menu replaces the game, so the check reads GameHarness.game again
            // instead of using the older reference.
            GameHarness.runUntil(() => GameHarness.game?.mainMenu != null, "the main menu");
            Assert.True(GameHarness.game.mainMenuMode);
        }
        finally
        {
            GameHarness.restore(Constants.saveGameFolder, saves);
        }
    }

    [Fact]
    public void B3_DebugMenu()
    {
        GameHarness.NewGame();
        var game = GameHarness.game;
        var world = game.world;
        GameHarness.Run("key F1", "frames 1");
        Assert.Contains("Noclip: OFF", GameHarness.Screen());

        // Life support is set to 5 first, so a value above 2591000 afterwards can only come from
        // the resetAir click.
        world.data.goalData.lifeSupportPointsRemaining = 5;
        // All six debug buttons are clicked in one Run call, and their effects are checked
        // together after one frame.
        GameHarness.Run("click give_items", "click noclip", "click resetAir", "click unlockTechs", "click toggleUi",
            "click finishSubstrateButton", "frames 1");
        Assert.Equal(9999, world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium));
        Assert.True(game.playerObject.noclip);
        Assert.True(world.data.goalData.lifeSupportPointsRemaining > 2591000);
        Assert.True(world.data.goalData.debugTechCheat);
        Assert.False(game.hud.visible);
        // finishSubstrateButton sets the research points produced to exactly 6000.
        Assert.Equal(6000f, world.data.goalData.researchPointsProduced);

        var tick = world.data.currentTick;
        GameHarness.Run("click setTenExRate", "frames 3");
        // At the tenfold rate, three frames advance 30 ticks, which is ten per frame.
        Assert.Equal(tick + 30, world.data.currentTick);

        GameHarness.Run("click placeAether", "frames 1");
        var placer = UnityEngine.Object.FindFirstObjectByType<ObjectPlacerInteraction>();
        // placeAether switches the object placer on with the single source selected to place.
        Assert.Equal(PropPrototypeId.SourceSingle, placer.currentlyPlacing);
        Assert.True(placer.enabled);
    }

    [Fact]
    public void B4_AutosaveRotatesEveryThreeMinutes()
    {
        var saves = GameHarness.snapshot(Constants.saveGameFolder);
        try
        {
            GameHarness.NewGame();
            var game = GameHarness.game;
            // lastAutosaveTimeMs is private, so it is reached through reflection to fake elapsed
            // time without waiting.
            var lastAutosave = typeof(PiperGame).GetField("lastAutosaveTimeMs", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // Six rounds against five slots: slot % 5 maps rounds 0 to 4 to autosave0 through
            // autosave4, and round 5 back to autosave0.bin, so the test shows the rotation
            // wrapping.
            for (int slot = 0; slot < 6; slot++)
            {
                GameHarness.Frames(1);
                var path = Path.Join(Constants.saveGameFolder, $"autosave{slot % 5}.bin");
                // The slot's file is deleted first, so its presence after the next frame proves
                // that this autosave wrote it.
                if (File.Exists(path)) File.Delete(path);
                // three minutes of play have passed since the last autosave
                lastAutosave.SetValue(game, (long)lastAutosave.GetValue(game) - 180001);
                GameHarness.Frames(1);
                Assert.True(File.Exists(path));
            }
        }
        finally
        {
            GameHarness.restore(Constants.saveGameFolder, saves);
        }
    }

    // the props (kind and place) and the pipe connections of a world
    static unsafe string layout(World world)
    {
        var text = new System.Text.StringBuilder();
        // Only allocated slab slots count, since a slot whose allocated flag is off holds no live
        // prop.
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            var prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated)
            {
                // Props are listed in slot order, so two worlds compare equal only if loading
                // keeps each prop in the same slot with the same kind and position.
                text.AppendLine($"{prop->prototypeId} {(Vector3)prop->position}");
            }
        }
        int connected = 0;
        for (int i = 0; i < world.connectionPoints.slabs.size; i++)
        {
            var point = world.connectionPoints.slabs.get(i);
            // A point counts as connected when its slot is allocated and connectedTo is set, so a
            // single pipe can add two to the total.
            connected += point->slabHeader.allocated && point->connectedTo != null ? 1 : 0;
        }
        return text + "connected points: " + connected;
    }

    [Fact]
    public unsafe void B5_SaveThenLoadRestoresTheGame()
    {
        var saves = GameHarness.snapshot(Constants.saveGameFolder);
        try
        {
            GameHarness.NewGame();
            // The debug menu is opened to give items and unlock techs, then closed, and the player
            // walks 20 frames, so the saved position is not the spawn point.
            GameHarness.Run("key F1", "frames 1", "click give_items", "click unlockTechs", "key F1", "hold W 20", "frames 5");
            var game = GameHarness.game;
            // a source with a pipe from its output to a new pipe sphere, as the object placer and the pipe tool send them
            game.inputActionManager.add(new PlacePropData { propPrototypeId = PropPrototypeId.SourceSingle, position = new Vector3(3, 0, 3) });
            GameHarness.Frames(1);
            var props = game.world.props.slabs;
            // Single requires exactly one allocated single source; zero or several fail the test
            // here.
            var source = Enumerable.Range(0, props.size).Single(i => props.get(i)->slabHeader.allocated && props.get(i)->prototypeId == PropPrototypeId.SourceSingle);
            // The pipe runs from connection point 0 of node 0 of the source to a free point 3 m
            // further along z.
            game.inputActionManager.addPipe(game.world.get(game.world.get(props.get(source)->getNode(0))->getConnectionPoint(0)), new Vector3(3, 0, 6));
            GameHarness.Frames(1);
            var position = game.playerObject.transform.position;
            GameHarness.Run("key Escape", "frames 1", "click save", "frames 1");
            // The save file is parsed into a separate World, giving reference values that do not
            // depend on the game that is about to be replaced.
            var saved = new World();
            saved.load(File.ReadAllBytes(Path.Join(Constants.saveGameFolder, "save.bin")));
            var tick = saved.data.currentTick;

            GameHarness.Run("click quitToMenu");
            GameHarness.runUntil(() => GameHarness.game?.mainMenu != null, "the main menu");
            GameHarness.Run("click load");
            GameHarness.runUntil(() => GameHarness.game?.world.data.currentTick >= tick, "the save to load");
            var world = GameHarness.game.world;
            // The first time the loaded world is seen, it has already run one tick past the saved
            // tick.
            Assert.Equal(tick + 1, world.data.currentTick);
            // More than 9000 Obtainium confirms that give_items reached the file, after the pipe
            // cost was paid.
            Assert.True(saved.data.inventory.getCount(InventoryItemPrototypeId.Obtainium) > 9000);
            Assert.Equal(saved.data.inventory.getCount(InventoryItemPrototypeId.Obtainium), world.data.inventory.getCount(InventoryItemPrototypeId.Obtainium));
            Assert.True(world.data.goalData.debugTechCheat);
            // The player must come back within 1 mm of the saved position.
            Assert.True((position - GameHarness.game.playerObject.transform.position).magnitude < 0.001f);
            Assert.Equal(layout(saved), layout(world));
        }
        finally
        {
            GameHarness.restore(Constants.saveGameFolder, saves);
        }
    }

    [Fact]
    public void F3_RecordAndPlayReplay()
    {
        var replays = GameHarness.snapshot(Constants.replaysFolder);
        try
        {
            GameHarness.NewGame();
            // Recording is toggled from the debug menu, whose text must then show it as on.
            GameHarness.Run("key F1", "frames 1", "click toggleRecordReplay", "frames 1");
            Assert.True(GameHarness.game.isRecordingReplay());
            Assert.Contains("Record Replay: ON", GameHarness.Screen());
            GameHarness.Run("key F1", "hold W 30");
            var recordedPosition = GameHarness.game.playerObject.transform.position;
            GameHarness.Run("key F1", "frames 1", "click toggleRecordReplay", "frames 1");
            // The new replay is the only file in the folder that was not in the snapshot; Single
            // fails if none or several were written.
            var file = GameHarness.filesIn(Constants.replaysFolder).Except(replays.Keys).Single();
            // The replay list shows each file as an element named after its file name.
            Assert.Contains("#" + Path.GetFileName(file), GameHarness.Screen());

            GameHarness.Run("click playReplayButton");
            GameHarness.runUntil(() => GameHarness.game?.playerObject != null, "the replay to start");
            var game = GameHarness.game;
            Assert.Equal(GameState.PlayReplay, PiperMain.p.gameState);
            // During playback the local player is the spectator, while player 0 in the world is
            // the recorded player.
            Assert.Equal(Constants.spectatorGuid, game.playerId);
            // Forty frames is more than the 30 frames of walking that were recorded, so playback
            // reaches the recorded position, which is checked to within 1 mm.
            GameHarness.Frames(40);
            var player = game.world.data.players.get(0);
            Assert.Equal(PiperMain.p.settings.playerId, player.id);
            Assert.True(((Vector3)player.position - recordedPosition).magnitude < 0.001f);

            // from the replay list: the demo scene, cutscene camera 2, double speed
            GameHarness.Run("key F1", "frames 1", "type speed 2", $"click {Path.GetFileName(file)}-2");
            GameHarness.runUntil(() => GameHarness.game?.playerObject != null, "the replay in the demo scene");
            game = GameHarness.game;
            Assert.Equal("AnimationTestScene", SceneManager.GetActiveScene().name);
            Assert.Equal(2f, ((SingleplayerNetworkManager)game.networkManager).updateRate);
            Assert.False(game.hud.visible);
            // Exactly one cutscene camera must have index 2; it must be enabled and within 0.5 of
            // the replayed player.
            var camera = UnityEngine.Object.FindObjectsByType<CutsceneCamera>(FindObjectsSortMode.None).Single(c => c.index == 2);
            Assert.True(camera.GetComponent<Camera>().enabled);
            Assert.True((camera.transform.position - game.playerObject.transform.position).magnitude < 0.5f);
        }
        finally
        {
            GameHarness.restore(Constants.replaysFolder, replays);
        }
    }
}
