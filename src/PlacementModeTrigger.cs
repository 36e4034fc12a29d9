/*
 * World object the player interacts with to enter prop placement mode for one prop type. Each
 * frame it computes a state from research and cost: 0 is locked, 1 is unlocked but unaffordable,
 * and 2 is affordable. When the state changes it shows the matching indicator object and tweens a
 * child light to that state's colour. Interacting sets the placer interaction's target and jumps
 * the mode selector straight to it.
 */
using DG.Tweening;
using UnityEngine;

public class PlacementModeTrigger : MonoBehaviour, IInteractable, TooltipProvider
{
    public PropPrototypeId whatToPlace;
    public ResearchId enablingResearch = ResearchId.Base;

    public GameObject availableObject;
    public GameObject lockedObject;
    public GameObject cantAffordGameObject;

    public Color availableColor = Color.lawnGreen;
    public Color lockedColor = Color.red;
    public Color cantAffordColor = Color.orange;

    public int lastState;

    private Tween colorTween;

    private void OnEnable()
    {
        // Storing -1 with force hides all three indicators and leaves the colour alone, so the
        // next Update always sees a change and applies the real state.
        SetState(-1, true);
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Start Placing";
        var data = PiperMain.p.game.world.data;
        actionEnabled = data.researchData.getUnlocked(enablingResearch);
        // A locked trigger disables the action but gives no error text.
        errorMessage = "";
    }

    public void Interact(InteractionMode interactionMode)
    {
        var interaction = FindObjectOfType<ObjectPlacerInteraction>();
        interaction.cameFromSuperTool = true;
        interaction.currentlyPlacing = whatToPlace;
        
        var selector = FindObjectOfType<InteractionModeSelector>(); 
        selector.SkipToMode(interaction);
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        var data = PiperMain.p.game.world.data;
        return data.researchData.getUnlocked(enablingResearch);
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    private void Update()
    {
        var world = PiperMain.p.game.world;
        int state = 0;
        var cost = PropPrototypes.instance[whatToPlace].craftCost;
        var type = InventoryItemPrototypeId.Obtainium;
        if (world.data.researchData.getUnlocked(enablingResearch)) state = 1;
        // Affordability counts only Obtainium and is checked only once unlocked, so a cost of 5
        // with 3 held stays at state 1.
        if (state == 1 && world.data.inventory.getCount(type) >= cost) state = 2;
        SetState(state);
    }

    private void SetState(int newState, bool force = false)
    {
        if (newState == lastState && !force) return;
        lastState = newState;

        if (availableObject != null) availableObject.SetActive(newState == 2);
        if (cantAffordGameObject != null) cantAffordGameObject.SetActive(newState == 1);
        if (lockedObject != null) lockedObject.SetActive(newState == 0);

        switch (newState)
        {
            case 0: TweenColorTo(lockedColor); break;
            case 1: TweenColorTo(cantAffordColor); break;
            case 2: TweenColorTo(availableColor); break;
        }
    }

    private void TweenColorTo(Color color)
    {
        if (GetComponentInChildren<Light>() == null) return;

        // Kills the running tween first so that two colour tweens never compete over the same
        // light.
        if (colorTween != null) colorTween.Kill();
        colorTween = GetComponentInChildren<Light>()
            .DOColor(color, 1);
    }

    public TooltipElement createTooltip()
    {
        var tooltip = new TooltipElement();
        PropPrototypes.AddPropTooltipWithCostAndTech(tooltip, whatToPlace, enablingResearch, 
            PropPrototypes.instance[whatToPlace].craftCost);
        return tooltip;
    }

    public void updateTooltip(TooltipElement tooltip)
    {
    }
}
