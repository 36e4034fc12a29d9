/// <summary>
/// The game's one-shot sound effects, updated each tick by PiperGame. Nothing in the game plays one yet, so there is
/// nothing to update.
/// </summary>
public class SoundEffectManager
{
    public void doUpdate()
    {
    }
}
