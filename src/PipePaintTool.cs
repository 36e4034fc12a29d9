/*
 * Paint mode entry that needs only base research; its ModeUpdate does nothing and always returns
 * false, so it never requests a mode switch.
 */
using Pipeliner.Magic;
using UnityEngine;
using Utility;
using VisualElements;

public class PipePaintTool : InteractionMode {
    public LayerMask pipeLayer;
    public float interactionRange = 10f;
    public override ResearchId requiredResearch => ResearchId.Base;

    public override string GetUIID() {
        return "paint-mode";
    }

    public override string GetEnglishName() {
        return "Paint mode";
    }

    public override bool ModeUpdate() {
        return false;
    }
}
