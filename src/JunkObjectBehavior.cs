/*
 * Lets a junk prop be disintegrated, optionally at the cost of an inventory item, and shows the
 * mesh chosen in its data. Disintegrate queues an input action instead of changing the world
 * directly.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UIElements;
using Random = UnityEngine.Random;

public class JunkObjectBehavior : PropBehaviour, IDisintegrate
{
    [FormerlySerializedAs("givenItem")] public InventoryItemPrototypeId editorOnly_givenItem;
    [FormerlySerializedAs("neededItem")] public InventoryItemPrototypeId editorOnly_neededItem;
    public Mesh[] meshes;
    [FormerlySerializedAs("meshIndex")] public int editorOnly_meshIndex;
    
    public JunkObjectBehavior() : base(PropPrototypeId.JunkObject)
    {
    }

    public void Disintegrate(InteractionMode interactionMode)
    {
        PiperMain.p.game.inputActionManager.add(new DisintegrateData()
        {
            prop = new PropNetworkIdentifier(this)
        });
    }

    public bool CanBeDisintegrated(InteractionMode interactionMode)
    {
        unsafe
        {
            InventoryItemPrototypeId neededItem = propHandle.p->data.junk.neededItem;
            // With no required item this returns true; otherwise at least one of the item must be
            // in the inventory.
            return neededItem == InventoryItemPrototypeId.None || PiperMain.p.game.world.data.inventory.getCount(neededItem) > 0;
        }
    }

    public InventoryItemPrototypeId GetCost(InteractionMode interactionMode)
    {
        unsafe
        {
            // None is returned when no item is needed.
            return propHandle.p->data.junk.neededItem;
        }
    }
    
    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public override void resetVisualisation(bool isNewlyPlacedByPlayer)
    {
        base.resetVisualisation(isNewlyPlacedByPlayer);
        unsafe
        {
            int meshIndex = propHandle.p->data.junk.meshIndex;
            // The stored mesh index selects from the meshes array, so it must lie within its
            // bounds.
            GetComponent<MeshFilter>().mesh = meshes[meshIndex];
        }
    }
}
