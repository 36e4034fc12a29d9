/*
 * Runs one game session: it owns the world, the active network manager, input, audio and the
 * scene's UI objects. PiperMain creates it and calls init, which builds the world and starts in
 * singleplayer. Unity's Start then sets up the scene UI and turns the launch state into a queued
 * connect, load or replay. Requests from other code only set flags, and FixedUpdate carries them
 * out at the top of the next fixed step, then advances input, networking, sync, UI and audio in a
 * fixed order and autosaves every three minutes into five rotating slots.
 */
using System;
using UnityEngine;
using System.Diagnostics;
using DataBuffer = System.Collections.Generic.List<byte>;
using System.IO;
using System.Linq;
using Steamworks;
using Debug = UnityEngine.Debug;

public class PiperGame : MonoBehaviour
{
    public World world;
    public NetUid playerId { get {
        // During a replay init sets a spectator id here; otherwise the id from settings is used.
        return overridePlayerId ?? PiperMain.p.settings.playerId;
    } }
    public string playerName { get {
        if (!string.IsNullOrEmpty(PiperMain.p.steamPlayerName))
        {
            return PiperMain.p.steamPlayerName;
        } else if (!string.IsNullOrEmpty(PiperMain.p.settings.playerName))
        {
            return PiperMain.p.settings.playerName;
        } else
        {
            // The last fallback numbers players from 1 by their slot in the world; with no world
            // it yields "Player 1".
            return "Player " + ((world?.data.players.indexOf(playerId) ?? 0) + 1);
        }
    } }
    private bool autoSaveOnThisScene = true;
    public SystemSync syncer;
    public bool mainMenuMode = false;
    public void startRecordingReplay()
    {
        // Recording is refused while connected as a client.
        SUtil.ReleaseAssert(!(networkManager is Client), "");
        replayRecorder = new ReplayRecorder(PiperMain.p.game.world);
    }
    public void stopRecordingReplay()
    {
        // Must follow startRecordingReplay; with no recorder this call throws.
        replayRecorder!.Dispose();
        replayRecorder = null;
    }
    public bool isRecordingReplay()
    {
        return (replayRecorder != null);
    }
    public NetworkManager networkManager;
    public InputActionManager inputActionManager;
    [HideInInspector]
    public GameObject freeListObject, liveListObject;
    [HideInInspector]
    public FirstPersonController playerObject;
    [HideInInspector]
    public InteractionModeSelector interactionModeSelector;
    [HideInInspector]
    public GameHud hud;
    [NonSerialized]
    public DebugMenu debugMenu;
    [NonSerialized]
    public MainMenu mainMenu;
    [NonSerialized]
    public EscapeMenu escapeMenu;
    [HideInInspector]
    public MusicManager musicManager;
    [HideInInspector]
    public SoundEffectManager soundEffectManager;
    private NetUid? overridePlayerId = null;
    /// <summary>
    /// Counts play time for autosave. It is only started outside the main menu, so menu sessions
    /// never reach the autosave threshold.
    /// </summary>
    Stopwatch autosaveStopwatch = new Stopwatch();
    private long lastAutosaveTimeMs = 0;
    /// <summary>
    /// Cycles 0 to 4, so autosave0.bin to autosave4.bin are overwritten in turn.
    /// </summary>
    private int autosaveSlot = 0;
    public ReplayRecorder? replayRecorder = null;
    public void init()
    {
        Debug.Log("PiperGame::init");
        // Only one session may exist at a time. OnDestroy clears the slot so the next scene's
        // session passes this check.
        SUtil.ReleaseAssert(PiperMain.p.game == null, "");
        PiperMain.p.game = this;
        mainMenuMode = PiperMain.p.gameState == GameState.MainMenu;
        if (PiperMain.p.gameState == GameState.PlayReplay)
        {
            overridePlayerId = Constants.spectatorGuid;
        }   
        Debug.Log("player name: " + playerName + ", player id: " + playerId);
        freeListObject = new GameObject();
        freeListObject.name = "FreeList";
        liveListObject = new GameObject();
        liveListObject.name = "LiveList";
        musicManager = new MusicManager();
        soundEffectManager = new SoundEffectManager();
        world = new World();
        inputActionManager = new InputActionManager();
        // Every session starts in singleplayer; hosting, joining and replays later replace or use
        // this manager.
        networkManager = new SingleplayerNetworkManager();
        syncer = new SystemSync(world);
        syncer.movePropsFromSceneToSystem(world);
        if (!mainMenuMode)
        {
            autosaveStopwatch.Start();
        }
        autoSaveOnThisScene = (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "PlayScene" || UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == "LoadingScene");
    }
    void Start()
    {
        // Start runs after init, which is called straight after AddComponent, so the world and
        // managers already exist here. Each lookup asserts that the scene contains the object.
        playerObject = FindFirstObjectByType<FirstPersonController>();
        SUtil.ReleaseAssert(playerObject != null, "");
        playerObject.Setup();
        interactionModeSelector = FindFirstObjectByType<InteractionModeSelector>();
        SUtil.ReleaseAssert(interactionModeSelector != null, "");
        if (!mainMenuMode) {
            interactionModeSelector.setupUi();
        }
        hud = FindFirstObjectByType<GameHud>();
        SUtil.ReleaseAssert(hud != null, "");
        hud.Setup(mainMenuMode);
        debugMenu = FindFirstObjectByType<DebugMenu>();
        SUtil.ReleaseAssert(debugMenu != null, "");
        debugMenu.Setup();
        mainMenu = FindFirstObjectByType<MainMenu>();
        SUtil.ReleaseAssert(mainMenu != null, "");
        mainMenu.Setup();
        escapeMenu = FindFirstObjectByType<EscapeMenu>();
        SUtil.ReleaseAssert(escapeMenu != null, "");
        escapeMenu.Setup();
        if (mainMenuMode)
        {
            mainMenu.SetMenuState(true);
        }
        // The launch state becomes a deferred action, so the connect or load runs in FixedUpdate
        // and not in Start.
        if (PiperMain.p.gameState == GameState.Join && PiperMain.p.serverAddress != "")
        {
            ConnectToAddressDeferred(PiperMain.p.serverAddress);
        }
        else if (PiperMain.p.gameState == GameState.LocalLoad)
        {
            LoadGameDeferred();
        }
        else if (PiperMain.p.gameState == GameState.PlayReplay)
        {
            loadReplayQueued = true;
        }
        CameraSwitcherPiperspace switcher = FindFirstObjectByType<CameraSwitcherPiperspace>();
        int cameraToUse = PiperMain.p.cameraToUse;
        if (switcher != null)
        {
            switcher.Init();
            // A camera index above -1 comes from goToReplay. It toggles the HUD and sets the
            // replay rate, and the cast assumes the manager is still the singleplayer one from
            // init.
            if (cameraToUse > -1)
            {
                switcher.SetCamera(cameraToUse);
                hud.toggleHud();
                ((SingleplayerNetworkManager)PiperMain.p.game.networkManager).updateRate = PiperMain.p.replayRate;
            }
        }
    }
    void OnDestroy()
    {
        networkManager?.Dispose();
        replayRecorder?.Dispose();
        replayRecorder = null;
        // Clearing this lets a later init pass its single-session assert.
        PiperMain.p.game = null;
    }
    bool saveGameQueued = false;
    bool loadGameQueued = false;
    bool loadReplayQueued = false;
    bool hostGameQueued = false;
    bool goSingleplayerQueued = false;
    string connectGameAddressQueued = null;
    void FixedUpdate()
    {
        // Queued actions run before the rest of the step in this order: save, load, replay, host,
        // singleplayer, connect. Each flag is cleared after its call.
        if (saveGameQueued)
        {
            SaveGame();
            saveGameQueued = false;
        }
        if (loadGameQueued)
        {
            LoadGame();
            loadGameQueued = false;
        }
        if (loadReplayQueued)
        {
            LoadReplay();
            loadReplayQueued = false;
        }
        if (hostGameQueued)
        {
            StartHosting();
            hostGameQueued = false;
        }
        if (goSingleplayerQueued)
        {
            GoSingleplayer();
            goSingleplayerQueued = false;
        }
        if (!string.IsNullOrEmpty(connectGameAddressQueued))
        {
            ConnectToAddress(connectGameAddressQueued);
            connectGameAddressQueued = null;
        }
        InputFixed.update();
        if (SteamManagerStatic.initialized)
        {
            // Steam callbacks, including the join request handled by PiperMain, are dispatched
            // here once per fixed step.
            SteamAPI.RunCallbacks();
        }
        // The network update runs before the menus, syncer.sync and the HUD, so they all work on
        // the world as this update leaves it.
        networkManager.update(world, inputActionManager);
        if (!mainMenuMode) {
            debugMenu.doUpdate();
        }
        if (!mainMenuMode) {
            escapeMenu.doUpdate();
        }
        if (mainMenuMode) {
            mainMenu.doUpdate();
        }
        syncer.sync();
        if (!mainMenuMode) {
            playerObject.updateRaycast();
        }
        if (!mainMenuMode) {
            interactionModeSelector.doUpdate();
        }
        if (!mainMenuMode) {
            hud.doUpdate();
        }
        musicManager.doUpdate();
        soundEffectManager.doUpdate();
        // 60000*3 = 180000 ms, three minutes since the last autosave or load.
        if (autoSaveOnThisScene && autosaveStopwatch.ElapsedMilliseconds - lastAutosaveTimeMs > 60000*3)
        {
            var filename = Path.Join(Constants.saveGameFolder, $"autosave{autosaveSlot}.bin");
            Debug.Log($"Autosaving to {filename}");
            Directory.CreateDirectory(Constants.saveGameFolder);
            File.WriteAllBytes(filename, world.save());
            lastAutosaveTimeMs = autosaveStopwatch.ElapsedMilliseconds;
            // Example: after autosave4.bin the slot wraps to 0, so at most five autosave files
            // exist.
            autosaveSlot = (autosaveSlot + 1) % 5;
        }
    }
    public void ConnectToAddressDeferred(string addr)
    {
        connectGameAddressQueued = addr;
    }
    private void ConnectToAddress(string addr)
    {
        // The address is stored in settings first, and the old manager is disposed before the
        // client replaces it.
        PiperMain.p.settings.lastServerAddress = addr;
        PiperMain.p.settings.save();
        world.resetSyncerOnNextLoad = true;
        networkManager?.Dispose();
        networkManager = new Client(addr);
    }
    public void GoSingleplayerDeferred() {
        goSingleplayerQueued = true;
    }
    private void GoSingleplayer() {
        networkManager?.Dispose();
        networkManager = new SingleplayerNetworkManager();
    }
    public void StartHostingDeferred()
    {
        hostGameQueued = true;
    }
    private void StartHosting()
    {
        networkManager?.Dispose();
        // default means no listen flags; Steam P2P is added only when Steam has started.
        Server.ListenMode listenMode = default;
        if (SteamManagerStatic.initialized)
        {
            listenMode |= Server.ListenMode.SteamNetworkingP2P;
        }
        networkManager = new Server(listenMode);
    }
    public void LoadGameDeferred()
    {
        loadGameQueued = true;
    }
    private void LoadGame()
    {
        string? latestSavePath = null;
        try {
            // Picks the newest file by write time in the save folder, which may be save.bin or any
            // autosave. A missing or empty folder throws, the exception is swallowed and the path
            // stays null.
            latestSavePath = new DirectoryInfo(Constants.saveGameFolder).GetFiles().OrderByDescending(info => info.LastWriteTime).First().FullName;
        } catch (Exception)
        {
        }
        if (latestSavePath != null)
        {
            Debug.Log("Loading save file " + latestSavePath);
            var bytes = File.ReadAllBytes(latestSavePath);
            world.resetSyncerOnNextLoad = true;
            world.load(bytes);
            world.data.dirty = true;
            bool found = false;
            // Restores this player's saved pose by id. Failing that, it uses the pose in slot 0 if
            // that slot is occupied.
            for (int i = 0; i < Constants.MAX_PLAYER_COUNT; i++)
            {
                var pd = world.data.players.get(i);
                if (pd.id == playerId)
                {
                    playerObject.setPosition(pd.position, pd.rotation);
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                var pd = world.data.players.get(0);
                if (pd.id != NetUid.Empty)
                {
                    playerObject.setPosition(pd.position, pd.rotation);    
                }
            }
            // Resets the autosave timer so that loading does not trigger an immediate autosave.
            lastAutosaveTimeMs = autosaveStopwatch.ElapsedMilliseconds;
            // Ticks divided by TICKS_PER_SECOND give seconds of play.
            Debug.Log("Current playtime on save: " + Utils.formatSecondsAsTime(world.data.currentTick / Constants.TICKS_PER_SECOND));
        }
        else
        {
            Debug.Log("Cannot load save file, no saves available");
        }
    }
    private void LoadReplay()
    {
        string? latestReplayPath = null;
        try {
            latestReplayPath = new DirectoryInfo(Constants.replaysFolder).GetFiles().OrderByDescending(info => info.LastWriteTime).First().FullName;
        } catch (Exception)
        {
        }
        if (latestReplayPath != null)
        {
            Debug.Log("Loading save from replay file " + latestReplayPath);
            (networkManager as SingleplayerNetworkManager)!.startPlayingReplay(latestReplayPath);
            // Requires the singleplayer manager installed by init; replay playback starts before
            // the world flags are set.
            world.resetSyncerOnNextLoad = true;
            world.data.dirty = true;
            lastAutosaveTimeMs = autosaveStopwatch.ElapsedMilliseconds;
            Debug.Log("Current playtime on save: " + Utils.formatSecondsAsTime(world.data.currentTick / Constants.TICKS_PER_SECOND));
        }
        else
        {
            Debug.Log("Cannot load save file, no saves available");
        }
    }
    public void SaveGameDeferred()
    {
        saveGameQueued = true;
    }
    private void SaveGame()
    {
        Debug.Log("Saving to save file");
        Directory.CreateDirectory(Constants.saveGameFolder);
        // Manual saves always overwrite save.bin. As the newest file it is what LoadGame picks
        // next, unless an autosave is written later.
        File.WriteAllBytes(Path.Join(Constants.saveGameFolder, "save.bin"), world.save());
    }
    public bool IsSinglePlayer()
    {
        // These three checks test the type of the current manager and are mutually exclusive.
        return networkManager is SingleplayerNetworkManager;
    }
    public bool IsHostingMP()
    {
        return networkManager is Server;
    }
    public bool IsClientInMP()
    {
        return networkManager is Client;
    }
}
