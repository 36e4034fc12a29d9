using System;

// Sent by the client every update: who it is, the last world snapshot it loaded, its player and the actions the server
// has not yet acknowledged (an empty slot has sequenceNumber 0).
public unsafe struct ClientToServerPacket
{
    public const int MAX_ACTIONS = 15;

    public PacketType packetType;
    public NetUid clientConnectionId;
    public uint lastWorldPacketIndex;
    public PlayerData playerData;
    fixed byte actions[MAX_ACTIONS * 80];

    public InputAction this[int i]
    {
        get
        {
            SUtil.ReleaseAssert(i >= 0 && i < MAX_ACTIONS);
            fixed (byte* p = actions)
            {
                return ((InputAction*)p)[i];
            }
        }
        set
        {
            SUtil.ReleaseAssert(i >= 0 && i < MAX_ACTIONS);
            fixed (byte* p = actions)
            {
                ((InputAction*)p)[i] = value;
            }
        }
    }
}
