/// <summary>
/// Pairs an inventory item prototype id with an integer group, and nothing more.
/// </summary>
public class UpgradeSlotPrototype
{
    public InventoryItemPrototypeId itemType;
    public int group;
}
