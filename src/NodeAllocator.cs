/// <summary>
/// Typed wrapper over SlabAllocator&lt;Node&gt;. allocate bumps the context's per-player
/// generation, wrapping within 24 bits, and stamps it together with the player index on the new
/// slab. get, tryGet and free unwrap NodeHandle.
/// </summary>
public unsafe class NodeAllocator : SlabAllocator<Node>
{
    public NodeHandle allocate(AllocatorContext context)
    {
        context.data.perPlayerGeneration = (context.data.perPlayerGeneration + 1) & 0xFFFFFF;
        return convertHandle(allocate(context.data.playerIndex, context.data.perPlayerGeneration));
    }

    public Node* get(NodeHandle handle)
    {
        return get(handle.real);
    }

    public Node* tryGet(NodeHandle handle)
    {
        return tryGet(handle.real);
    }

    public void free(NodeHandle handle)
    {
        free(handle.real);
    }

    public static NodeHandle convertHandle(SlabHandle handle)
    {
        return new NodeHandle { real = handle };
    }
}
