/// <summary>
/// How many of each item the players own. Part of WorldData, so it is copied raw.
/// </summary>
public unsafe struct Inventory
{
    const int size = 32;
    fixed int counts[size];

    public int getCount(InventoryItemPrototypeId id)
    {
        return counts[(byte)id];
    }

    public void adjustCount(InventoryItemPrototypeId id, int delta)
    {
        counts[(byte)id] += delta;
        SUtil.ReleaseAssert(counts[(byte)id] >= 0, $"negative count of {id}");
    }
}
