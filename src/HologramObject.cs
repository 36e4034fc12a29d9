using UnityEngine;

/// <summary>
/// A placement preview that gives every mesh renderer under it, inactive ones included, the good or
/// the error material, and shows or hides itself by activating its object.
/// </summary>
public class HologramObject : MonoBehaviour
{
    public Material goodMaterial;
    public Material errorMaterial;

    public void SetState(bool ok)
    {
        foreach (var renderer in GetComponentsInChildren<MeshRenderer>(true))
        {
            renderer.material = ok ? goodMaterial : errorMaterial;
        }
    }

    public void HologramVisibility(bool visible)
    {
        gameObject.SetActive(visible);
    }
}
