/*
 * A movable lamp prop that turns its light on at every visualisation reset. It can always be
 * disintegrated for free, and the request is queued as an input action.
 */
using UnityEngine;

public class PlaceableLampBehavior : PropBehaviour, IAmMovable, IDisintegrate
{
	public PlaceableLampBehavior() : base(PropPrototypeId.PlaceableLamp) { }

	public PropHandle GetHandle()
	{
		return propHandle;
	}

	public override void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		// Only the first Light found among the children is enabled.
		GetComponentInChildren<Light>().enabled=true;
	}

	public void Disintegrate(InteractionMode interactionMode) {
		PiperMain.p.game.inputActionManager.add(new DisintegrateData {
			prop=new PropNetworkIdentifier(this),
		});
	}

	public bool CanBeDisintegrated(InteractionMode interactionMode) {
		// No charge is needed, and GetCost reports None to match.
		return true;
	}

	public InventoryItemPrototypeId GetCost(InteractionMode interactionMode) {
		return InventoryItemPrototypeId.None;
	}

	public GameObject GetGameObject() {
		return gameObject;
	}
}
