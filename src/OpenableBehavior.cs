/*
 * Refreshes an optional open socket every frame and lets the player disintegrate the prop for one
 * disintegrator charge. Disintegration is not applied here; it is queued as an input action that
 * names this prop.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class OpenableBehavior : PropBehaviour, IDisintegrate
{
	public ItemSocket openSocket;

	public OpenableBehavior(PropPrototypeId id) : base(id) { }

	public override unsafe void Update()
	{
		if(openSocket==null)
		{
			return;
		}

		// Skips the refresh when the handle no longer resolves to a prop of this behaviour's
		// prototype.
		Prop* prop=PiperMain.p.game.world.tryGet(propHandle,PropPrototypeId);

		if(prop==null)
		{
			return;
		}

		openSocket.UpdateVisuals();
	}

	public void Disintegrate(InteractionMode interactionMode) {
		// Only a request is queued, so the prop stays in the world until the input action is
		// processed.
		PiperMain.p.game.inputActionManager.add(new DisintegrateData {
			prop=new PropNetworkIdentifier(this),
		});
	}

	public bool CanBeDisintegrated(InteractionMode interactionMode) {
		// Only checks that at least one charge is held; no charge is removed here.
		return PiperMain.p.game.world.data.inventory.getCount(InventoryItemPrototypeId.DisintegratorCharge)>0;
	}

	public InventoryItemPrototypeId GetCost(InteractionMode interactionMode) {
		return InventoryItemPrototypeId.DisintegratorCharge;
	}

	public GameObject GetGameObject() {
		return gameObject;
	}
}
