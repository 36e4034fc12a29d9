// Stand-in for Steamworks.NET's SteamNetworkingSockets (Steam is not available here): IP connections are TCP connections on this machine carrying whole length-prefixed messages, with status changes posted as callbacks; P2P through Steam's relay needs a signed-in Steam client and is refused.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;

namespace Steamworks
{
    public static class Constants
    {
        public const int k_nSteamNetworkingSend_Reliable = 8;
        public const int k_cbMaxSteamNetworkingSocketsMessageSizeSend = 512 * 1024;
    }

    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultInvalidParam = 8,
        k_EResultInvalidState = 11,
    }

    public enum ESteamNetworkingConnectionState
    {
        k_ESteamNetworkingConnectionState_None = 0,
        k_ESteamNetworkingConnectionState_Connecting = 1,
        k_ESteamNetworkingConnectionState_Connected = 3,
        k_ESteamNetworkingConnectionState_ClosedByPeer = 4,
        k_ESteamNetworkingConnectionState_ProblemDetectedLocally = 5,
    }

    public enum ESteamNetConnectionEnd
    {
        k_ESteamNetConnectionEnd_App_Generic = 1000,
    }

    public struct HSteamNetConnection : IEquatable<HSteamNetConnection>
    {
        public uint m_HSteamNetConnection;

        public static readonly HSteamNetConnection Invalid = new();

        public bool Equals(HSteamNetConnection other) => m_HSteamNetConnection == other.m_HSteamNetConnection;
        public override bool Equals(object other) => other is HSteamNetConnection h && Equals(h);
        public override int GetHashCode() => m_HSteamNetConnection.GetHashCode();
        public static bool operator ==(HSteamNetConnection x, HSteamNetConnection y) => x.Equals(y);
        public static bool operator !=(HSteamNetConnection x, HSteamNetConnection y) => !x.Equals(y);
    }

    public struct HSteamListenSocket : IEquatable<HSteamListenSocket>
    {
        public uint m_HSteamListenSocket;

        public static readonly HSteamListenSocket Invalid = new();

        public bool Equals(HSteamListenSocket other) => m_HSteamListenSocket == other.m_HSteamListenSocket;
        public override bool Equals(object other) => other is HSteamListenSocket h && Equals(h);
        public override int GetHashCode() => m_HSteamListenSocket.GetHashCode();
        public static bool operator ==(HSteamListenSocket x, HSteamListenSocket y) => x.Equals(y);
        public static bool operator !=(HSteamListenSocket x, HSteamListenSocket y) => !x.Equals(y);
    }

    public struct SteamNetworkingConfigValue_t
    {
    }

    public struct SteamNetworkingIdentity
    {
        /// <summary>
        /// SetSteamID ignores its argument here, whereas Steamworks.NET's stores the Steam ID in
        /// the identity.
        /// </summary>
        public void SetSteamID(CSteamID steamID)
        {
        }
    }

    public struct SteamNetworkingIPAddr
    {
        public byte[] m_ipv6;
        public ushort m_port;

        public void Clear()
        {
            m_ipv6 = new byte[16];
            m_port = 0;
        }

        public bool ParseString(string pszStr)
        {
            if (!IPEndPoint.TryParse(pszStr, out IPEndPoint endPoint))
            {
                return false;
            }
            m_ipv6 = endPoint.Address.MapToIPv6().GetAddressBytes();
            m_port = (ushort)endPoint.Port;
            return true;
        }

        internal IPEndPoint endPoint()
        {
            var address = new IPAddress(m_ipv6 ?? new byte[16]);
            if (address.Equals(IPAddress.IPv6Any))
            {
                address = IPAddress.Any;
            }
            else if (address.IsIPv4MappedToIPv6)
            {
                address = address.MapToIPv4();
            }
            return new IPEndPoint(address, m_port);
        }

        public override string ToString()
        {
            return endPoint().ToString();
        }
    }

    public struct SteamNetConnectionInfo_t
    {
        public HSteamListenSocket m_hListenSocket;
        public SteamNetworkingIPAddr m_addrRemote;
        public ESteamNetworkingConnectionState m_eState;
        public string m_szEndDebug;
    }

    public struct SteamNetConnectionStatusChangedCallback_t
    {
        public HSteamNetConnection m_hConn;
        public SteamNetConnectionInfo_t m_info;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SteamNetworkingMessage_t
    {
        public IntPtr m_pData;
        public int m_cbSize;

        public static SteamNetworkingMessage_t FromIntPtr(IntPtr ptr)
        {
            return Marshal.PtrToStructure<SteamNetworkingMessage_t>(ptr);
        }

        public static void Release(IntPtr pointer)
        {
            Marshal.FreeHGlobal(FromIntPtr(pointer).m_pData);
            Marshal.FreeHGlobal(pointer);
        }
    }

    public static class SteamNetworkingSockets
    {
        // On the wire each frame is: int32 length (of what follows), byte kind, payload.
        const byte frameMessage = 0;
        const byte frameAccepted = 1;
        const byte frameClosed = 2;

        class Connection
        {
            public HSteamNetConnection handle;
            public Socket socket;
            public Task connecting;
            public HSteamListenSocket listenSocket;
            public SteamNetworkingIPAddr remote;
            public ESteamNetworkingConnectionState state;
            public string endDebug = "";
            public byte[] input = new byte[64 * 1024];
            public int inputCount;
            public byte[] output = new byte[64 * 1024];
            public int outputCount;
            public Queue<byte[]> messages = new();
        }

        static uint lastHandle;
        static long lastMessageNumber;
        static readonly Dictionary<uint, Connection> connections = new();
        static readonly Dictionary<uint, TcpListener> listenSockets = new();

        /// <summary>
        /// nOptions and pOptions are ignored by this stub, whereas Steam applies the given
        /// configuration values.
        /// </summary>
        public static HSteamListenSocket CreateListenSocketIP(ref SteamNetworkingIPAddr localAddress, int nOptions, SteamNetworkingConfigValue_t[] pOptions)
        {
            var listener = new TcpListener(localAddress.endPoint());
            try
            {
                listener.Start();
            }
            catch (SocketException)
            {
                return HSteamListenSocket.Invalid;
            }
            listenSockets[++lastHandle] = listener;
            return new HSteamListenSocket { m_HSteamListenSocket = lastHandle };
        }

        public static HSteamListenSocket CreateListenSocketP2P(int nLocalVirtualPort, int nOptions, SteamNetworkingConfigValue_t[] pOptions)
        {
            return HSteamListenSocket.Invalid;
        }

        public static bool CloseListenSocket(HSteamListenSocket hSocket)
        {
            if (!listenSockets.Remove(hSocket.m_HSteamListenSocket, out TcpListener listener))
            {
                return false;
            }
            // Only the listener stops here, and connections already accepted through it stay open,
            // whereas Steam closes them along with its listen socket.
            listener.Stop();
            return true;
        }

        public static HSteamNetConnection ConnectByIPAddress(ref SteamNetworkingIPAddr address, int nOptions, SteamNetworkingConfigValue_t[] pOptions)
        {
            IPEndPoint endPoint = address.endPoint();
            var socket = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp) { NoDelay = true };
            var connection = add(socket, HSteamListenSocket.Invalid, address);
            connection.connecting = socket.ConnectAsync(endPoint);
            return connection.handle;
        }

        public static HSteamNetConnection ConnectP2P(ref SteamNetworkingIdentity identityRemote, int nRemoteVirtualPort, int nOptions, SteamNetworkingConfigValue_t[] pOptions)
        {
            return HSteamNetConnection.Invalid;
        }

        public static EResult AcceptConnection(HSteamNetConnection hConn)
        {
            if (!connections.TryGetValue(hConn.m_HSteamNetConnection, out Connection connection) || connection.listenSocket == HSteamListenSocket.Invalid)
            {
                return EResult.k_EResultInvalidParam;
            }
            if (connection.state != ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting)
            {
                return EResult.k_EResultInvalidState;
            }
            queue(connection, frameAccepted, ReadOnlySpan<byte>.Empty);
            setState(connection, ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected);
            return EResult.k_EResultOK;
        }

        public static bool CloseConnection(HSteamNetConnection hPeer, int nReason, string pszDebug, bool bEnableLinger)
        {
            if (!connections.Remove(hPeer.m_HSteamNetConnection, out Connection connection))
            {
                return false;
            }
            // nReason and bEnableLinger are ignored. Once the TCP connect has finished, the queued
            // data plus a closed frame carrying pszDebug are always flushed with a blocking send,
            // whereas Steam drops unsent data unless linger is enabled and passes nReason on to
            // the peer.
            if (connection.connecting == null && (connection.state == ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting
                || connection.state == ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected))
            {
                queue(connection, frameClosed, Encoding.UTF8.GetBytes(pszDebug ?? ""));
                try
                {
                    connection.socket.Blocking = true;
                    connection.socket.Send(connection.output, 0, connection.outputCount, SocketFlags.None);
                    connection.socket.Shutdown(SocketShutdown.Send);
                }
                catch (SocketException)
                {
                }
            }
            connection.socket.Close();
            return true;
        }

        public static EResult SendMessageToConnection(HSteamNetConnection hConn, IntPtr pData, uint cbData, int nSendFlags, out long pOutMessageNumber)
        {
            pOutMessageNumber = 0;
            if (!connections.TryGetValue(hConn.m_HSteamNetConnection, out Connection connection) || cbData > Constants.k_cbMaxSteamNetworkingSocketsMessageSizeSend)
            {
                return EResult.k_EResultInvalidParam;
            }
            if (connection.state != ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting
                && connection.state != ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected)
            {
                return EResult.k_EResultInvalidState;
            }
            // nSendFlags is ignored, so every message goes reliably and in order over TCP, whereas
            // Steam also offers unreliable sends.
            unsafe
            {
                queue(connection, frameMessage, new ReadOnlySpan<byte>((void*)pData, (int)cbData));
            }
            // Message numbers come from one counter shared by all connections, whereas Steam
            // numbers messages per connection.
            pOutMessageNumber = ++lastMessageNumber;
            pump();
            return EResult.k_EResultOK;
        }

        public static int ReceiveMessagesOnConnection(HSteamNetConnection hConn, IntPtr[] ppOutMessages, int nMaxMessages)
        {
            // With no background thread here, accepting, connecting, sending and receiving advance
            // only when this method, SendMessageToConnection or RunCallbacks calls pump.
            pump();
            if (!connections.TryGetValue(hConn.m_HSteamNetConnection, out Connection connection))
            {
                return -1;
            }
            int count = 0;
            while (count < nMaxMessages && connection.messages.Count > 0)
            {
                byte[] data = connection.messages.Dequeue();
                var message = new SteamNetworkingMessage_t { m_pData = Marshal.AllocHGlobal(Math.Max(1, data.Length)), m_cbSize = data.Length };
                Marshal.Copy(data, 0, message.m_pData, data.Length);
                ppOutMessages[count] = Marshal.AllocHGlobal(Marshal.SizeOf<SteamNetworkingMessage_t>());
                Marshal.StructureToPtr(message, ppOutMessages[count], false);
                ++count;
            }
            return count;
        }

        public static void RunCallbacks()
        {
            pump();
            CallbackDispatcher.run();
        }

        static Connection add(Socket socket, HSteamListenSocket listenSocket, SteamNetworkingIPAddr remote)
        {
            var connection = new Connection
            {
                handle = new HSteamNetConnection { m_HSteamNetConnection = ++lastHandle },
                socket = socket,
                listenSocket = listenSocket,
                remote = remote,
            };
            connections[lastHandle] = connection;
            setState(connection, ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting);
            return connection;
        }

        static void setState(Connection connection, ESteamNetworkingConnectionState state)
        {
            connection.state = state;
            CallbackDispatcher.pending.Enqueue(new SteamNetConnectionStatusChangedCallback_t
            {
                m_hConn = connection.handle,
                m_info = new SteamNetConnectionInfo_t
                {
                    m_hListenSocket = connection.listenSocket,
                    m_addrRemote = connection.remote,
                    m_eState = state,
                    m_szEndDebug = connection.endDebug,
                },
            });
        }

        static void queue(Connection connection, byte kind, ReadOnlySpan<byte> payload)
        {
            int size = 5 + payload.Length;
            if (connection.outputCount + size > connection.output.Length)
            {
                Array.Resize(ref connection.output, Math.Max(connection.output.Length * 2, connection.outputCount + size));
            }
            BitConverter.TryWriteBytes(connection.output.AsSpan(connection.outputCount), 1 + payload.Length);
            connection.output[connection.outputCount + 4] = kind;
            payload.CopyTo(connection.output.AsSpan(connection.outputCount + 5));
            connection.outputCount += size;
        }

        static void problem(Connection connection, string debug)
        {
            connection.endDebug = debug;
            setState(connection, ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ProblemDetectedLocally);
        }

        // Does the socket work that Steam's own thread would do: accepts, connects, sends what is queued, reads whole frames.
        static void pump()
        {
            foreach (var (handle, listener) in listenSockets)
            {
                while (listener.Pending())
                {
                    Socket socket = listener.AcceptSocket();
                    socket.NoDelay = true;
                    socket.Blocking = false;
                    var remote = new SteamNetworkingIPAddr();
                    remote.ParseString(socket.RemoteEndPoint.ToString());
                    add(socket, new HSteamListenSocket { m_HSteamListenSocket = handle }, remote);
                }
            }
            foreach (var connection in new List<Connection>(connections.Values))
            {
                if (connection.connecting != null)
                {
                    if (!connection.connecting.IsCompleted)
                    {
                        continue;
                    }
                    bool failed = !connection.connecting.IsCompletedSuccessfully;
                    connection.connecting = null;
                    if (failed)
                    {
                        problem(connection, "could not connect to " + connection.remote);
                        continue;
                    }
                    connection.socket.Blocking = false;
                }
                if (connection.state != ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connecting
                    && connection.state != ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected)
                {
                    continue;
                }
                if (connection.outputCount > 0)
                {
                    int sent = connection.socket.Send(connection.output, 0, connection.outputCount, SocketFlags.None, out SocketError error);
                    if (sent > 0)
                    {
                        Buffer.BlockCopy(connection.output, sent, connection.output, 0, connection.outputCount - sent);
                        connection.outputCount -= sent;
                    }
                }
                read(connection);
            }
        }

        static void read(Connection connection)
        {
            while (true)
            {
                if (connection.inputCount == connection.input.Length)
                {
                    Array.Resize(ref connection.input, connection.input.Length * 2);
                }
                int got = connection.socket.Receive(connection.input, connection.inputCount, connection.input.Length - connection.inputCount, SocketFlags.None, out SocketError error);
                if (error == SocketError.WouldBlock)
                {
                    break;
                }
                if (got <= 0)
                {
                    problem(connection, error == SocketError.Success ? "connection lost" : error.ToString());
                    return;
                }
                connection.inputCount += got;
                int offset = 0;
                while (connection.inputCount - offset >= 4)
                {
                    int size = BitConverter.ToInt32(connection.input, offset);
                    if (connection.inputCount - offset - 4 < size)
                    {
                        break;
                    }
                    byte kind = connection.input[offset + 4];
                    byte[] payload = connection.input.AsSpan(offset + 5, size - 1).ToArray();
                    offset += 4 + size;
                    if (kind == frameMessage)
                    {
                        connection.messages.Enqueue(payload);
                    }
                    else if (kind == frameAccepted)
                    {
                        setState(connection, ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_Connected);
                    }
                    else
                    {
                        connection.endDebug = Encoding.UTF8.GetString(payload);
                        setState(connection, ESteamNetworkingConnectionState.k_ESteamNetworkingConnectionState_ClosedByPeer);
                        return;
                    }
                }
                Buffer.BlockCopy(connection.input, offset, connection.input, 0, connection.inputCount - offset);
                connection.inputCount -= offset;
            }
        }
    }
}
