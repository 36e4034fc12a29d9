/*
 * Shows one of several pipe mesh variants for a broken pipe prop. On each visual reset it
 * activates only the entry in pipeObjects whose index equals the junk mesh index stored in the
 * prop data, and hides all the others.
 */
using UnityEngine;

public unsafe class BrokenPipeBehaviour : PropBehaviour
{
    public GameObject[] pipeObjects;
    public int meshIndex = 0;

    public BrokenPipeBehaviour() : base(PropPrototypeId.BrokenPipe)
    {
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);

        var s = PiperMain.p.game.world.tryGet(propHandle, PropPrototypeId.BrokenPipe);
        for (var i = 0; i < pipeObjects.Length; i++) pipeObjects[i].SetActive(s->data.junk.meshIndex == i);
    }
}
