/*
 * setFrom sets the start point and the radius, toPos is assigned from outside, and refreshMesh
 * places the object at the start, facing toPos, with the mesh scaled to the pipe's diameter and
 * length. invalidate hides the mesh until the next setFrom.
 */
using UnityEngine;

// The pipe tool's preview: a straight pipe from the end being built from to toPos.
public class FakePipeBody : MonoBehaviour
{
    public GameObject pipeMesh;
    public Vector3 toPos;
    private Vector3 fromPos;
    private float radius;
    private bool valid;

    public void setFrom(Vector3 position, PipeType pipeType)
    {
        fromPos = position;
        radius = Constants.pipeTypeRadii[pipeType];
        valid = true;
    }

    public void invalidate()
    {
        valid = false;
    }

    public void refreshMesh()
    {
        pipeMesh.SetActive(valid);
        if (!valid) return;

        transform.position = fromPos;
        // LookAt is skipped at zero length, where there is no direction to face.
        if (toPos != fromPos) transform.LookAt(toPos);
        pipeMesh.transform.localScale = new Vector3(radius * 2, radius * 2, Vector3.Distance(fromPos, toPos));
    }
}
