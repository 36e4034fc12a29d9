using UnityEngine;

public class CutsceneCamera : MonoBehaviour
{
    /// <summary>
    /// The value that CameraSwitcherPiperspace sorts by and that SetCamera matches.
    /// </summary>
    public int index;

    // Turns the camera on/off (so the player's camera can take over when needed)
    public void SetCameraState(bool state)
    {
        GetComponent<Camera>().enabled = state;
    }
}
