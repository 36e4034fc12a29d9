/*
 * Swaps one material slot, chosen by target, on this object's MeshRenderer by reading all slots,
 * replacing one and writing the whole list back.
 */
using UnityEngine;
using System.Collections.Generic;

public class DoorSectorMaterialChanger : MonoBehaviour
{
    public int target;

    // Set a single sub material (called by code, from interactable)
    public void SetMaterial(Material material)
    {
        MeshRenderer renderer = GetComponent<MeshRenderer>();
        List<Material> old = new List<Material>();
            
        renderer.GetMaterials(old);

        // A target outside 0..Count-1 matches no slot, so the materials are written back
        // unchanged.
        for (int i = 0; i < old.Count; i++)
        {
            if (i == target)
            {
                old[i] = material;
            }
        }
            
        renderer.SetMaterials(old);
    }
}
