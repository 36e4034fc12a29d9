using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

// Boots the game the way start/Program.cs does, inside the test process, and drives it by the player loop's commands.
// Errors the game logs are collected instead of ending the process (ErrorHandler is unhooked) and fail the next Run.
public static class GameHarness
{
    static readonly List<string> errors = new();

    public static PiperGame game => PiperMain.p?.game;

    public static void Boot()
    {
        Application.logMessageReceivedThreaded -= record;
        if (PiperMain.p != null)
        {
            ErrorHandler.teardown();
        }
        StandInPlayer.Reset();
        PiperMain.p = null;
        errors.Clear();
        SceneManager.sceneBuilder = Program.buildScene;
        SceneManager.LoadScene("LoadingScene");
        ErrorHandler.teardown();
        Application.logMessageReceivedThreaded += record;
        runUntil(() => game != null && game.mainMenu != null, "the game to start");
    }

    public static void NewGame()
    {
        Boot();
        Run("click newGame");
        runUntil(() => game != null && !game.mainMenuMode && game.playerObject != null, "the new game to start");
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

    static void check(string during)
    {
        if (errors.Count > 0)
        {
            var message = string.Join("\n", errors);
            errors.Clear();
            throw new Exception("game logged an error during '" + during + "':\n" + message);
        }
    }

    static void record(string logEntry, string stackTrace, LogType logType)
    {
        if (logType == LogType.Exception || logType == LogType.Error || logType == LogType.Assert)
        {
            lock (errors)
            {
                errors.Add(logEntry + "\n" + stackTrace);
            }
        }
    }
}
