/*
 * Wraps Steamworks networking sockets for both ends. A client calls connectIp or connectP2P and
 * keeps the handle in connection; a server opens IP and/or P2P listen sockets and works each
 * connection through the static accept, send and close and the instance receive. runCallbacks has
 * to be called regularly for status changes to reach the static delegate, and Dispose closes
 * whatever this object opened.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Steamworks;
using UnityEngine;

// A Steam networking socket: the client's connection to a server, or the server's listen sockets. Messages are sent
// reliably and received whole; connection status changes reach connectionStatusChangedCallbackDelegate.
public class SteamSocketWrap : IDisposable
{
    public static Action<SteamNetConnectionStatusChangedCallback_t> connectionStatusChangedCallbackDelegate;
    /// <summary>
    /// Created once when the class is first used; forwarding through the public delegate lets the
    /// handler change without registering a new Steam callback.
    /// </summary>
    static Callback<SteamNetConnectionStatusChangedCallback_t> connectionStatusChangedCallback =
        Callback<SteamNetConnectionStatusChangedCallback_t>.Create(param => connectionStatusChangedCallbackDelegate?.Invoke(param));

    public HSteamNetConnection connection = HSteamNetConnection.Invalid;
    public HSteamListenSocket listenSocketIp = HSteamListenSocket.Invalid;
    public HSteamListenSocket listenSocketP2P = HSteamListenSocket.Invalid;

    /// <summary>
    /// Reused buffer of message pointers; receive fetches at most 64 per call.
    /// </summary>
    IntPtr[] messages = new IntPtr[64];

    public void connectIp(string address)
    {
        SteamNetworkingIPAddr ipAddr = new();
        SUtil.ReleaseAssert(ipAddr.ParseString(address), "bad address: " + address);
        connection = SteamNetworkingSockets.ConnectByIPAddress(ref ipAddr, 0, null);
    }

    public void connectP2P(SteamNetworkingIdentity identity)
    {
        connection = SteamNetworkingSockets.ConnectP2P(ref identity, 0, 0, null);
        if (connection == HSteamNetConnection.Invalid)
        {
            Debug.Log("Steam P2P connection failed");
        }
    }

    public bool listenIp(ushort port)
    {
        SteamNetworkingIPAddr ipAddr = new();
        // A cleared address is all zeros, meaning any local address, so only the port is chosen.
        ipAddr.Clear();
        ipAddr.m_port = port;
        listenSocketIp = SteamNetworkingSockets.CreateListenSocketIP(ref ipAddr, 0, null);
        return listenSocketIp != HSteamListenSocket.Invalid;
    }

    public bool listenP2P()
    {
        listenSocketP2P = SteamNetworkingSockets.CreateListenSocketP2P(0, 0, null);
        return listenSocketP2P != HSteamListenSocket.Invalid;
    }

    public static void runCallbacks()
    {
        SteamNetworkingSockets.RunCallbacks();
    }

    public static void accept(HSteamNetConnection conn)
    {
        SteamNetworkingSockets.AcceptConnection(conn);
    }

    public static void close(HSteamNetConnection conn, string reason)
    {
        SteamNetworkingSockets.CloseConnection(conn, (int)ESteamNetConnectionEnd.k_ESteamNetConnectionEnd_App_Generic, reason, true);
    }

    public static unsafe void send(HSteamNetConnection conn, byte[] data)
    {
        fixed (byte* p = data)
        {
            // Reliable sends are resent by Steam until delivered, in order.
            EResult result = SteamNetworkingSockets.SendMessageToConnection(conn, (IntPtr)p, (uint)data.Length, Steamworks.Constants.k_nSteamNetworkingSend_Reliable, out _);
            // InvalidState, as on a closed or not yet connected connection, is let through, so
            // such a message is simply lost.
            SUtil.ReleaseAssert(result == EResult.k_EResultOK || result == EResult.k_EResultInvalidState, "send failed: " + result);
        }
    }

    /// <summary>
    /// Raw copy of an unmanaged value's memory, so both ends need the same layout and byte order;
    /// fromBytes reverses it and requires the length to equal sizeof(T) exactly.
    /// </summary>
    public static unsafe byte[] toBytes<T>(T value) where T : unmanaged
    {
        byte[] bytes = new byte[sizeof(T)];
        fixed (byte* p = bytes)
        {
            *(T*)p = value;
        }
        return bytes;
    }

    public static unsafe T fromBytes<T>(byte[] bytes) where T : unmanaged
    {
        SUtil.ReleaseAssert(bytes.Length == sizeof(T), "bad message size");
        fixed (byte* p = bytes)
        {
            return *(T*)p;
        }
    }

    // Appends the messages that have arrived on the connection.
    public void receive(HSteamNetConnection conn, List<byte[]> into)
    {
        int count;
        // Loops until a call returns 0 (nothing waiting) or -1 (bad handle), so more than 64
        // waiting messages are all collected.
        while ((count = SteamNetworkingSockets.ReceiveMessagesOnConnection(conn, messages, messages.Length)) > 0)
        {
            for (int i = 0; i < count; ++i)
            {
                var message = SteamNetworkingMessage_t.FromIntPtr(messages[i]);
                byte[] data = new byte[message.m_cbSize];
                // The payload is copied out before Release frees Steam's buffer.
                Marshal.Copy(message.m_pData, data, 0, data.Length);
                SteamNetworkingMessage_t.Release(messages[i]);
                into.Add(data);
            }
        }
    }

    /// <summary>
    /// Closes only what is open and resets each handle to Invalid, so a second Dispose does
    /// nothing.
    /// </summary>
    public void Dispose()
    {
        if (connection != HSteamNetConnection.Invalid)
        {
            close(connection, "closed");
            connection = HSteamNetConnection.Invalid;
        }
        if (listenSocketIp != HSteamListenSocket.Invalid)
        {
            SteamNetworkingSockets.CloseListenSocket(listenSocketIp);
            listenSocketIp = HSteamListenSocket.Invalid;
        }
        if (listenSocketP2P != HSteamListenSocket.Invalid)
        {
            SteamNetworkingSockets.CloseListenSocket(listenSocketP2P);
            listenSocketP2P = HSteamListenSocket.Invalid;
        }
    }
}
