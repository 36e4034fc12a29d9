/*
 * After each frame's updates, aligns this object's forward with the main camera cached in Awake,
 * and does nothing if there was none.
 */
using UnityEngine;

public class Billboard : MonoBehaviour
{
    Camera _mainCamera;

    void Awake()
    {
        _mainCamera = Camera.main;
    }

    void LateUpdate()
    {
        if(_mainCamera != null)
        {
            transform.forward = _mainCamera.transform.forward;
        }
    }
}
