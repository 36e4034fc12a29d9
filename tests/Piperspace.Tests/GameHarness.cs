using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

// Boots the game the way start/Program.cs does, inside the test process, and drives it by the player loop's commands.
// Errors the game logs are collected instead of ending the process (ErrorHandler is unhooked) and fail the next Run.
public static class GameHarness
{
    /// <summary>
    /// written by record on whatever thread logs, read and emptied by check between commands
    /// </summary>
    static readonly List<string> errors = new();

    public static PiperGame game => PiperMain.p?.game;

    public static World world => game.world;

    public static void Boot()
    {
        // unhooked first so teardown of a previous game logs nowhere, and so a second Boot never
        // hooks record twice
        Application.logMessageReceivedThreaded -= record;
        if (PiperMain.p != null)
        {
            // only a running game has an ErrorHandler to tear down
            ErrorHandler.teardown();
        }
        StandInPlayer.Reset();
        // game stays null until the new boot makes one, so the wait below can't end on the old
        // game
        PiperMain.p = null;
        errors.Clear();
        SceneManager.sceneBuilder = Program.buildScene;
        SceneManager.LoadScene("LoadingScene");
        // loading hooks the game's ErrorHandler again; it is unhooked before record listens, so a
        // logged error fails a Run instead of ending the process
        ErrorHandler.teardown();
        Application.logMessageReceivedThreaded += record;
        runUntil(() => game != null && game.mainMenu != null, "the game to start");
    }

    // level, if given, puts props into the new game's scene before the level import (SystemSync) takes them in
    public static void NewGame(Action level = null)
    {
        Boot();
        // the builder is put back after the game starts, so later scene loads don't build the
        // level again
        SceneManager.sceneBuilder = scene => { level?.Invoke(); Program.buildScene(scene); };
        Run("click newGame");
        runUntil(() => game != null && !game.mainMenuMode && game.playerObject != null, "the new game to start");
        SceneManager.sceneBuilder = Program.buildScene;
    }

    // a prop as a level holds it: made from its prefab; the caller sets its editorOnly_ fields
    public static T levelProp<T>(PropPrototypeId id, float x, float z, float yaw = 0) where T : PropBehaviour
    {
        var prop = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("PropPrefabs/" + id)).GetComponent<T>();
        prop.transform.position = new Vector3(x, 0, z);
        prop.transform.eulerAngles = new Vector3(0, yaw, 0);
        return prop;
    }

    // the level's prop at x, z once the level import has taken it in and its view has spawned
    public static T levelPropAt<T>(float x, float z) where T : PropBehaviour
    {
        T prop = null;
        // the predicate assigns the found prop so it can be returned
        runUntil(() => (prop = liveAt<T>(new Vector3(x, 0, z))) != null, "the level's " + typeof(T).Name);
        return prop;
    }

    public static void Run(params string[] commands)
    {
        foreach (var command in commands)
        {
            StandInPlayer.Execute(command);
            check(command);
        }
    }

    public static void Frames(int n)
    {
        Run("frames " + n);
    }

    /// <summary>
    /// done is checked before every frame, so a condition already met costs no frames; errors are
    /// checked after each frame, so a logged error ends the wait with its message rather than a
    /// timeout
    /// </summary>
    public static void runUntil(Func<bool> done, string what, int maxFrames = 600)
    {
        for (int i = 0; i < maxFrames && !done(); i++)
        {
            StandInPlayer.Frames(1);
            check(what);
        }
        if (!done())
        {
            throw new Exception("timed out waiting for " + what);
        }
    }

    public static string Screen()
    {
        return ScreenDriver.Print();
    }

    // places a prop as the object placer sends it and waits for its view to spawn
    public static T place<T>(PropPrototypeId id, float x, float z, float yaw = 0) where T : PropBehaviour
    {
        var position = new Vector3(x, 0, z);
        game.inputActionManager.add(new PlacePropData { propPrototypeId = id, position = position, eulerRotation = new Vector3(0, yaw, 0) });
        T placed = null;
        runUntil(() => (placed = liveAt<T>(position)) != null, id + " to appear");
        return placed;
    }

    public static T liveAt<T>(Vector3 position) where T : PropBehaviour
    {
        // within 0.1 units, as the square of 0.1 is 0.01
        return game.syncer.propSyncer.liveObjects.Values.OfType<T>().FirstOrDefault(b => (b.transform.position - position).sqrMagnitude < 0.01f);
    }

    // turns the player (mouse movement) so that the crosshair points at target, then lets the ray follow
    public static void aimAt(Vector3 target)
    {
        var player = game.playerObject;
        var d = target - player.characterCamera.transform.position;
        // yaw 0 looks along +z; a target at (1, 0, 1) from the camera gives 45
        float yaw = Mathf.Atan2(d.x, d.z) * Mathf.Rad2Deg;
        float pitch = -Mathf.Atan2(d.y, new Vector2(d.x, d.z).magnitude) * Mathf.Rad2Deg;
        float dx = Mathf.DeltaAngle(player.transform.eulerAngles.y, yaw) / player.lookSensitivity;
        // unlike dx, this is current minus target, so the look command moves the camera's x angle
        // towards pitch; both turn degrees into look units
        float dy = Mathf.DeltaAngle(pitch, player.characterCamera.transform.localEulerAngles.x) / player.lookSensitivity;
        // InvariantCulture writes the decimal point as '.' whatever the machine's locale; the two
        // frames let the ray follow the new aim
        Run(string.Format(CultureInfo.InvariantCulture, "look {0} {1}", dx, dy), "frames 2");
    }

    public static string[] filesIn(string folder) => Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];

    // the files of a folder, to put back as they were after a test that writes there
    public static Dictionary<string, byte[]> snapshot(string folder) => filesIn(folder).ToDictionary(f => f, File.ReadAllBytes);

    public static void restore(string folder, Dictionary<string, byte[]> before)
    {
        // files the test made are deleted, then every earlier file is written back, also one the
        // test deleted
        foreach (var file in filesIn(folder).Where(f => !before.ContainsKey(f)))
        {
            File.Delete(file);
        }
        foreach (var (file, bytes) in before)
        {
            File.WriteAllBytes(file, bytes);
        }
    }

    static void check(string during)
    {
        if (errors.Count > 0)
        {
            var message = string.Join("\n", errors);
            // emptied before throwing, so the next Run doesn't fail on the same errors
            errors.Clear();
            throw new Exception("game logged an error during '" + during + "':\n" + message);
        }
    }

    static void record(string logEntry, string stackTrace, LogType logType)
    {
        // warnings and plain logs don't fail a test
        if (logType == LogType.Exception || logType == LogType.Error || logType == LogType.Assert)
        {
            lock (errors)
            {
                errors.Add(logEntry + "\n" + stackTrace);
            }
        }
    }
}
