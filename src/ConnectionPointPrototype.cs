/// <summary>
/// Describes one connection point of a prop type: its role, fluid, pipe type, and position and
/// direction relative to the prop.
/// </summary>
public class ConnectionPointPrototype
{
    public ConnectionPointType connectionType;
    public FluidPrototypeId staticItemType;
    public PipeType pipeType;
    public Vec3f positionRelativeToProp;
    public Vec3f directionRelativeToProp;
}
