/// <summary>
/// Empty abstract base class with no members of its own.
/// </summary>
public abstract class SlabAllocator
{
}
