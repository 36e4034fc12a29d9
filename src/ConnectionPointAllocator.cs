/// <summary>
/// A slab allocator for connection points that wraps each SlabHandle in a ConnectionPointHandle.
/// allocate advances the context's per-player generation modulo 2^24 before allocating with it, so
/// the stored value is the last one used; for example, 0xFFFFFF wraps to 0. get, tryGet and free
/// unwrap the handle back to the slab handle.
/// </summary>
public unsafe class ConnectionPointAllocator : SlabAllocator<ConnectionPoint>
{
    public ConnectionPointHandle allocate(AllocatorContext context)
    {
        context.data.perPlayerGeneration = (context.data.perPlayerGeneration + 1) & 0xFFFFFF;
        return convertHandle(allocate(context.data.playerIndex, context.data.perPlayerGeneration));
    }

    public ConnectionPoint* get(ConnectionPointHandle handle)
    {
        return get(handle.real);
    }

    public ConnectionPoint* tryGet(ConnectionPointHandle handle)
    {
        return tryGet(handle.real);
    }

    public void free(ConnectionPointHandle handle)
    {
        free(handle.real);
    }

    public static ConnectionPointHandle convertHandle(SlabHandle handle)
    {
        return new ConnectionPointHandle { real = handle };
    }
}
