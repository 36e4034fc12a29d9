/// <summary>
/// Which research is unlocked. Base needs no research; the debug cheat unlocks everything.
/// </summary>
public struct ResearchData
{
    ulong unlocked;
    public bool debugTechCheat;

    public bool getUnlocked(ResearchId id)
    {
        return id == ResearchId.Base || debugTechCheat || (unlocked & (1uL << (int)id)) != 0;
    }

    public void setUnlocked(ResearchId id, bool value)
    {
        SUtil.ReleaseAssert((int)id < 64);
        unlocked = value ? unlocked | (1uL << (int)id) : unlocked & ~(1uL << (int)id);
    }
}
