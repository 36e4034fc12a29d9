/*
 * Player identity that wraps a Guid and is compared and hashed by it. OtherPlayerSyncer treats
 * Empty, which is default(NetUid), as an unused player slot.
 */
using System;

public struct NetUid : IEquatable<NetUid>
{
    Guid guid;

    public NetUid(Guid guid)
    {
        this.guid = guid;
    }

    public static NetUid Empty => default;

    public static bool operator ==(NetUid a, NetUid b) => a.guid == b.guid;
    public static bool operator !=(NetUid a, NetUid b) => a.guid != b.guid;
    public bool Equals(NetUid other) => guid == other.guid;
    public override bool Equals(object obj) => obj is NetUid other && Equals(other);
    public override int GetHashCode() => guid.GetHashCode();
    public override string ToString() => guid.ToString();
}
