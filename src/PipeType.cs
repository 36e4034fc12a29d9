/// <summary>
/// Pipe sizes stored in one byte; Normal and Small alias Standard and Micro.
/// </summary>
public enum PipeType : byte
{
    Standard,
    Micro,
    Normal = Standard,
    Small = Micro,
}
