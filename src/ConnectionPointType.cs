/// <summary>
/// The role of a connection point: input, output, or intermediate link.
/// </summary>
public enum ConnectionPointType : byte
{
    Input,
    Output,
    IntermediateConnection,
}
