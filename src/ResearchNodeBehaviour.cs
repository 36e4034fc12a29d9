/*
 * Live view of a research node prop. It lights an active indicator when the node's research is
 * unlocked, hides connection point models that carry no static fluid type, and builds tooltips
 * showing fluid needs, the required upgrade item, the research name and its description. Update
 * refreshes only on one tick in twelve.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;
using static PropLogic;

public class ResearchNodeBehaviour : PropBehaviour
{
    [FormerlySerializedAs("startingResearchId")]
    [SerializeField] public ResearchId editorOnly_startingResearchId;
    public BaseIndicator activeIndicator;

    public ResearchNodeBehaviour() : base(PropPrototypeId.ResearchNode)
    {
    }

    private unsafe void UpdateActiveIndicator()
    {
        // Reads through propHandle.p, so the prop must still exist when this runs.
        bool unlocked = PiperMain.p.game.world.data.researchData.getUnlocked(propHandle.p->data.researchNode.researchId);
        activeIndicator.SetState(unlocked, false);
    }

    public override unsafe void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        // Includes inactive children so points hidden by an earlier reset are re-evaluated; the
        // parent object is toggled, not the body itself.
        ConnectionPointBody[] parents = GetComponentsInChildren<ConnectionPointBody>(true);
        foreach (var p in parents)
        {
            bool isNothing = p.getConnectionPoint()->staticItemType == FluidPrototypeId.None;
            p.transform.parent.gameObject.SetActive(!isNothing);
        }

        activeIndicator.Init(true);
    }

    public override void Update()
    {
        ulong modulo = 12;
        // Staggers work across nodes: an instance id of 25 gives 25 % 12 = 1, so that node
        // refreshes on ticks 1, 13, 25 and so on.
        if ((ulong)gameObject.GetInstanceID() % modulo != PiperMain.p.game.world.data.currentTick % modulo) return;
        
        updateVisualisation();

        if (activeIndicator != null)
            UpdateActiveIndicator();

    }

    public static unsafe TooltipElement staticCreateTooltip(PropHandle propHandle)
    {
        TooltipElement container = baseStaticCreateTooltip(propHandle);

        addActiveStatusTooltip(container);
        
        addFluidOnlyNeedTooltip(propHandle, container, true);
        //Inventory item type
        Prop* prop = propHandle.p;
        // The item comes from upgrade slot 0 of the prototype; staticUpdateTooltip later reads the
        // same slot through getUpgraded(0).
        InventoryItemPrototypeId itemType = PropPrototypes.instance[prop->prototypeId].upgradeSlots[0].itemType;
        StatusElement itemNeed = new StatusElement() { name = "itemNeed" };
        itemNeed.AddToClassList("tooltip_list_item");
        itemNeed.title = $"Item {itemType}";
        // Starts as missing; staticUpdateTooltip replaces the text and correctness on every
        // refresh.
        itemNeed.status = $"Missing";
        itemNeed.SetCorrectness(false);
        container.Add(itemNeed);

        var researchname = new Label() { name = "researchname" };
        researchname.text = $"{propHandle.p->data.researchNode.researchId}";
        researchname.AddToClassList("hudtext");
        container.Add(researchname);

        var unlocks = new Label() { name = "unlocks" };
        // Requires a description entry for every research id a node can hold, since the lookup is
        // by indexer.
        unlocks.text = $"{Constants.researchDescriptions[propHandle.p->data.researchNode.researchId]}";
        unlocks.AddToClassList("hudtext");
        container.Add(unlocks);

        return container;
    }

    public static unsafe void staticUpdateTooltip(PropHandle propHandle, TooltipElement tooltip)
    {
        baseStaticUpdateTooltip(propHandle, tooltip);
        updateFluidOnlyNeedTooltip(propHandle, tooltip);
        Prop* prop = propHandle.p;
        bool researchUnlocked = PiperMain.p.game.world.data.researchData
            .getUnlocked(prop->data.researchNode.researchId);

        bool itemPresent = prop->getUpgraded(0);
        // Set inventory item type status
        tooltip.Q<StatusElement>("itemNeed").SetCorrectness(itemPresent);
        tooltip.Q<StatusElement>("itemNeed").status = itemPresent ? "Present" : "Missing";
        
        // Set the status element sign
        tooltip.Q<StatusElement>("satisfied").status = researchUnlocked ? "Active" : "Inactive";
        tooltip.Q<StatusElement>("satisfied").SetCorrectness(researchUnlocked);
    }

}
