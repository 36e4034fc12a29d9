using System;

public unsafe struct ConnectionPointHandle : IEquatable<ConnectionPointHandle>
{
    public SlabHandle real;

    public static ConnectionPointHandle Null => default;

    // resolves in the game's world; null when the handle is null or dangling
    public ConnectionPoint* p => PiperMain.p.game.world.tryGet(this);

    public ConnectionPoint* tryGetPointer()
    {
        return p;
    }

    public static bool operator ==(ConnectionPointHandle a, ConnectionPointHandle b) => a.Equals(b);
    public static bool operator !=(ConnectionPointHandle a, ConnectionPointHandle b) => !a.Equals(b);
    // `h == null` is true for a null or dangling handle
    public static bool operator ==(ConnectionPointHandle a, ConnectionPoint* b) => a.tryGetPointer() == b;
    public static bool operator !=(ConnectionPointHandle a, ConnectionPoint* b) => a.tryGetPointer() != b;

    public bool Equals(ConnectionPointHandle other) => real.Equals(other.real);
    public override bool Equals(object obj) => obj is ConnectionPointHandle other && Equals(other);
    public override int GetHashCode() => real.GetHashCode();
}
