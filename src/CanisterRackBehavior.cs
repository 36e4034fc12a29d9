/// <summary>
/// Refreshable loot behaviour bound to the canister rack prop prototype, adding nothing else.
/// </summary>
public unsafe class CanisterRackBehavior : RefreshableLootBehavior
{
    public CanisterRackBehavior() : base(PropPrototypeId.CanisterRack)
    {
    }
}
