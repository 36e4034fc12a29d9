/*
 * Pressing B toggles the PipeVision component on this object; objects without one are left as they
 * are.
 */
using UnityEngine;

public class CutscenePipeVisionController : MonoBehaviour
{
    void Update()
    {
        // Disable/enable pipe vision 
        if (Input.GetKeyDown(KeyCode.B))
        {
            PipeVision pipeControl = GetComponent<PipeVision>();
            
            if (pipeControl == null)
            {
                return;
            }

            pipeControl.enabled = !pipeControl.enabled;
        }
    }
}
