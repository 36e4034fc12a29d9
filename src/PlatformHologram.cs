/*
 * Swaps every mesh renderer below this object, including those inactive when Awake collected them,
 * to the error or the good material.
 */
using UnityEngine;

public class PlatformHologram : MonoBehaviour
{
    public GameObject landing;
    public GameObject strip;

    public Material goodMaterial;
    public Material errorMaterial;

    MeshRenderer[] renderers;

    public void Awake()
    {
        renderers = GetComponentsInChildren<MeshRenderer>(true);
    }

    public void setError(bool error)
    {
        foreach(var renderer in renderers) renderer.material = error ? errorMaterial : goodMaterial;
    }
}
