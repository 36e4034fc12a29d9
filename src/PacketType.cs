// First field of every message between server and client, so that the receiver knows what follows.
public enum PacketType
{
    ClientToServer,
    ClientAuth,
    ServerToClient,
    WorldFragment,
}
