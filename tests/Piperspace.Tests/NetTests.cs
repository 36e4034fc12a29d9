/*
 * Multiplayer tests. One runs a second game process as host and this process as client, one checks
 * that a host refuses a bad auth packet sent over a raw socket, and one checks fragment reassembly
 * with no game at all. GameProcess starts the same assembly under dotnet and drives it with
 * harness commands on its standard input. That process advances only when it is sent frames, so
 * every wait on it keeps sending frames. The host-and-client test snapshots the profile and save
 * folders first and restores them in finally, since it deletes the settings file and writes a
 * save.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Steamworks;
using UnityEngine;
using Xunit;

public class NetTests
{
    // A second process of the start, driven by commands on its standard input; its log lines are kept.
    sealed class GameProcess : IDisposable
    {
        readonly Process process;
        /// <summary>
        /// Lines from both output streams, kept under a lock because the data handlers run on other
        /// threads.
        /// </summary>
        readonly List<string> lines = new();

        public GameProcess()
        {
            // Runs the game's own assembly under dotnet, with its folder as the working directory
            // and all three standard streams redirected.
            var dll = typeof(PiperMain).Assembly.Location;
            var info = new ProcessStartInfo("dotnet") { WorkingDirectory = Path.GetDirectoryName(dll), RedirectStandardInput = true,
                RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(dll);
            process = Process.Start(info);
            // A null Data marks the end of a stream; it is kept as an empty line.
            process.OutputDataReceived += (_, e) => { lock (lines) lines.Add(e.Data ?? ""); };
            process.ErrorDataReceived += (_, e) => { lock (lines) lines.Add(e.Data ?? ""); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public void Send(params string[] commands)
        {
            foreach (var command in commands)
            {
                process.StandardInput.WriteLine(command);
            }
            // Flushing sends the commands now rather than when the buffer fills.
            process.StandardInput.Flush();
        }

        public bool Saw(string text)
        {
            lock (lines) return lines.Any(l => l.Contains(text));
        }

        public void WaitFor(string text)
        {
            // Up to 1200 rounds of two frames and a 50 ms sleep, about a minute. The loop fails
            // early, printing the log, if the process has exited.
            for (int i = 0; i < 1200 && !Saw(text); i++)
            {
                Assert.False(process.HasExited, "the other process ended:\n" + Log);
                Send("frames 2");
                Thread.Sleep(50);
            }
            Assert.True(Saw(text), "the other process did not log '" + text + "':\n" + Log);
        }

        public string Log
        {
            get { lock (lines) return string.Join("\n", lines); }
        }

        public void Dispose()
        {
            // Asks a running process to quit, gives it 20 seconds, and kills it only if it is
            // still running after that.
            if (!process.HasExited)
            {
                Send("quit");
                if (!process.WaitForExit(20000))
                {
                    process.Kill();
                }
            }
            process.Dispose();
        }
    }

    /// <summary>
    /// Counts the allocated props of one prototype owned by one player index, scanning every slab
    /// slot. Unallocated slots are skipped by their header flag.
    /// </summary>
    static unsafe int countProps(World world, PropPrototypeId id, int playerIndex)
    {
        int count = 0;
        for (int i = 0; i < world.props.slabs.size; ++i)
        {
            Prop* prop = world.props.slabs.get(i);
            if (prop->slabHeader.allocated && prop->prototypeId == id && prop->slabHeader.playerIndex == playerIndex)
            {
                ++count;
            }
        }
        return count;
    }

    [Fact]
    public void F1_F2_HostAndClientPlayTogether()
    {
        var profile = GameHarness.snapshot(Constants.profileFolder);
        var saves = GameHarness.snapshot(Constants.saveGameFolder);
        try
        {
            // This process is the client; the host, started without a settings file, is another player.
            GameHarness.Boot();
            File.Delete(Path.Join(Constants.profileFolder, "settings.txt"));
            // The host is disposed when the try block ends, before finally puts the folders back.
            using var host = new GameProcess();
            // The host starts a new game, opens the menu with Escape and clicks host. WaitFor
            // keeps stepping it until it logs its address.
            host.Send("frames 5", "click newGame", "frames 30", "key Escape", "frames 2", "click host");
            host.WaitFor("Hosting at steamNetIp://127.0.0.1:" + Server.port);

            GameHarness.Run("type ip steamNetIp://127.0.0.1:" + Server.port, "click join");
            // Each poll steps the host by two frames, since it advances only on commands. The
            // client is in once its network manager is a Client holding player index 1. The wait
            // allows up to 3000 frames.
            GameHarness.runUntil(() =>
            {
                host.Send("frames 2");
                Thread.Sleep(5);
                return GameHarness.game?.networkManager is Client client && client.allocatorContextData.playerIndex == 1;
            }, "a player slot from the host", 3000);
            var game = GameHarness.game;
            Assert.True(game.IsClientInMP());
            Assert.Equal(1, game.networkManager.playerIndex);
            Assert.True(host.Saw("Player joined"));

            // The host's player reaches the client and is shown with its name.
            GameHarness.runUntil(() =>
            {
                host.Send("frames 2");
                Thread.Sleep(5);
                return UnityEngine.Object.FindObjectsByType<PlayerText>(FindObjectsSortMode.None).Length == 1;
            }, "the host's player", 3000);
            // The host's player reaches the client as a single name tag, and that tag reads Player
            // 1.
            Assert.Equal("Player 1", UnityEngine.Object.FindObjectsByType<PlayerText>(FindObjectsSortMode.None)[0].textMesh.text);

            // A platform the client lays is in the host's world, made with the client's handles.
            game.inputActionManager.addPlacePlatform(new PlatformPointNetworkIdentifier(new Vector3(40, 0, 40), true),
                new PlatformPointNetworkIdentifier(new Vector3(42, 0, 40), true));
            GameHarness.Frames(1);
            // One client frame after the request, the client's own world already holds two
            // platform props under player index 1.
            Assert.Equal(2, countProps(game.world, PropPrototypeId.Platform, 1));
            // Steps both processes a hundred times, so the placement reaches the host before the
            // host saves.
            for (int i = 0; i < 100; i++)
            {
                host.Send("frames 2");
                Thread.Sleep(10);
                GameHarness.Frames(1);
            }
            host.Send("click save");
            host.WaitFor("Saving to save file");
            host.Send("click stophosting", "frames 2");
            // Stopping hosting ends the session, and the client falls back to single player.
            GameHarness.runUntil(() =>
            {
                Thread.Sleep(5);
                return game.IsSinglePlayer();
            }, "the host to end the game", 3000);
            // Loads the host's save into a fresh World. The client's two platforms must be stored
            // there under player index 1, as they are in the client's own world.
            var hostWorld = new World();
            hostWorld.load(File.ReadAllBytes(Path.Join(Constants.saveGameFolder, "save.bin")));
            Assert.Equal(2, countProps(hostWorld, PropPrototypeId.Platform, 1));
            Assert.Equal(2, countProps(game.world, PropPrototypeId.Platform, 1));
        }
        finally
        {
            GameHarness.restore(Constants.profileFolder, profile);
            GameHarness.restore(Constants.saveGameFolder, saves);
        }
    }

    [Fact]
    public void HostRefusesWrongAuthSecret()
    {
        GameHarness.NewGame();
        // Hosts from a new game in this same process, with the menu closed again afterwards.
        GameHarness.Run("key Escape", "click host", "key Escape");
        GameHarness.Frames(2);
        Assert.True(GameHarness.game.IsHostingMP());

        // A raw socket outside the game's client. The callback keeps only status changes for this
        // socket's connection.
        var socket = new SteamSocketWrap();
        var states = new List<SteamNetConnectionStatusChangedCallback_t>();
        Action<SteamNetConnectionStatusChangedCallback_t> record = param =>
        {
            if (param.m_hConn == socket.connection)
            {
                states.Add(param);
            }
        };
        SteamSocketWrap.connectionStatusChangedCallbackDelegate += record;
        try
        {
            socket.connectIp("127.0.0.1:" + Server.port);
            GameHarness.runUntil(() => states.Any(s => s.m_info.m_eState == ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected), "the connection");
            // The packet is a 4-byte packet type followed by a key of the required length, with
            // every byte set to 7. The first four bytes are then overwritten with the ClientAuth
            // type.
            byte[] auth = Enumerable.Repeat((byte)7, 4 + Constants.MULTIPLAYER_AUTH_KEY_LENGTH).ToArray();
            BitConverter.TryWriteBytes(auth, (int)PacketType.ClientAuth);
            SteamSocketWrap.send(socket.connection, auth);
            GameHarness.runUntil(() => states.Any(s => s.m_info.m_eState == ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ClosedByPeer), "the refusal");
            // The host closes the connection with this reason, and no player slot from 1 up has
            // been given an id.
            Assert.Equal("Wrong auth secret", states.Last().m_info.m_szEndDebug);
            for (int i = 1; i < Constants.MAX_PLAYER_COUNT; i++)
            {
                Assert.Equal(NetUid.Empty, GameHarness.game.world.data.players.get(i).id);
            }
        }
        finally
        {
            SteamSocketWrap.connectionStatusChangedCallbackDelegate -= record;
            socket.Dispose();
            // Goes back to single player, with one frame to apply it, so the hosting state does
            // not carry into other tests.
            GameHarness.game.GoSingleplayerDeferred();
            GameHarness.Frames(1);
        }
    }

    [Fact]
    public void ReassemblyJoinsFragmentsAndDropsAnUnfinishedPacket()
    {
        // 2 × FRAGMENT_SIZE + 100 bytes split into three fragments, and FRAGMENT_SIZE + 1 bytes
        // into two: any remainder past a full fragment needs one more fragment.
        byte[] first = Enumerable.Range(0, ReassemblyBuffer.FRAGMENT_SIZE * 2 + 100).Select(i => (byte)i).ToArray();
        byte[] second = Enumerable.Range(0, ReassemblyBuffer.FRAGMENT_SIZE + 1).Select(i => (byte)(i * 3)).ToArray();
        var fragments1 = ReassemblyBuffer.split(1, first);
        var fragments2 = ReassemblyBuffer.split(2, second);
        Assert.Equal(3, fragments1.Count);
        Assert.Equal(2, fragments2.Count);
        Assert.All(fragments1, f => Assert.True(f.Length <= ReassemblyBuffer.HEADER_SIZE + ReassemblyBuffer.FRAGMENT_SIZE));

        var buffer = new ReassemblyBuffer();
        // add returns null until the last fragment of a packet arrives, then returns the whole
        // packet with its index.
        Assert.Null(buffer.add(fragments1[0]));
        Assert.Null(buffer.add(fragments1[1]));
        var whole = buffer.add(fragments1[2]);
        Assert.Equal(1u, whole.packetIndex);
        Assert.Equal(first, whole.data);

        // A newer snapshot replaces one still unfinished.
        Assert.Null(buffer.add(fragments1[0]));
        // Packet 1's first fragment is left unfinished. Packet 2's fragments then complete packet
        // 2 on their own, and none of packet 1's data appears in it.
        Assert.Null(buffer.add(fragments2[0]));
        whole = buffer.add(fragments2[1]);
        Assert.Equal(2u, whole.packetIndex);
        Assert.Equal(second, whole.data);
    }
}
