// Stand-in for Steamworks.NET's SteamAPI and Callback<T> (Steam is not available here): Init answers false (no Steam client runs); RunCallbacks dispatches the callbacks the stand-in posts.
using System;
using System.Collections.Generic;

namespace Steamworks
{
    public static class SteamAPI
    {
        public static bool Init()
        {
            return false;
        }

        /// <summary>
        /// Shutdown does nothing in this stub, whereas Steamworks.NET's shuts the Steam API down.
        /// </summary>
        public static void Shutdown()
        {
        }

        public static void RunCallbacks()
        {
            SteamNetworkingSockets.RunCallbacks();
        }
    }

    internal static class CallbackDispatcher
    {
        internal static readonly Queue<object> pending = new();
        internal static readonly List<Action<object>> handlers = new();

        internal static void run()
        {
            while (pending.Count > 0)
            {
                object param = pending.Dequeue();
                foreach (var handler in handlers.ToArray())
                {
                    handler(param);
                }
            }
        }
    }

    public sealed class Callback<T> : IDisposable where T : struct
    {
        public delegate void DispatchDelegate(T param);

        readonly Action<object> handler;

        Callback(DispatchDelegate func)
        {
            handler = param =>
            {
                if (param is T t)
                {
                    func(t);
                }
            };
            CallbackDispatcher.handlers.Add(handler);
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            return new Callback<T>(func);
        }

        public void Dispose()
        {
            CallbackDispatcher.handlers.Remove(handler);
        }
    }

    /// <summary>
    /// This stub holds only m_rgchConnect, whereas Steamworks.NET's struct also carries
    /// m_steamIDFriend.
    /// </summary>
    public struct GameRichPresenceJoinRequested_t
    {
        public string m_rgchConnect;
    }
}
