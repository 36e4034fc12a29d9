/*
 * Drives the client's connection. A status callback sends an authentication message on connect and
 * drops the socket, falling back to single player, on disconnect. The update loop pumps callbacks,
 * stores incoming server state and reassembled world snapshots under mutex, and sends the
 * serialized client packet at a fixed interval. loadAllocatorStateIfNeeded reads the
 * server-assigned index under the same lock and seeds allocation from the world's existing props.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;

// The network half of Client: authenticates on connecting, sends its packet and takes in what the server sends.
public partial class Client
{
    bool connected = false;
    int playerIndexFromServer = -1;
    List<byte[]> receivedMessages = new();

    void connectionStatusChangedCallback(SteamNetConnectionStatusChangedCallback_t param)
    {
        // Ignores events for any connection other than the current socket's, including ones
        // arriving after the socket was dropped.
        if (socket == null || param.m_hConn != socket.connection)
        {
            return;
        }
        switch (param.m_info.m_eState)
        {
            case ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected:
                Debug.Log("Connected to server");
                connected = true;
                // The message is a 4-byte PacketType.ClientAuth tag followed by the secret; for
                // example, a 16-byte secret gives a 20-byte message.
                byte[] message = new byte[4 + authSecret.Length];
                BitConverter.TryWriteBytes(message, (int)PacketType.ClientAuth);
                authSecret.CopyTo(message, 4);
                SteamSocketWrap.send(socket.connection, message);
                break;
            case ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ClosedByPeer:
            case ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ProblemDetectedLocally:
                Debug.Log("Disconnected from server: " + param.m_info.m_szEndDebug);
                connected = false;
                // With socket null, later loop bodies return at their first check, and the game
                // switches to single player through a deferred call.
                socket.Dispose();
                socket = null;
                PiperMain.p.game.GoSingleplayerDeferred();
                break;
        }
    }

    void netUpdateLoopBody()
    {
        if (socket == null)
        {
            return;
        }
        // Callbacks run here can close the socket or set connected, so both are checked again
        // afterwards.
        SteamSocketWrap.runCallbacks();
        if (socket == null || !connected)
        {
            return;
        }

        // The list is reused every tick, and clearing it keeps last tick's messages from being
        // handled twice.
        receivedMessages.Clear();
        socket.receive(socket.connection, receivedMessages);
        foreach (var message in receivedMessages)
        {
            // Every message starts with a 4-byte PacketType, and messages of any other type are
            // skipped.
            switch ((PacketType)BitConverter.ToInt32(message, 0))
            {
                case PacketType.ServerToClient:
                    ServerToClientPacket packet = SteamSocketWrap.fromBytes<ServerToClientPacket>(message);
                    // Only the latest server state is kept, since each packet overwrites what the
                    // previous one set.
                    lock (mutex)
                    {
                        playerIndexFromServer = packet.playerIndex;
                        lastPlayerDataList = packet.players;
                        lastActionReceivedByServerIndex = packet.lastActionReceivedByServerIndex;
                        lastActionProcessedByServerIndex = packet.lastActionProcessedByServerIndex;
                    }
                    break;
                case PacketType.WorldFragment:
                    // World snapshots arrive in fragments; add returns null until a whole snapshot
                    // is assembled, which then replaces the previous one.
                    var reassembled = reassemblyBuffer.add(message);
                    if (reassembled != null)
                    {
                        lock (mutex)
                        {
                            lastWorldPacket = reassembled;
                        }
                    }
                    break;
            }
        }

        long now = Environment.TickCount64;
        // Sends at most once per updateIntervalMs; for example, with an interval of 50 and the
        // last send at 1000, nothing is sent before 1050.
        if (now - lastSendTimeMs >= updateIntervalMs)
        {
            byte[] bytes;
            lock (mutex)
            {
                // The packet is copied to bytes under the lock, and the send happens outside it,
                // so the lock is not held during the network call.
                bytes = SteamSocketWrap.toBytes(clientPacket[0]);
            }
            SteamSocketWrap.send(socket.connection, bytes);
            lastSendTimeMs = now;
        }
    }

    // Once the server has given this client a player slot, its actions allocate as that player, counting on from the
    // generations that player's props in the world already carry.
    unsafe void loadAllocatorStateIfNeeded(World world)
    {
        int index;
        lock (mutex)
        {
            index = playerIndexFromServer;
        }
        // Runs only once: it waits while the server has assigned no index and stops once a slot
        // has been loaded.
        if (allocatorContextData.playerIndex != -1 || index == -1)
        {
            return;
        }
        // Continues from the highest generation among this player's allocated slabs; for example,
        // slabs at 3 and 7 give 7, so the next allocation uses 8 and repeats no existing handle.
        uint generation = 0;
        for (int i = 0; i < world.props.slabs.size; ++i)
        {
            SlabHeader* header = (SlabHeader*)world.props.slabs.get(i);
            if (header->allocated && header->playerIndex == index)
            {
                generation = Math.Max(generation, header->perPlayerGeneration);
            }
        }
        playerIndex = index;
        // Resetting first clears any other fields before the index and generation are set.
        allocatorContextData = default;
        allocatorContextData.playerIndex = index;
        allocatorContextData.perPlayerGeneration = generation;
    }
}
