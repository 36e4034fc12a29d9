/*
 * Defines the unmanaged records for prop nodes and connection points; each starts with a
 * SlabHeader so slab allocators can store it and rebuild handles to it. A connection point names
 * its node through owner, and a node names its prop the same way. getPosition and
 * getForwardsDirection follow that chain through World and look up the prototype data that
 * PropPrototypes built, turning prop-local offsets into world space.
 */
using UnityEngine;


#pragma warning disable CS0649
public struct ConnectionPoint
{
    public SlabHeader slabHeader;

    public ConnectionPointType connectionType;
    public PipeType pipeType;

    FluidPrototypeId _staticItemType; // use the property

    public NodeHandle owner;

    public short distanceFromProducer; // <= 0 for non reachable
    /// <summary>
    /// Bit 0 holds satisfied and bit 1 holds consuming.
    /// </summary>
    byte flags;

    public sbyte _indexInOwner; // use the property

    // if null then not connected
    public ConnectionPointHandle connectedTo;
    public FluidPrototypeId currentItemType;

    public FluidPrototypeId staticItemType { readonly get { return _staticItemType; } private set { _staticItemType = value; } } // FluidPrototypeNone for non-source / intermediate

    /// <summary>
    /// The only public way to change staticItemType; it also sets world.data.dirty.
    /// </summary>
    public void setStaticItemType(World world, FluidPrototypeId type)
    {
        staticItemType = type;
        world.data.dirty = true;
    }

    /// <summary>
    /// Stored as sbyte, so values outside -128..127 wrap when cast.
    /// </summary>
    public int indexInOwner { get { return _indexInOwner; } set { _indexInOwner = (sbyte)value; } }

    public bool satisfied { get { return Bit.get(flags, 0); } set { Bit.set(ref flags, 0, value); } }

    public bool consuming { get { return Bit.get(flags, 1); } set { Bit.set(ref flags, 1, value); } }

    public ConnectionPointHandle getHandleToSelf()
    {
        // Rebuilds the handle from the header's index and player/generation word, matching the
        // handle that allocate returned for this slot.
        return ConnectionPointAllocator.convertHandle(SlabAllocator<ConnectionPoint>.fabricateHandleFromHeader(slabHeader));
    }

    public unsafe Vector3 getPosition(World world)
    {
        var _node = world.get(owner);
        var _prop = world.get(_node->owner);
        // world.get is used for both the node and the prop, so both owners must be live. The two
        // indexInOwner values select the node and the point in the prototype lists.
        var point = PropPrototypes.instance[_prop->prototypeId].nodes[_node->indexInOwner].connections[indexInOwner];

        var matrix = Quaternion.Euler(_prop->eulerRotation);
        return _prop->position + matrix * point.positionRelativeToProp;
    }

    public unsafe Vector3 getForwardsDirection(World world)
    {
        var _node = world.get(owner);
        var _prop = world.get(_node->owner);
        var point = PropPrototypes.instance[_prop->prototypeId].nodes[_node->indexInOwner].connections[indexInOwner];

        var matrix = Quaternion.Euler(_prop->eulerRotation);
        return matrix * point.directionRelativeToProp;
    }

    public ConnectionPointBody body()
    {
        return PiperMain.p.game.syncer.propSyncer.tryGet(getHandleToSelf());
    }
};
#pragma warning restore CS0169
#pragma warning restore CS0649

#pragma warning disable CS0649
public partial struct Node
{
    public SlabHeader slabHeader;

    public PropHandle owner;
    sbyte _indexInOwner;

    sbyte _connectionPointCount;

    /// <summary>
    /// Room for MAX_CONNECTION_POINT_COUNT entries of two uints each.
    /// </summary>
    unsafe fixed uint _connectionPoints[MAX_CONNECTION_POINT_COUNT * 2];

    public FluidPrototypeId bucketItem;
    public int bucketAmount;
    public bool bucketFilling;
    public bool bucketDraining;

    public bool satisfied; // when bucketAmount is normal for intermediate nodes (which have the bucket size == the required amount)

    public const int MAX_CONNECTION_POINT_COUNT = 10;
    public int indexInOwner { get { return _indexInOwner; } set { _indexInOwner = (sbyte)value; } }

    public int connectionPointCount { get { return _connectionPointCount; } private set { _connectionPointCount = (sbyte)value; } }

    /// <summary>
    /// Reads only connection point 0, so the node needs at least one connection point.
    /// </summary>
    public unsafe bool isIntermediateNode(World world)
    {
        // when a node doesn't connect to a single connection point it is part of the "pair" type
        var type = world.get(getConnectionPoint(0))->connectionType; // pair is assumed to have only one connection point
        return type == ConnectionPointType.IntermediateConnection;
    }
    public NodeHandle getHandleToSelf()
    {
        return NodeAllocator.convertHandle(SlabAllocator<Node>.fabricateHandleFromHeader(slabHeader));
    }

    public NodeBody body()
    {
        return PiperMain.p.game.syncer.propSyncer.tryGet(getHandleToSelf());
    }
};
#pragma warning restore CS0649
