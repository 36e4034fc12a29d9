/// <summary>
/// Holds one AllocatorContextData value in a public field.
/// </summary>
public class AllocatorContext
{
    public AllocatorContextData data;
}
