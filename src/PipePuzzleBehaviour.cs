/*
 * Keeps every indicator under indicatorTransform in step with whether the prop's first node is
 * satisfied. resetVisualisation collects and initialises the indicators, and updateVisualisation
 * pushes the current state each time it runs. Because updateVisualisation reads the cached array,
 * a reset must happen first.
 */
using UnityEngine;

public class PipePuzzleBehaviour : PropBehaviour
{
	public Transform indicatorTransform;

	private BaseIndicator[] indicators;

	public PipePuzzleBehaviour() : base(PropPrototypeId.PipePuzzle) { }

	public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
	{
		base.resetVisualisation(isNewlyPlacedByPlayer);
		// The array is cached here so that each update does not search the hierarchy again.
		indicators=indicatorTransform.GetComponentsInChildren<BaseIndicator>();
		foreach(BaseIndicator indicator in indicators)
		{
			indicator.Init(myNodeBodies[0].getNode()->satisfied);
		}
	}

	public override unsafe void updateVisualisation()
	{
		base.updateVisualisation();
		foreach(BaseIndicator indicator in indicators)
		{
			indicator.SetState(myNodeBodies[0].getNode()->satisfied,false);
		}
	}
}
