/*
 * Switches which CutsceneCamera in the scene renders. The list is gathered from the scene and
 * sorted by each camera's index field. The L key steps through the list by position, enabling one
 * camera and starting its transform tween while disabling the rest and killing their tweens, and K
 * turns them all off. SetCamera picks by index field instead and moves the player to the chosen
 * camera.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class CameraSwitcherPiperspace : MonoBehaviour
{
    public List<CutsceneCamera> cameras;
    public int index;

    public void Init()
    {
        GetCameras();
    }

    void Update()
    {
        // Primitive/temp camera switcher, currently for testing in new backgrounds
        if (Input.GetKeyDown(KeyCode.L) && cameras.Count > 0)
        {
            // Counts list positions, not index fields: with 3 cameras, index 2 wraps to 0.
            index = (index + 1) % cameras.Count;

            NextCamera();
        }

        // Disable cinematic camera (probably looks weird when pausing the game during a cinematic)
        if (Input.GetKeyDown(KeyCode.K))
        {
            DisableCutsceneCameras();
        }
    }

    void DisableCutsceneCameras()
    {
        for (int i = 0; i < cameras.Count; i++)
        {
            cameras[i].SetCameraState(false);
        }
    }

    void NextCamera()
    {
        for (int i = 0; i < cameras.Count; i++)
        {
            if (i == index)
            {
                cameras[i].SetCameraState(true);
                cameras[i].GetComponent<ObjectTransformTweener>()?.StartTween();
            }
            else
            {
                cameras[i].SetCameraState(false);
                cameras[i].GetComponent<ObjectTransformTweener>()?.KillTween();
            }
        }

        GetCameras();
    }

    public void SetCamera(int index)
    {
        for (int i = 0; i < cameras.Count; i++)
        {
            // Matches the camera's own index field: with fields 3 and 7, SetCamera(7) picks the
            // second entry. No match leaves every camera off, and with duplicates the player ends
            // at the last one.
            if (cameras[i].index == index)
            {
                cameras[i].SetCameraState(true);
                cameras[i].GetComponent<ObjectTransformTweener>()?.StartTween();
                PiperMain.p.game.playerObject.teleport(cameras[i].transform.position);
            }
            else
            {
                cameras[i].SetCameraState(false);
                cameras[i].GetComponent<ObjectTransformTweener>()?.KillTween();
            }
        }
    }

    void GetCameras()
    {
        // FindObjectsSortMode.None gives no order, hence the OrderBy; by default inactive objects
        // are not found.
        cameras = Object.FindObjectsByType<CutsceneCamera>(FindObjectsSortMode.None).ToList().OrderBy(a => a.index)
            .ToList();
    }
}
