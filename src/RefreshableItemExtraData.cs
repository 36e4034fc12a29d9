public struct RefreshableItemExtraData
{
    public int maxAmount;
    public InventoryItemPrototypeId givenItem;
    public int amountPerPull;
    public ResearchId requiredId;
    public ulong nextRefreshTick; // ulong.MaxValue when nothing is refilling
    int collectedBits; // stored inverted: set means the item is there

    public bool getCollected(int i) { return Bit.get(collectedBits, i); }
    public void setCollected(int i, bool present) { Bit.set(ref collectedBits, i, present); }
}
