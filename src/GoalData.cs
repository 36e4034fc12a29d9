/// <summary>
/// Progress toward the ship's goals: research points for substrates, life support, places visited.
/// </summary>
public struct GoalData
{
    public float researchPointsProduced;
    public int substratesClaimed;
    public double lifeSupportPointsRemaining;
    public bool debugTechCheat;
    public bool hasBeenToLifeSupport;
    public bool hasBeenToSecurity;
    public bool hasBeenToSubstrateMaker;
    public bool lifeSupportHasBeenOverFirstThreshold;
}
