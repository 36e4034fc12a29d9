/*
 * Shared behaviour for hackable doors. The indicators track whether upgrade slot 0 is set, which
 * Interact requests when the door is hacked, and whether research has unlocked the door's access
 * level. ErrorMessage gates both the Hack action and the highlight state. Interact queues an input
 * action rather than changing the prop itself.
 */
using UnityEngine;

public abstract class DoorBehaviour : PropBehaviour, IInteractable, IGetHighlighted
{
    public BaseIndicator doorAnimIndicator;
    public BaseIndicator doorAccessPossibleIndicator;
    public Material[] sectorMaterials;
    
    public int _editorOnlySectorIndex;
    public HologramObject highlight;
    public BaseIndicator upgradedIndicator;
    public ResearchId _editorOnlyRequiredResearch = ResearchId.Base;

    protected DoorBehaviour(PropPrototypeId propPrototypeId) : base(propPrototypeId)
    {
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        unsafe
        {
            // Init and OverrideState both receive the stored state, so the door starts out
            // matching its data.
            doorAnimIndicator.Init(propHandle.p->getUpgraded(0));
            doorAnimIndicator.OverrideState(propHandle.p->getUpgraded(0));
            if (upgradedIndicator != null)
            {
                upgradedIndicator.Init(false);
            }

            if (doorAccessPossibleIndicator != null)
            {
                doorAccessPossibleIndicator.Init( PiperMain.p.game.world.data.researchData.getUnlocked(propHandle.p->data.door.accessLevel));
                doorAccessPossibleIndicator.OverrideState(PiperMain.p.game.world.data.researchData.getUnlocked(propHandle.p->data.door.accessLevel));
            }
            // Sector materials apply only when the stored sector index falls inside the array;
            // otherwise the children keep their current material.
            if(sectorMaterials.Length > propHandle.p->data.door.sectorIndex)
            {
                DoorSectorMaterialChanger[] childrenWithScript = GetComponentsInChildren<DoorSectorMaterialChanger>();
            
                foreach(var m in childrenWithScript)
                {
                    m.SetMaterial(sectorMaterials[propHandle.p->data.door.sectorIndex]);
                }
            }

            if (highlight != null)
            {
                highlight.SetState(false);
                highlight.HologramVisibility(false);
            }
        }
    }

    public override void Update()
    {
        unsafe
        {
            // These are re-read each frame so the indicators follow later changes to the upgrade
            // slot and to research.
            doorAnimIndicator.SetState(propHandle.p->getUpgraded(0));
            if (upgradedIndicator != null)
            {
                upgradedIndicator.SetState(propHandle.p->getUpgraded(0));
            }
            if (doorAccessPossibleIndicator != null)
            {
                doorAccessPossibleIndicator.SetState(PiperMain.p.game.world.data.researchData.getUnlocked(propHandle.p->data.door.accessLevel));
            }
        }
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Hack";
        errorMessage = ErrorMessage();
        // The action is enabled exactly when ErrorMessage returns an empty string.
        actionEnabled = errorMessage == "";
    }

    public string ErrorMessage()
    {
        unsafe
        {
            // Access is checked before the item, so a locked door reports the access level even
            // when the item is also missing.
            if (!PiperMain.p.game.world.data.researchData.getUnlocked(propHandle.p->data.door.accessLevel))
            {
                return $"Insufficient access ({propHandle.p->data.door.accessLevel})";
            }
            
            // The required item comes from the prototype's first upgrade slot; None means no item
            // is needed.
            InventoryItemPrototypeId neededItem = PropPrototypes.instance[propHandle.p->prototypeId].upgradeSlots[0].itemType;
            string neededItemName = "";
            if (neededItem != InventoryItemPrototypeId.None)
            {
                neededItemName = InventoryItemPrototypes.instance[neededItem].name;
            }

            // Only a count of zero blocks the action; one item is enough.
            if (neededItem != InventoryItemPrototypeId.None && PiperMain.p.game.world.data.inventory.getCount(neededItem) == 0)
            {
                return $"Requires 1x {neededItemName}";
            }

            return "";
        }
    }

    public void Interact(InteractionMode interactionMode)
    {
        unsafe
        {
            // Only the access level is checked here before the upgrade request is queued.
            if (!PiperMain.p.game.world.data.researchData.getUnlocked(propHandle.p->data.door.accessLevel))
            {
                return;
            }
        }
        
        PiperMain.p.game.inputActionManager.add(new SetPropUpgradeSlotData()
        {
            prop = new PropNetworkIdentifier(this), index = 0, upgraded = true,
        });
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        unsafe
        {
            // A door can be hacked once; after slot 0 is upgraded it is no longer interactable.
            return propHandle.p->getUpgraded(0) == false;
        }
    }
    public void HighlightOn()
    {
        if (highlight == null)
        {
            return;
        }

        bool isUpgraded;
        unsafe
        {
            isUpgraded = propHandle.p->getUpgraded(0);
        }
        
        if (isUpgraded)
        {
            return;
        }
        
        // The hologram state shows whether hacking is possible right now. An already upgraded door
        // gets no hologram at all.
        highlight.SetState(ErrorMessage() == "");
        highlight.HologramVisibility(true);
    }

    public void HighlightOff()
    {
        if (highlight == null)
        {
            return;
        }
        highlight.HologramVisibility(false);
    }
    
    public GameObject GetGameObject()
    {
        return gameObject;
    }

}
