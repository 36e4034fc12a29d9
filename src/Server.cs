/*
 * All traffic goes over Steam networking sockets: the constructor listens on the IP port and, if
 * asked, for P2P, and the status callback adds a ConnectedClient for each new connection and drops
 * it when it closes. Each update first reads every client's messages through handleMessage, which
 * authenticates, gives out player slots and queues new actions; then the host's and clients'
 * actions are applied together and the world ticks. After the tick each authenticated client gets
 * a status packet, and a fresh world save in fragments once it has loaded the last one. Dropping a
 * client clears its slot in the world.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Steamworks;
using UnityEngine;

// The host's network manager: runs the world with the host's actions and those its clients send, and sends each client
// the world in snapshots, the players, and how far its actions have got.
public class Server : NetworkManager
{
    [Flags]
    public enum ListenMode
    {
        SteamNetworkingP2P = 1,
    }

    // The port a host listens on for steamNetIp:// addresses.
    public static ushort port = 27015;

    /// <summary>
    /// playerIndex stays -1 until handleMessage finds a slot; the action indices are sequence
    /// numbers, received being the highest queued and processed what the last tick applied; equal
    /// snapshot indices mean the client has loaded the last snapshot sent.
    /// </summary>
    class ConnectedClient
    {
        public HSteamNetConnection connection;
        public bool throughP2P;
        public bool authenticated;
        public int playerIndex = -1;
        public int lastActionReceivedIndex = 0;
        public int lastActionProcessedIndex = 0;
        public uint lastWorldPacketSent = 0;
        public uint lastWorldPacketLoaded = 0;
        public List<BoxStruct<InputAction>> actions = new();
    }

    SteamSocketWrap socket = new();
    /// <summary>
    /// Filled in the constructor and put in the P2P address; P2P clients are checked against it, IP
    /// clients against a new array of the same length.
    /// </summary>
    byte[] authSecret = new byte[Constants.MULTIPLAYER_AUTH_KEY_LENGTH];
    List<ConnectedClient> clients = new();
    List<BoxStruct<InputAction>> actionsThisTick = new();
    List<byte[]> receivedMessages = new();
    /// <summary>
    /// Shared by all clients, so each snapshot sent gets an index one higher than the one before,
    /// whoever receives it.
    /// </summary>
    uint lastWorldPacketIndex = 0;

    public Server(ListenMode listenMode)
    {
        RandomNumberGenerator.Fill(authSecret);
        SteamSocketWrap.connectionStatusChangedCallbackDelegate += connectionStatusChangedCallback;

        // IP connections are always listened for; P2P needs Steam
        if (socket.listenIp(port))
        {
            Debug.Log("Hosting at steamNetIp://127.0.0.1:" + port);
        }
        else
        {
            Debug.Log("Could not listen on port " + port);
        }
        if ((listenMode & ListenMode.SteamNetworkingP2P) != 0)
        {
            if (socket.listenP2P())
            {
                // The secret's '/' characters become '_' because '/' already separates the Steam
                // ID from the secret in the address.
                string address = "steamNetP2P://" + SteamUser.GetSteamID() + "/" + Convert.ToBase64String(authSecret).Replace('/', '_');
                SteamFriends.SetRichPresence("connect", "+connect " + address);
                Debug.Log("Hosting at " + address);
            }
            else
            {
                Debug.Log("Could not listen for Steam P2P connections");
            }
        }
    }

    public override void Dispose()
    {
        // Clears the connect string so friends are no longer offered this game to join.
        SteamFriends.SetRichPresence("connect", null);
        SteamSocketWrap.connectionStatusChangedCallbackDelegate -= connectionStatusChangedCallback;
        foreach (var client in clients)
        {
            SteamSocketWrap.close(client.connection, "The host has stopped hosting");
            // Each player's slot is cleared before the list is emptied, so the world forgets all
            // remote players.
            freePlayerSlot(client);
        }
        clients.Clear();
        socket.Dispose();
        Debug.Log("SERVER end");
    }

    void connectionStatusChangedCallback(SteamNetConnectionStatusChangedCallback_t param)
    {
        // Null for a connection not seen before.
        ConnectedClient client = clients.Find(c => c.connection == param.m_hConn);
        switch (param.m_info.m_eState)
        {
            case ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting:
                // A connection is accepted only if it is new and arrived on a valid IP or P2P
                // listen socket; any other is left unaccepted.
                bool throughP2P = param.m_info.m_hListenSocket == socket.listenSocketP2P && socket.listenSocketP2P != HSteamListenSocket.Invalid;
                if (client == null && (throughP2P || param.m_info.m_hListenSocket == socket.listenSocketIp && socket.listenSocketIp != HSteamListenSocket.Invalid))
                {
                    Debug.Log("Client connecting from " + param.m_info.m_addrRemote);
                    clients.Add(new ConnectedClient { connection = param.m_hConn, throughP2P = throughP2P });
                    SteamSocketWrap.accept(param.m_hConn);
                }
                break;
            case ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ClosedByPeer:
            case ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ProblemDetectedLocally:
                if (client != null)
                {
                    Debug.Log("Client left: " + param.m_info.m_szEndDebug);
                    drop(client, "");
                }
                break;
        }
    }

    void drop(ConnectedClient client, string reason)
    {
        SteamSocketWrap.close(client.connection, reason);
        freePlayerSlot(client);
        clients.Remove(client);
    }

    void freePlayerSlot(ConnectedClient client)
    {
        if (client.playerIndex != -1)
        {
            // Resets the world's record of this slot to default.
            PiperMain.p.game.world.data.players.set(client.playerIndex, default);
        }
    }

    public override void update(World world, InputActionManager inputActionManager)
    {
        var game = PiperMain.p.game;
        SteamSocketWrap.runCallbacks();
        // A copy is iterated because handleMessage may drop a client, which removes it from
        // clients.
        foreach (var client in clients.ToArray())
        {
            receivedMessages.Clear();
            socket.receive(client.connection, receivedMessages);
            foreach (var message in receivedMessages)
            {
                if (!handleMessage(world, client, message))
                {
                    // Stops reading messages from a client that has just been dropped.
                    break;
                }
            }
        }

        // The host's own player is written each tick at its own index, 0 unless changed.
        world.data.players.set(playerIndex, new PlayerData(game.playerId, game.playerName, game.playerObject));

        // Host actions come first, then each client's in list order; this is the order they are
        // recorded and applied in.
        actionsThisTick.AddRange(inputActionManager.myInputActions);
        inputActionManager.myInputActions.Clear();
        foreach (var client in clients)
        {
            actionsThisTick.AddRange(client.actions);
            client.actions.Clear();
            // Every action received so far is applied this tick, so processed catches up with
            // received.
            client.lastActionProcessedIndex = client.lastActionReceivedIndex;
        }
        game.replayRecorder?.update(world, actionsThisTick);
        InputActionManager.apply(world, actionsThisTick);
        actionsThisTick.Clear();
        world.update();

        // Built once per tick for all slots, empty ones included, and sent to every client.
        BasicPlayerDataList players = default;
        for (int i = 0; i < Constants.MAX_PLAYER_COUNT; ++i)
        {
            players.set(i, world.data.players.get(i).basicData);
        }
        byte[] worldBytes = null;
        foreach (var client in clients)
        {
            if (!client.authenticated)
            {
                continue;
            }
            SteamSocketWrap.send(client.connection, SteamSocketWrap.toBytes(new ServerToClientPacket
            {
                packetType = PacketType.ServerToClient,
                playerIndex = client.playerIndex,
                lastActionReceivedByServerIndex = client.lastActionReceivedIndex,
                lastActionProcessedByServerIndex = client.lastActionProcessedIndex,
                players = players,
            }));
            // A new snapshot once the client has loaded the last one sent.
            if (client.playerIndex != -1 && client.lastWorldPacketLoaded == client.lastWorldPacketSent)
            {
                // The world is saved at most once per update, and only if some client is due a
                // snapshot.
                worldBytes ??= world.save();
                // For example, with the counter at 7 the client gets snapshot 8 and gets no other
                // until it reports having loaded 8.
                client.lastWorldPacketSent = ++lastWorldPacketIndex;
                foreach (var fragment in ReassemblyBuffer.split(lastWorldPacketIndex, worldBytes))
                {
                    SteamSocketWrap.send(client.connection, fragment);
                }
            }
        }
    }

    // Returns false once the client has been dropped.
    unsafe bool handleMessage(World world, ConnectedClient client, byte[] message)
    {
        // Too short to hold a packet type, so it is ignored.
        if (message.Length < 4)
        {
            return true;
        }
        PacketType type = (PacketType)BitConverter.ToInt32(message, 0);
        if (type == PacketType.ClientAuth && !client.authenticated)
        {
            byte[] expected = client.throughP2P ? authSecret : new byte[Constants.MULTIPLAYER_AUTH_KEY_LENGTH];
            // The length is checked first, and FixedTimeEquals takes the same time wherever the
            // bytes differ.
            if (message.Length != 4 + expected.Length || !CryptographicOperations.FixedTimeEquals(message.AsSpan(4), expected))
            {
                Debug.Log("Refused a client: wrong auth secret");
                drop(client, "Wrong auth secret");
                return false;
            }
            client.authenticated = true;
            return true;
        }
        // Other packets, packets before authentication and packets of the wrong size are ignored
        // without dropping the client.
        if (type != PacketType.ClientToServer || !client.authenticated || message.Length != sizeof(ClientToServerPacket))
        {
            return true;
        }

        ClientToServerPacket packet = SteamSocketWrap.fromBytes<ClientToServerPacket>(message);
        if (client.playerIndex == -1)
        {
            // A player who was here before gets the slot the world kept for them.
            int previous = world.data.players.indexOf(packet.playerData.id);
            // Slot 0, the spectator index and above, a not-found result and a slot held by another
            // connection are all excluded.
            if (previous > 0 && previous < Constants.SPECTATOR_PLAYER_INDEX && clients.TrueForAll(c => c.playerIndex != previous))
            {
                client.playerIndex = previous;
            }
            // Otherwise the lowest free slot from 1 up is taken; with slot 1 in use and slot 2
            // empty, the client gets 2.
            for (int i = 1; i < Constants.SPECTATOR_PLAYER_INDEX && client.playerIndex == -1; ++i)
            {
                if (world.data.players.get(i).id == NetUid.Empty && clients.TrueForAll(c => c.playerIndex != i))
                {
                    client.playerIndex = i;
                }
            }
            if (client.playerIndex == -1)
            {
                Debug.Log("Refused a client: the game is full");
                drop(client, "The game is full");
                return false;
            }
            Debug.Log("Player joined as player index " + client.playerIndex + ", connection " + packet.clientConnectionId);
        }
        // update compares this with the last snapshot sent to decide when to send the next one.
        client.lastWorldPacketLoaded = packet.lastWorldPacketIndex;
        // The client's own view of its player overwrites the slot on every packet.
        world.data.players.set(client.playerIndex, packet.playerData);
        for (int i = 0; i < ClientToServerPacket.MAX_ACTIONS; ++i)
        {
            InputAction action = packet[i];
            // Only actions newer than the last received are queued, which skips resent ones and
            // empty slots; with 5 received, a packet holding 4, 5, 6, 7 queues 6 and 7 and leaves
            // 7 as last received.
            if (action.sequenceNumber > client.lastActionReceivedIndex)
            {
                client.actions.Add(new(action));
                client.lastActionReceivedIndex = action.sequenceNumber;
            }
        }
        return true;
    }
}
