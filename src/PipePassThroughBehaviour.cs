/*
 * On every visualisation reset, places the Start and End child transforms of a pass-through pipe
 * at the positions and rotations stored in the prop's passthrough data.
 */
using UnityEngine;

public class PipePassThroughBehaviour : PropBehaviour
{
	public FluidPrototypeId editorOnly_fluidType;

	public PipePassThroughBehaviour() : base(PropPrototypeId.PipePassThrough) { }

	public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		// transform.Find looks up direct children by name, so the object must have children called
		// Start and End.
		transform.Find("Start").position=propHandle.p->data.passthrough.pos1;
		transform.Find("End").position=propHandle.p->data.passthrough.pos2;
		transform.Find("Start").eulerAngles=propHandle.p->data.passthrough.rot1;
		transform.Find("End").eulerAngles=propHandle.p->data.passthrough.rot2;
	}

	public PropHandle GetHandle()
	{
		return propHandle;
	}
}
