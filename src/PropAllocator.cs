/// <summary>
/// Prop-typed wrapper over the slab allocator. Each allocation bumps the context's per-player
/// generation, wrapped to 24 bits so that 0xFFFFFF rolls to 0, and tags the slot with the player
/// index and generation.
/// </summary>
public unsafe class PropAllocator : SlabAllocator<Prop>
{
    public PropHandle allocate(AllocatorContext context)
    {
        context.data.perPlayerGeneration = (context.data.perPlayerGeneration + 1) & 0xFFFFFF;
        return convertHandle(allocate(context.data.playerIndex, context.data.perPlayerGeneration));
    }

    public Prop* get(PropHandle handle)
    {
        return get(handle.real);
    }

    public Prop* tryGet(PropHandle handle)
    {
        return tryGet(handle.real);
    }

    public void free(PropHandle handle)
    {
        free(handle.real);
    }

    public static PropHandle convertHandle(SlabHandle handle)
    {
        return new PropHandle { real = handle };
    }
}
