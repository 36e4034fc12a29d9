public enum InventoryItemPrototypeId : byte
{
    None,
    Obtainium, Platform, LightUnit, GreenSlate, Socket, OverrideModule, HackSpike, PowerCell, CapacityBottle,
    DisintegratorCharge, PlasmaCell, Substrate,
    // Fabricator recipe names, not items: outside the item table's 25 entries
    IndexProcessor = 25, EnduranceProcessor, GoalProcessor,
    MAX_VALUE,
    Null = None, INVALID = None,
}
