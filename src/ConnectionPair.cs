using System;

// one pipe link, oriented with the flow: a is the end nearer to the producer
public unsafe struct ConnectionPair : IEquatable<ConnectionPair>
{
    public ConnectionPointHandle a;
    public ConnectionPointHandle b;

    public static ConnectionPair Null => default;

    public ConnectionPair(World world, ConnectionPointHandle a, ConnectionPointHandle b)
    {
        if (orderKey(world, b) < orderKey(world, a))
        {
            (a, b) = (b, a);
        }
        this.a = a;
        this.b = b;
    }

    // distance from the producer first (unreached last), then the slot, so either argument order gives the same pair
    static long orderKey(World world, ConnectionPointHandle h)
    {
        int distance = world.get(h)->distanceFromProducer;
        return ((long)(distance < 0 ? int.MaxValue : distance) << 32) | (uint)h.real.v;
    }

    public static bool operator ==(ConnectionPair x, ConnectionPair y) => x.Equals(y);
    public static bool operator !=(ConnectionPair x, ConnectionPair y) => !x.Equals(y);
    public bool Equals(ConnectionPair other) => a == other.a && b == other.b;
    public override bool Equals(object obj) => obj is ConnectionPair other && Equals(other);
    public override int GetHashCode() => HashCode.Combine(a, b);
}
