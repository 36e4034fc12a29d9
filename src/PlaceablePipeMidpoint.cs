/*
 * Marks a pipe midpoint between two connection points and reports every collider overlapping its
 * sphere collider, with the centre converted to world space.
 */
using UnityEngine;

public class PlaceablePipeMidpoint : PlaceableNodeBody
{
    public ConnectionPointBody start;
    public ConnectionPointBody end;

    public Collider[] GetColliding()
    {
        var sphere = GetComponent<SphereCollider>();
        return Physics.OverlapSphere(sphere.transform.TransformPoint(sphere.center), sphere.radius);
    }
}
