/*
 * Runs the client end of a Steam-socket multiplayer session: the constructor parses the host
 * string, opens an IP or P2P connection and subscribes to connection status changes, and Dispose
 * undoes those steps. Each update moves local input actions into two pending lists, then
 * handleReceive and handleSend run in turn. handleReceive copies the latest world packet, player
 * data and server acknowledgement indices under mutex, loads a new world snapshot if there is one,
 * drops acknowledged actions and reapplies unprocessed ones for lag compensation. handleSend
 * rebuilds the single outgoing packet under the same mutex from the actions the server has not yet
 * received.
 */
using System.Collections.Generic;
using System;
using Steamworks;
using UnityEngine;

public partial class Client : NetworkManager
{
    /// <summary>
    /// Unsubscribing from the static status delegate matters because otherwise the delegate would
    /// keep a reference to this client and go on calling its handler.
    /// </summary>
    public override void Dispose()
    {
        // Clear rich presence.
        SteamFriends.SetRichPresence("connect", null);

        // Remove listeners.
        SteamSocketWrap.connectionStatusChangedCallbackDelegate -= connectionStatusChangedCallback;

        Debug.Log("CLIENT worker end");

        // A second Dispose call sees the nulled socket and skips disposing it again.
        if (socket != null)
        {
            socket.Dispose();

            // Null the socket, for safety.
            socket = null;
        }
    }

    public Client(string host)
    {
        // Connect to server.
        Debug.Log("Connecting to " + host);

        clientConnectionId = new(Guid.NewGuid());

        // No world packet has been loaded yet, so this first packet reports lastWorldPacketIndex
        // as 0.
        handleSend();

        // Split host string into components.
        if (host.StartsWith("steamNetIp://"))
        {
            SteamSocketWrap temp = new();
            temp.connectIp(host["steamNetIp://".Length..]);
            socket = temp;
        }
        else if (host.StartsWith("steamNetP2P://"))
        {
            string[] parts = host["steamNetP2P://".Length..].Split('/');
            SUtil.ReleaseAssert(parts.Length == 2);
            string authSecretBase64 = parts[1];
            // Switch in and out underscores since we want it not used as URL separator.
            authSecretBase64 = authSecretBase64.Replace('_', '/');
            authSecret = Convert.FromBase64String(authSecretBase64);
            SUtil.ReleaseAssert(authSecret.Length == Constants.MULTIPLAYER_AUTH_KEY_LENGTH);

            CSteamID csteamId = new(UInt64.Parse(parts[0]));
            SteamNetworkingIdentity identity = new();
            identity.SetSteamID(csteamId);
            SteamSocketWrap temp = new();
            temp.connectP2P(identity);
            socket = temp;

            // Set rich presence to connect to same lobby.
            SteamFriends.SetRichPresence("connect", "+connect " + host);
        }
        else
        {
            // Any host without one of the two prefixes is rejected.
            throw new NotImplementedException();
        }

        // Connect to connection change callback.
        SteamSocketWrap.connectionStatusChangedCallbackDelegate += connectionStatusChangedCallback;

        playerIndex = 1;
        // A player index of -1 means no index has been assigned yet, and update drops local
        // actions while it stays -1.
        allocatorContextData.playerIndex = -1;
    }

    public override void update(World world, InputActionManager inputActionManager)
    {
        if (allocatorContextData.playerIndex != -1)
        {
            for (int index = 0; index < inputActionManager.myInputActions.Count; ++index)
            {
                actionsNotYetReceivedByServer.Add(inputActionManager.myInputActions[index]);
                actionsNotYetProcessedByServer.Add(inputActionManager.myInputActions[index]);
            }
        }
        // The list is cleared even when the actions were not queued, so input made before an index
        // is assigned is lost.
        inputActionManager.myInputActions.Clear();

        handleReceive(world);

        handleSend();

        netUpdateLoopBody();
    }

    void handleReceive(World world)
    {
        // Getting data.

        ReassemblyBuffer.ReassembledPacketData receivedWorldPacket = null;
        BasicPlayerDataList lastPlayerDataListCopy;
        int lastActionReceivedByServerIndexCopy;
        int lastActionProcessedByServerIndexCopy;
        // Only the copies are taken under the lock, so the world load and replay below run without
        // holding mutex.
        lock (mutex)
        {
            receivedWorldPacket = lastWorldPacket;
            lastWorldPacket = null;

            lastPlayerDataListCopy = lastPlayerDataList;

            lastActionReceivedByServerIndexCopy = lastActionReceivedByServerIndex;
            lastActionProcessedByServerIndexCopy = lastActionProcessedByServerIndex;
        }

        // Comparing packet indices keeps the same snapshot from being loaded twice.
        if (receivedWorldPacket != null && receivedWorldPacket.packetIndex != lastWorldPacketLoaded)
        {
            world.load(receivedWorldPacket.data);

            // Also load our allocator state if needed.
            loadAllocatorStateIfNeeded(world);

            lastWorldPacketLoaded = receivedWorldPacket.packetIndex;
            // Resetting to 0 makes the replay below reapply every still-unprocessed action on top
            // of the freshly loaded state.
            lastActionAppliedForLagCompensationIndex = 0;
        }

        // Completed actions removal.
        int i = 0;
        while (i < actionsNotYetReceivedByServer.Count)
        {
            // With an acknowledged index of 5 and pending sequence numbers 4, 5 and 6, only 6
            // remains in the list.
            if (actionsNotYetReceivedByServer[i].v.sequenceNumber <= lastActionReceivedByServerIndexCopy)
            {
                actionsNotYetReceivedByServer.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }
        int j = 0;
        while (j < actionsNotYetProcessedByServer.Count)
        {
            if (actionsNotYetProcessedByServer[j].v.sequenceNumber <= lastActionProcessedByServerIndexCopy)
            {
                actionsNotYetProcessedByServer.RemoveAt(j);
            }
            else
            {
                ++j;
            }
        }

        // Input sequence re-running.
        for (int i1 = 0; i1 < actionsNotYetProcessedByServer.Count; ++i1)
        {
            var action = actionsNotYetProcessedByServer[i1];
            // Between two world loads each action is applied once, because only sequence numbers
            // above the last applied one pass.
            if (action.v.sequenceNumber > lastActionAppliedForLagCompensationIndex)
            {
                lagCompensationTempActions.Add(action);
                lastActionAppliedForLagCompensationIndex = action.v.sequenceNumber;
            }
        }

        // Load player data.
        for (int i1 = 0; i1 < Constants.MAX_PLAYER_COUNT; ++i1)
        {
            BasicPlayerData data = lastPlayerDataListCopy.get(i1);

            // Entries whose id is not among the world's players are skipped.
            int index = world.data.players.indexOf(data.id);
            if (index == -1)
                continue;

            PlayerData playerData = world.data.players.get(index);
            playerData.basicData = data;
            world.data.players.set(index, playerData);
        }

        InputActionManager.apply(world, lagCompensationTempActions);
        lagCompensationTempActions.Clear();

        world.update();
    }

    void handleSend()
    {
        lock (mutex)
        {
            // Resetting to default clears action slots left over from a previous, longer send.
            clientPacket[0] = default;
            clientPacket[0].packetType = PacketType.ClientToServer;
            clientPacket[0].clientConnectionId = clientConnectionId;
            // UInt32.MaxValue marks that no world packet has been loaded, and it goes out as 0.
            clientPacket[0].lastWorldPacketIndex = lastWorldPacketLoaded == UInt32.MaxValue ? 0 : lastWorldPacketLoaded;
            clientPacket[0].playerData = new PlayerData(PiperMain.p.game.playerId, PiperMain.p.game.playerName, PiperMain.p.game.playerObject);
            // At most MAX_ACTIONS of the oldest unacknowledged actions are sent, and the rest wait
            // for later packets.
            for (int i = 0; i < Math.Min(actionsNotYetReceivedByServer.Count, ClientToServerPacket.MAX_ACTIONS); ++i) {
                clientPacket[0][i] = actionsNotYetReceivedByServer[i].v;
            }
        }
    }

    ReassemblyBuffer.ReassembledPacketData lastWorldPacket = null;
    uint lastWorldPacketLoaded = UInt32.MaxValue;

    object mutex = new object();

    SteamSocketWrap socket;
    NetUid clientConnectionId;

    List<BoxStruct<InputAction>> lagCompensationTempActions = new();
    int lastActionAppliedForLagCompensationIndex = 0;

    byte[] authSecret = new byte[Constants.MULTIPLAYER_AUTH_KEY_LENGTH];

    List<BoxStruct<InputAction>> actionsNotYetReceivedByServer = new();
    List<BoxStruct<InputAction>> actionsNotYetProcessedByServer = new();

    ClientToServerPacket[] clientPacket = new ClientToServerPacket[1];

    /// <summary>
    /// Starting at -1 keeps every queued action pending until the server reports an index.
    /// </summary>
    int lastActionReceivedByServerIndex = -1;
    int lastActionProcessedByServerIndex = -1;
    ulong lastPlayerToServerPacketIndex = 0;

    BasicPlayerDataList lastPlayerDataList = default;

    ReassemblyBuffer reassemblyBuffer = new();

    long lastSendTimeMs = 0;
    const long updateIntervalMs = 8; // Aim for 120 UPS.
}
