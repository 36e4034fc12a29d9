/*
 * Always-enabled button that queues a CycleGoalSinkInputData action naming its owner prop. The
 * change goes through the input action queue rather than being applied here.
 */
using UnityEngine;

public class CycleRecipeButton : MachinePart, IInteractable
{
    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        actionEnabled = true;
        text = "Cycle input type";
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        PiperMain.p.game.inputActionManager.add(new CycleGoalSinkInputData()
        {
            goalSink = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>()),
        });
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject()
    {
       return this.gameObject;
    }
}
