/*
 * Button on a prop that queues a DisintegrateData action for its owner prop once FixFoamHarvesting
 * research is unlocked. An optional indicator mirrors whether that research is unlocked.
 */
using System;
using UnityEngine;

public class ConvertLootableButton : MachinePart, IInteractable
{
    public BaseIndicator convertableIndicator;

    /// <summary>
    /// The single research gate read by every method here.
    /// </summary>
    ResearchId neededId = ResearchId.FixFoamHarvesting;

    public override void resetVisualization()
    {
        base.resetVisualization();
        if (convertableIndicator == null)
        {
            return;
        }
        var researchUnlocked = PiperMain.p.game.world.data.researchData.getUnlocked(neededId);
        // On reset, Init sets the indicator's starting state; updateVisualization later changes it
        // with SetState.
        convertableIndicator.Init(researchUnlocked);
    }

    public override void updateVisualization()
    {
        base.updateVisualization();
        if (convertableIndicator == null)
        {
            return;
        }
        var researchUnlocked = PiperMain.p.game.world.data.researchData.getUnlocked(neededId);
        convertableIndicator.SetState(researchUnlocked);
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        bool researchUnlocked = PiperMain.p.game.world.data.researchData.getUnlocked(neededId);
        text = researchUnlocked ? "Convert" : "Research required FixFoamHarvesting";
        actionEnabled = researchUnlocked;
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        // IsInteractable always returns true, so the research gate is enforced here. While the
        // research is locked, the interaction does nothing.
        if (!PiperMain.p.game.world.data.researchData.getUnlocked(neededId))
        {
            return;
        }
        PiperMain.p.game.inputActionManager.add(new DisintegrateData()
        {
            prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>()),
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

    public float interactionTime()
    {
        // A fixed interaction time of one second, unlike the configurable times of collectable
        // parts.
        return 1.0f;
    }
}
