/*
 * Records whether SteamAPI.Init succeeded so the game can go on without Steam; tryShutdown shuts
 * Steam down only after a successful init, and only once.
 */
using Steamworks;
using UnityEngine;

public static class SteamManagerStatic
{
    public static bool initialized { get; private set; }

    public static void tryInitialize()
    {
        initialized = SteamAPI.Init();
        if (!initialized)
        {
            Debug.Log("Steam is not running, continuing without Steam");
        }
    }

    public static void tryShutdown()
    {
        if (initialized)
        {
            SteamAPI.Shutdown();
            initialized = false;
        }
    }
}
