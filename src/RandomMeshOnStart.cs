/*
 * Gives the MeshFilter one random mesh from meshOptions, then removes this component so Generate
 * takes effect once.
 */
using UnityEngine;

public class RandomMeshOnStart : MonoBehaviour
{
    public Mesh[] meshOptions;
    public void Generate()
    {
        GetComponent<MeshFilter>().mesh = meshOptions[UnityEngine.Random.Range(0, meshOptions.Length)];
        Destroy(this);
    }
}
