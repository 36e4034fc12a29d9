/*
 * Pad that moves the player to another pad of the same group. Update sets the group material once
 * and caches whether node 0 is satisfied, which the verb text reports. Interact re-checks the node
 * directly, then scans the allocated props for the first other TeleportPad in the same group and
 * teleports the player to its position.
 */
using UnityEngine;
using UnityEngine.Serialization;
using static PropLogic;

public class TeleportPadBehavior : PropBehaviour, IInteractable
{
    [FormerlySerializedAs("group")] public int editorOnly_group;
    [FormerlySerializedAs("fluidRequired")] public FluidPrototypeId editorOnly_fluidRequired;
    /// <summary>
    /// Cached in Update for GetPrimaryVerb, so it can lag the node's state by one frame.
    /// </summary>
    bool satisfied;
    public Material[] groupMaterials;
    bool matSet;
    public TeleportPadBehavior() : base(PropPrototypeId.TeleportPad)
    {
    }
    public void GetPrimaryVerb(out string text, out bool actionEnabled, out string errorMessage)
    {
        text = "Teleport";
        actionEnabled = satisfied;
        errorMessage = satisfied ? "" : "Missing fluid input";
    }

    public unsafe void Interact(InteractionMode interactionMode)
    {
        Prop* prop = propHandle.p;
        Node* node = prop->getNode(0).p;
        if (!node->satisfied)
        {
            return;
        }


        World world = PiperMain.p.game.world;
        // The first match in slab order wins, so from a given pad the destination is always the
        // lowest-slot other pad of its group.
        for (int i = 0; i < world.props.slabs.size; i++)
        {
            Prop* p = world.props.slabs.get(i);
            if (!p->slabHeader.allocated) continue;
            if (p->prototypeId != PropPrototypeId.TeleportPad) continue;
            if (p->data.telepad.group != prop->data.telepad.group) continue;
            if (p == prop) continue;
            PiperMain.p.game.playerObject.teleport(p->position);

            return;
        }
        // Reaching this line means the scan found no other pad in the group.
        SUtil.ReleaseAssert(false, "A player interacted with a pad and no destinations were found, this should never happen");
        

    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public override unsafe void Update()
    {
        base.Update();
        Prop* prop = propHandle.p;
        if (!matSet)
        {
            matSet = true;
            foreach (var mr in GetComponentsInChildren<MeshRenderer>())
            {
                // The group value indexes groupMaterials, so every group in use needs a material
                // at that index.
                mr.material = groupMaterials[prop->data.telepad.group];
            }
        }
        
        satisfied = PiperMain.p.game.world.get(prop->getNode(0))->satisfied;
    }

    public TooltipVisibilityFlags getVisibilityFlags()
    {
        return TooltipVisibilityFlags.Normal | TooltipVisibilityFlags.PipeView;
    }
}
