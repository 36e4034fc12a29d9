/*
 * Aggregate mode that, on every ModeUpdate, polls the controlled modes whose research is unlocked
 * and that have something under the cursor, letting each such mode run its own update. A true
 * return marks that mode as entered from here and switches the selector to it.
 */
using VisualElements;
using UnityEngine.UIElements;
using UnityEngine;

public class SuperTool : InteractionMode
{
    public InteractionMode[] controlledModes;
    public InteractionMode lastHighlightMode;

    public override ResearchId requiredResearch => ResearchId.Base;

    public override string GetUIID()
    {
        return "super-mode";
    }

    public override string GetEnglishName()
    {
        return "Super interaction mode";
    }

    public override bool ModeUpdate() // return true if switching to another mode
    {
        // check each
        bool somethingHighlighted = false;
        foreach (var mode in controlledModes)
        {
            if (PiperMain.p.game.world.data.researchData.getUnlocked(mode.requiredResearch) && mode.ObjectOfInterestUnderCursor())
            {
                somethingHighlighted = true;
                // When focus moves to a different mode, the previous one gets one more ModeUpdate
                // before being replaced.
                if (lastHighlightMode != null && lastHighlightMode != mode)
                {
                    lastHighlightMode.ModeUpdate();
                }
                lastHighlightMode = mode;
                if (mode.ModeUpdate())
                {
                    mode.cameFromSuperTool = true;
                    GameObject.FindObjectOfType<InteractionModeSelector>().SkipToMode(mode);
                    return true;
                }
            }
        }
        // With nothing hovered, the last mode gets a final update and both prompts are cleared.
        if (!somethingHighlighted)
        {
            if (lastHighlightMode != null)
            {
                lastHighlightMode.ModeUpdate();
                lastHighlightMode = null;
            }
            gameHud.ChangeLeftClickPrompt("", true);
            gameHud.ChangeRightClickPrompt("", true);
        }
        return false;
    }
}
