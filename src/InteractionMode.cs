/*
 * Base for the toolbar's interaction modes. A mode is a MonoBehaviour that stays disabled until
 * ActivateMode, reports the research it needs, and clears the HUD's click prompts and tooltip in
 * DeactivateMode.
 */
using UnityEngine;

public abstract class InteractionMode : MonoBehaviour {
    public bool visibleOnToolbar = true;
    public Sprite toolbarSprite;
    public float interactDistance = 5;
    [HideInInspector]
    public bool cameFromSuperTool;
    private GameHud _gameHud;

    public abstract ResearchId requiredResearch { get; }
    public abstract string GetUIID();
    public abstract string GetEnglishName();

    public string uiID => GetUIID();

    /// <summary>
    /// Looked up on first use and cached; the lookup runs again on each access while no GameHud
    /// exists.
    /// </summary>
    protected GameHud gameHud {
        get {
            if (_gameHud == null) _gameHud = FindFirstObjectByType<GameHud>();
            return _gameHud;
        }
    }

    public bool IsUnlocked() {
        // Reads research from the current game's world, so it needs a running game.
        return PiperMain.p.game.world.data.researchData.getUnlocked(requiredResearch);
    }

    /// <summary>
    /// Disabling the component keeps Unity from calling its Update until ActivateMode sets enabled
    /// again.
    /// </summary>
    public virtual void SetupMode(UnityEngine.UIElements.VisualElement root) {
        enabled = false;
    }

    public virtual void ActivateMode() {
        enabled = true;
    }

    public virtual void DeactivateMode() {
        enabled = false;
        gameHud.ChangeLeftClickPrompt("", true);
        gameHud.ChangeRightClickPrompt("", true);
        gameHud.SetTooltipValues(false, interactDistance, TooltipVisibilityFlags.Normal);
    }

    public virtual bool ModeUpdate() {
        return false;
    }

    public virtual bool ObjectOfInterestUnderCursor() {
        return false;
    }
}
