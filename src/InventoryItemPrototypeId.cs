/// <summary>
/// Inventory item ids, stored in one byte. None, Null and INVALID share value zero, and MAX_VALUE
/// is 25.
/// </summary>
public enum InventoryItemPrototypeId : byte
{
    None,
    Obtainium, Platform, LightUnit, GreenSlate, Socket, OverrideModule, HackSpike, PowerCell, CapacityBottle,
    DisintegratorCharge, PlasmaCell, Substrate, IndexProcessor, EnduranceProcessor, GoalProcessor,
    MAX_VALUE = 25,
    Null = None, INVALID = None,
}
