/// <summary>
/// Reference wrapper, so one value-type instance can be shared and mutated through several holders.
/// </summary>
public class BoxStruct<T> where T : struct
{
    public T v;
    public BoxStruct(T v)
    {
        this.v = v;
    }
}
