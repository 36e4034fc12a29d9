/*
 * Adds axis, in degrees per second, to the local Euler angles every frame.
 */
using UnityEngine;

public class ConstantRotateOnAxis : MonoBehaviour {
    public Vector3 axis;
    void Update() {
        transform.localEulerAngles += axis * Time.deltaTime;
    }
}
