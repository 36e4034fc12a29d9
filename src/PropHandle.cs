using System;

public unsafe struct PropHandle : IEquatable<PropHandle>
{
    public SlabHandle real;

    public static PropHandle Null => default;

    // resolves in the game's world; null when the handle is null or dangling
    public Prop* p => PiperMain.p.game.world.tryGet(this);

    public static bool operator ==(PropHandle a, PropHandle b) => a.Equals(b);
    public static bool operator !=(PropHandle a, PropHandle b) => !a.Equals(b);
    // `h == null` is true for a null or dangling handle
    public static bool operator ==(PropHandle a, Prop* b) => a.p == b;
    public static bool operator !=(PropHandle a, Prop* b) => a.p != b;

    public bool Equals(PropHandle other) => real.Equals(other.real);
    public override bool Equals(object obj) => obj is PropHandle other && Equals(other);
    public override int GetHashCode() => real.GetHashCode();
}
