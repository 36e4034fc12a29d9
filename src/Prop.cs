/*
 * Prop record kept in a slab allocator: prototype, transform, up to six node handles packed as raw
 * words, upgrade flags and the per-family PropData union.
 */
#pragma warning disable CS0649
public unsafe struct Prop
{
    public SlabHeader slabHeader;

    public PropPrototypeId prototypeId;
    public Vec3f position;
    public Vec3f eulerRotation;

    public const int MAX_NODE_COUNT = 6;
    fixed uint _nodes[MAX_NODE_COUNT * 2];
    sbyte _nodeCount;
    int upgradeBits;

    public PropData data;

    public int nodeCount { get { return _nodeCount; } private set { _nodeCount = (sbyte)value; } }

    public NodeHandle getNode(int i)
    {
        SUtil.DebugAssert(i < nodeCount);
        // Node i occupies words 2i and 2i+1, which hold the handle's value and its player index
        // and generation.
        return new NodeHandle { real = { v = (int)_nodes[i * 2], _playerIndexAndGeneration = _nodes[i * 2 + 1] } };
    }

    public void setNode(int i, NodeHandle node)
    {
        SUtil.ReleaseAssert(i < MAX_NODE_COUNT);
        _nodes[i * 2] = (uint)node.real.v;
        _nodes[i * 2 + 1] = node.real._playerIndexAndGeneration;
        // The count tracks the highest slot written, so setting slot 3 first makes nodeCount 4.
        nodeCount = System.Math.Max(nodeCount, i + 1);
    }

    public bool getUpgraded(int slot) { return Bit.get(upgradeBits, slot); }

    public void setUpgraded(int slot, bool upgraded) { Bit.set(ref upgradeBits, slot, upgraded); }

    public PropHandle getHandleToSelf()
    {
        return PropAllocator.convertHandle(SlabAllocator<Prop>.fabricateHandleFromHeader(slabHeader));
    }
}
#pragma warning restore CS0649
