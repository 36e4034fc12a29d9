// the world's state besides its allocators; blittable, so save() copies it raw
public struct WorldData
{
    public bool dirty; // the node graph changed: NodeLogic recomputes the flow
    public ulong currentTick;
    public PlayerDataList players;
    public Inventory inventory;
    public ResearchData researchData;
    public GoalData goalData;
}
