// Sent by the server to each client every tick: the client's player index (-1 until it has a slot), the last of its
// actions received and processed, and where every player is.
public struct ServerToClientPacket
{
    public PacketType packetType;
    public int playerIndex;
    public int lastActionReceivedByServerIndex;
    public int lastActionProcessedByServerIndex;
    public BasicPlayerDataList players;
}
