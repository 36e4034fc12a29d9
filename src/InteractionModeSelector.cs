/*
 * Owns the ordered list of interaction modes, builds a numbered toolbar for the visible ones, and
 * drives the active mode from a per-frame doUpdate call. The first doUpdate activates mode 0.
 * Later calls fall back to mode 0 when the active mode is locked, switch modes on the number keys
 * or V, then run the active mode's ModeUpdate. SkipToMode updates the toolbar selection, so
 * setupUi must build the toolbar before a toolbar-visible mode is activated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using VisualElements;

public class InteractionModeSelector : MonoBehaviour {
    public bool interactionActive = true;
    /// <summary>
    /// -1 means no mode has been activated yet, so there is nothing to deactivate and the lock
    /// check is skipped.
    /// </summary>
    private int currentModeIndex = -1;
    public List<InteractionMode> allModes;
    public UIDocument uiRoot;
    private ToolbarElement toolbar;
    /// <summary>
    /// Skips the locked-mode fallback and icon hiding in doUpdate; switching with the number keys
    /// still requires IsUnlocked.
    /// </summary>
    public bool DEBUG_UNLOCK = false;

    public void setupUi() {
        Debug.Log("Setup UI");
        var bottomCenter = uiRoot.rootVisualElement.Q<VisualElement>("bottom-center");
        
        if (toolbar != null)
            bottomCenter.Remove(toolbar);

        toolbar = new ToolbarElement { name = "mode-toolbar" };

        // Counts every mode, hidden ones too, so the label equals the mode's 1-based list position
        // and matches its number key: the third mode shows "3" and Alpha3 selects index 2.
        var i = 0;
        foreach (var mode in allModes) {
            i += 1;
            mode.SetupMode(uiRoot.rootVisualElement);
            if (mode.visibleOnToolbar) {
                var element = new VisualElement() { name = $"icon-{mode.uiID}" };
                element.AddToClassList("square-icon");
                element.style.backgroundImage = new StyleBackground(mode.toolbarSprite);
                element.Add(new Label { text = i.ToString() });
                toolbar.AddSelectableElementToArray(element);
            }
        }

        bottomCenter.Add(toolbar);
    }

    public void doUpdate() {
        var world = PiperMain.p.game.world;
        // On the first frame SkipToMode(0) runs with the index still -1, so mode 0 activates even
        // if it is locked.
        if (currentModeIndex == -1) {
            SkipToMode(0);
            return;
        }

        if (!interactionActive) return;
        if (!DEBUG_UNLOCK) {
            if (!allModes[currentModeIndex].IsUnlocked()) {
                SkipToMode(0);
                return;
            }

            for (var i = 0; i < allModes.Count; i++) {
                var mode = allModes[i];
                if (mode.visibleOnToolbar) {
                    var element = uiRoot.rootVisualElement.Q<VisualElement>($"icon-{mode.uiID}");
                    element.style.display = mode.IsUnlocked() ? DisplayStyle.Flex : DisplayStyle.None;
                }
            }
        }

        KeyCode[] decKeys = {
            KeyCode.Alpha1,
            KeyCode.Alpha2,
            KeyCode.Alpha3,
            KeyCode.Alpha4,
            KeyCode.Alpha5,
            KeyCode.Alpha6,
            KeyCode.Alpha7,
            KeyCode.Alpha8,
            KeyCode.Alpha9,
            KeyCode.Alpha0
        };
        // Keys map by list index, from Alpha1 for index 0 through Alpha0 for index 9, so only the
        // first ten modes are reachable.
        for (var i = 0; i < Mathf.Min(allModes.Count, decKeys.Length); i++) {
            if (InputFixed.GetKeyDown(decKeys[i]) && allModes.Count >= i && currentModeIndex != i &&
                allModes[i].IsUnlocked() && allModes[i].visibleOnToolbar) {
                SkipToMode(i);
                return;
            }
        }

        // Pressing V while pipe vision is active returns to mode 0; otherwise it switches to the
        // first PipeVisionInteractionMode in the list.
        if (InputFixed.GetKeyDown(KeyCode.V)) {
            for (var i = 0; i < allModes.Count; i++) {
                if (allModes[i] is PipeVisionInteractionMode) {
                    if (currentModeIndex == i) {
                        SkipToMode(0);
                        break;
                    }

                    SkipToMode(i);
                    break;
                }
            }
        }

        if (allModes[currentModeIndex] != null) {
            allModes[currentModeIndex].ModeUpdate();
        }
    }

    public void SkipToMode(int mode) {
        var m = allModes[mode];
        if (currentModeIndex != -1 && !m.IsUnlocked()) {
            // Cannot activate something that's locked if
            // switching from another mode
            return;
        }
        if (currentModeIndex != -1)
            allModes[currentModeIndex].DeactivateMode();

        m.ActivateMode();
        if (m.visibleOnToolbar)
            toolbar.SelectByIndex(allModes.FindAll(x => x.visibleOnToolbar).IndexOf(m));
        currentModeIndex = mode % allModes.Count;
    }

    public void SkipToMode(InteractionMode mode) {
        for (int i = 0; i < allModes.Count; i++) {
            if (allModes[i] == mode) {
                SkipToMode(i);
                break;
            }
        }
    }

    /// <summary>
    /// Restarts the current mode in place; does nothing before the first activation.
    /// </summary>
    public void ResetMode() {
        if (currentModeIndex == -1) return;
        var mode = allModes[currentModeIndex];
        mode.DeactivateMode();
        mode.ActivateMode();
        if (mode.visibleOnToolbar)
            toolbar.SelectByIndex(allModes.FindAll(x => x.visibleOnToolbar).IndexOf(mode));
    }
}
