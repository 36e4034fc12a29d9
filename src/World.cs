/*
 * Keeps a world's props, nodes and connection points in three slab allocators, beside the
 * WorldData header, and returns pointers to them by handle. free removes a prop's nodes through
 * NodeLogic before freeing the prop itself. save packs everything into one flat buffer ordered
 * WorldData, props, nodes, connection points, with each slab preceded by its byte size. load must
 * read back in that same order.
 */
using System;
using System.Collections.Generic;

public unsafe class World
{
    public PropAllocator props = new();
    public NodeAllocator nodes = new();
    public ConnectionPointAllocator connectionPoints = new();

    public WorldData data;

    // derived from the node graph by NodeLogic
    public HashSet<ConnectionPair> directedConnections = new();
    public HashSet<PipeLine> pipeLines = new();

    /// <summary>
    /// One-shot flag: the next load clears it and marks the game's syncer as not yet initially
    /// synced.
    /// </summary>
    public bool resetSyncerOnNextLoad = false;

    public Prop* get(PropHandle handle) => props.get(handle);
    public Node* get(NodeHandle handle) => nodes.get(handle);
    public ConnectionPoint* get(ConnectionPointHandle handle) => connectionPoints.get(handle);

    public Prop* tryGet(PropHandle handle) => props.tryGet(handle);
    public Node* tryGet(NodeHandle handle) => nodes.tryGet(handle);
    public ConnectionPoint* tryGet(ConnectionPointHandle handle) => connectionPoints.tryGet(handle);

    public Prop* tryGet(PropHandle handle, PropPrototypeId prototypeId)
    {
        Prop* prop = props.tryGet(handle);
        // Gives null both when the handle no longer resolves and when the prop exists but has a
        // different prototype.
        return prop != null && prop->prototypeId == prototypeId ? prop : null;
    }

    // frees the prop with its nodes and connection points; a prop already gone is left alone
    public void free(PropHandle handle)
    {
        Prop* prop = props.tryGet(handle);
        if (prop == null)
        {
            return;
        }
        for (int i = 0; i < prop->nodeCount; i++)
        {
            // The prop must still be allocated here, because getNode reads from it while each node
            // is removed.
            NodeLogic.removeNode(this, prop->getNode(i));
        }
        props.free(handle);
    }

    // one simulation tick
    public void update()
    {
        NodeLogic.updateIfNeeded(this);
        PropLogic.update(this);
    }

    // layout: WorldData, then for each allocator its size in bytes and its slabs
    public byte[] save()
    {
        // For example, a 64-byte WorldData with slabs of 100, 200 and 300 bytes gives 64 + 3 * 4 +
        // 600 = 676 bytes.
        byte[] bytes = new byte[sizeof(WorldData) + 3 * sizeof(int) + props.sizeInBytes + nodes.sizeInBytes + connectionPoints.sizeInBytes];
        fixed (byte* p = bytes)
        {
            *(WorldData*)p = data;
        }
        int offset = sizeof(WorldData);
        void write<T>(SlabAllocator<T> allocator) where T : unmanaged
        {
            BitConverter.TryWriteBytes(bytes.AsSpan(offset), allocator.sizeInBytes);
            allocator.writeToBytes(bytes, offset + sizeof(int));
            // Moves past the 4-byte size and the slab, so a 100-byte props slab advances offset by
            // 104 and the nodes header follows at once.
            offset += sizeof(int) + allocator.sizeInBytes;
        }
        write(props);
        write(nodes);
        write(connectionPoints);
        return bytes;
    }

    public void load(byte[] bytes)
    {
        fixed (byte* p = bytes)
        {
            data = *(WorldData*)p;
        }
        int offset = sizeof(WorldData);
        void read<T>(SlabAllocator<T> allocator) where T : unmanaged
        {
            int size = BitConverter.ToInt32(bytes, offset);
            allocator.loadFromBytes(bytes, offset + sizeof(int), size);
            offset += sizeof(int) + size;
        }
        read(props);
        read(nodes);
        read(connectionPoints);
        // Set after the raw copy, which would otherwise keep whatever dirty value was saved.
        data.dirty = true;
        if (resetSyncerOnNextLoad)
        {
            // Cleared before acting, so the syncer is reset for this one load only.
            resetSyncerOnNextLoad = false;
            PiperMain.p.game.syncer.initialSyncDone = false;
        }
    }
}
