/*
 * Keeps one persistent object across scene loads that holds settings, Steam state and the launch
 * choice for the next game session. init runs once: it checks struct sizes and the tick rate,
 * loads settings, starts Steam if allowed, reads the command line, and then either creates a game
 * or runs a tool command and ends the process. Each goTo method sets gameState and a callback,
 * then loads a scene. When that scene's PiperMainMaker wakes it calls sceneAwake, which runs the
 * callback once to build the level chunks and a new PiperGame.
 */
using System;
using System.Linq;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;
using File = System.IO.File;

public class PiperMain : MonoBehaviour
{
    /// <summary>
    /// Set once in init and never cleared; the object survives scene loads.
    /// </summary>
    public static PiperMain p; //singleton

    public string serverAddress = null;
    public int cameraToUse = -1;
    public float replayRate;
    public GameState gameState = GameState.MainMenu;
    public PiperGame game = null;
    public Settings settings = null;
    public string steamPlayerName = null;
    Callback<GameRichPresenceJoinRequested_t> steamJoinRequestedCallbackObject;
    /// <summary>
    /// Set by each goTo method before a scene load and consumed once by sceneAwake.
    /// </summary>
    Action sceneReloadCallback = null;
    string[] mainMenuChunk = new string[] { "LevelChunks/MainMenuRoom" };
    string[] mainWorldChunks = new string[] { "LevelChunks/LifeSupport", "LevelChunks/SpawnArea", "LevelChunks/TutorialRooms" };
    public void init()
    {
        ErrorHandler.setup();
        Debug.Log("PiperMain::init");
        SUtil.ReleaseAssert(p == null, "");
        p = this;
        DontDestroyOnLoad(gameObject);
        doAsserts();
        SystemInit.init();
        settings = new Settings();
        settings.load();
        Application.targetFrameRate = 60;
        serverAddress = "";
        cameraToUse = -1;
        // LoadingScene starts at the main menu; any other scene starts directly as Main.
        gameState = SceneManager.GetActiveScene().name == "LoadingScene" ? GameState.MainMenu : GameState.Main;
        if (!settings.disableSteam)
        {
            SteamManagerStatic.tryInitialize();
        }
        if (SteamManagerStatic.initialized)
        {
            steamJoinRequestedCallbackObject = Callback<GameRichPresenceJoinRequested_t>.Create(steamJoinRequestedCallback);
            var personaName = SteamFriends.GetPersonaName();
            var steamId = SteamUser.GetSteamID();
            steamPlayerName = personaName;
            Debug.Log("Steam name: " + personaName + ", SteamID: " + steamId);
        }
        string command = "run_game";
        string[] args = new string[] { };
        string[] clArgs = Environment.GetCommandLineArgs();
        // Example: "game.exe -- run_tests a b" gives command run_tests, and TakeLast(5 - 1 - 2)
        // keeps "a" and "b". Without a "--" followed by a word the command stays run_game.
        for (int i = 0; i < clArgs.Length; i++)
        {
            if (clArgs[i] == "--" && i + 1 < clArgs.Length)
            {
                command = clArgs[i + 1];
                args = clArgs.TakeLast(clArgs.Length - i - 2).ToArray();
                break;
            }
        }
        if (command == "run_game")
        {
            if (gameState == GameState.MainMenu) {
                createGame(mainMenuChunk);
            } else {
                createGame(new string[] {});
            }
            if (SteamManagerStatic.initialized)
            {
                // A Steam launch line such as "+connect host" goes straight to joining that
                // address, replacing the game just created through a scene reload.
                SteamApps.GetLaunchCommandLine(out var commandLine, 1024*8);
                Debug.Log($"Steam command line: {commandLine}");
                var commandLineParts = commandLine.Split(' ');
                for (int i = 0; i < commandLineParts.Length; i++)
                {
                    if (commandLineParts[i] == "+connect" && i + 1 < commandLineParts.Length)
                    {
                        goToJoinGame(commandLineParts[i+1]);
                        return;
                    }
                }
            }
        }
        else
        {
            // Tool commands still build an empty game, so the world and systems exist before they
            // run.
            createGame(new string[] { });
            if (command == "run_tests")
            {
                Tests.testsMain(args);
            }
            else if (command == "inspect_padding")
            {
                InspectPaddingMain.inspectPaddingMain(args);
            }
            else
            {
                throw new Exception("bad args");
            }
            Debug.Log("EXIT SUCCESS");
            // Exit code 0 is passed once a tool command finishes; an unknown command throws above
            // and does not get here.
            NativeFuncs.TerminateProcess(NativeFuncs.GetCurrentProcess(), 0);
        }
    }
    public void sceneAwake()
    {
        if (sceneReloadCallback != null)
        {
            sceneReloadCallback();
            sceneReloadCallback = null;
        }
    }
    void Update()
    {
        ErrorHandler.update();
    }
    void OnDestroy()
    {
        if (steamJoinRequestedCallbackObject != null)
        {
            steamJoinRequestedCallbackObject.Dispose();
        }
        SteamManagerStatic.tryShutdown();
        ErrorHandler.teardown();
    }
    private void createGame(string[] levelChunks, bool spawnProps = true)
    {
        var holder = new GameObject();
        // Chunks are instantiated under an inactive holder, so they stay inactive while their
        // "Dynamic Objects" are stripped.
        holder.SetActive(false);
        foreach (var levelChunk in levelChunks)
        {
            var prefab = Resources.Load<GameObject>(levelChunk);
            var instance = Instantiate(prefab, holder.transform);
            // Load and join pass false, which drops each chunk's "Dynamic Objects" child.
            if (!spawnProps)
            {
                var dynamicObjs = instance.transform.Find("Dynamic Objects");
                if (dynamicObjs != null)
                {
                    Destroy(dynamicObjs.gameObject);
                }
            }
        }
        // Walks backward because each SetParent removes a child from the holder and shifts later
        // indices. The holder has no parent, so the chunks move to the scene root.
        for (var i = holder.transform.childCount-1;i>=0;--i) 
        {
            holder.transform.GetChild(i).SetParent(holder.transform.parent);
        }
        Destroy(holder);
        var systemHolder = new GameObject("SystemHolder");
        // The session is created only after the chunks are in the scene.
        systemHolder.AddComponent<PiperGame>().init();
    }
    public void goToMainMenu()
    {
        gameState = GameState.MainMenu;
        serverAddress = "";
        cameraToUse = -1;
        // Deferred because the current scene is about to unload; sceneAwake runs it in the new
        // scene.
        sceneReloadCallback = () => {
            createGame(mainMenuChunk);
        };
        SceneManager.LoadScene("LoadingScene");
    }
    public void goToNewGame(string scene = "LoadingScene", string[] chunks = null)
    {
        gameState = GameState.Local;
        serverAddress = "";
        cameraToUse = -1;
        if (chunks == null)
        {
            chunks = mainWorldChunks;
        }
        sceneReloadCallback = () => {
            createGame(chunks);
        };
        SceneManager.LoadScene(scene);
    }
    public void goToLoadGame()
    {
        gameState = GameState.LocalLoad;
        serverAddress = "";
        cameraToUse = -1;
        sceneReloadCallback = () => {
            createGame(mainWorldChunks, false);
        };
        SceneManager.LoadScene("LoadingScene");
    }
    public void goToJoinGame(string serverAddress)
    {
        gameState = GameState.Join;
        this.serverAddress = serverAddress;
        cameraToUse = -1;
        sceneReloadCallback = () => {
            createGame(mainWorldChunks, false);
        };
        SceneManager.LoadScene("LoadingScene");
    }
    /// <summary>
    /// PiperGame.Start reads cameraToUse and replayRate; -1 keeps the default camera.
    /// </summary>
    public void goToReplay(string scene = "LoadingScene", string[] chunks = null, int cameraToUse = -1, float replayRate = 1)
    {
        gameState = GameState.PlayReplay;
        serverAddress = "";
        this.cameraToUse = cameraToUse;
        this.replayRate = replayRate;
        if (chunks == null)
        {
            chunks = mainWorldChunks;
        }
        sceneReloadCallback = () => {
            createGame(chunks);
        };
        SceneManager.LoadScene(scene);
    }
    private void steamJoinRequestedCallback(GameRichPresenceJoinRequested_t data)
    {
        Debug.Log("Connect request: " + data.m_rgchConnect);
        // Steam sends "+connect <address>". Anything else fails the assert, and the prefix is
        // stripped to get the address.
        SUtil.ReleaseAssert(data.m_rgchConnect.StartsWith("+connect "), "");
        goToJoinGame(data.m_rgchConnect.Substring("+connect ".Length));
    }
    private unsafe void doAsserts()
    {
        // The tick rate must match Unity's fixed step within 0.001, tying FixedUpdate to the game
        // tick. The size checks fail at startup if any struct layout changes.
        SUtil.ReleaseAssert(Math.Abs(Constants.TICKS_PER_SECOND - 1.0f/Time.fixedDeltaTime) < 0.001f, "");
        SUtil.ReleaseAssertEqual(sizeof(PlayerData), 104);
        SUtil.ReleaseAssertEqual(sizeof(BasicPlayerData), 40);
        SUtil.ReleaseAssertEqual(sizeof(ClientToServerPacket), 1328);
        SUtil.ReleaseAssertEqual(sizeof(InputAction), 80);
        SUtil.ReleaseAssert(true,"");
    }
}
