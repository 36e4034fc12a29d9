/// <summary>
/// Kinds of connection between levels; Door is the only one.
/// </summary>
public enum LevelConnectionType
{
    Door,
}
