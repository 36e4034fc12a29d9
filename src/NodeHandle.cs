using System;

public unsafe struct NodeHandle : IEquatable<NodeHandle>
{
    public SlabHandle real;

    // resolves in the game's world; null when the handle is null or dangling
    public Node* p => PiperMain.p.game.world.tryGet(this);

    public static bool operator ==(NodeHandle a, NodeHandle b) => a.Equals(b);
    public static bool operator !=(NodeHandle a, NodeHandle b) => !a.Equals(b);

    public bool Equals(NodeHandle other) => real.Equals(other.real);
    public override bool Equals(object obj) => obj is NodeHandle other && Equals(other);
    public override int GetHashCode() => real.GetHashCode();
}
