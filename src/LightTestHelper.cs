/*
 * The W key toggles every enabled Light under this object, starting with them on, and the child
 * lights are looked up again on each toggle.
 */
using UnityEngine;

public class LightTestHelper : MonoBehaviour
{
    bool state = true;

    void Start()
    {
        SetLights(state);
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.W))
        {
            state = !state;
            SetLights(state);
        }
    }

    void SetLights(bool newState)
    {
        foreach(var light in GetComponentsInChildren<Light>())
        {
            light.enabled = newState;
        }
    }
}
