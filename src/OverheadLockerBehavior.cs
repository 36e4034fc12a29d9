/// <summary>
/// Refreshable loot container bound to the OverheadLocker prototype, with all logic inherited from
/// RefreshableLootBehavior.
/// </summary>
public class OverheadLockerBehavior : RefreshableLootBehavior
{
	public OverheadLockerBehavior() : base(PropPrototypeId.OverheadLocker) { }
}
