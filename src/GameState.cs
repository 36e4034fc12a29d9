/// <summary>
/// Names the game's top-level modes: menus, local play or loading, joining, and replay playback.
/// </summary>
public enum GameState
{
    MainMenu,
    Main,
    Local,
    LocalLoad,
    Join,
    PlayReplay,
}
