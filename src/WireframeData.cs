/*
 * Component that only holds a complexMesh text asset and a triangle mesh.
 */
using UnityEngine;

public class WireframeData : MonoBehaviour
{
    public TextAsset complexMesh;
    public Mesh triangleMesh;
}
