/*
 * Attaches a single PipeVisionRenderPass to the camera on the same GameObject while this component
 * is enabled. The pass is created once and kept across disable and enable; it is hooked in on
 * enable, unhooked on disable, and disposed on destroy.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class PipeVision : MonoBehaviour {
    private Camera? thisCamera = null;
    public PipeVisionRenderPass renderPass { get; private set; } = null!; // save state.

    public void OnEnable() {
        if (renderPass == null) {
            renderPass = new PipeVisionRenderPass();
        }

        thisCamera = GetComponent<Camera>();
        RenderPipelineManager.beginCameraRendering += InjectRenderPass;
    }
    private void OnDisable() {
        RenderPipelineManager.beginCameraRendering -= InjectRenderPass;
    }
    private void OnDestroy() {
        renderPass?.Dispose();
    }
    void InjectRenderPass(ScriptableRenderContext context, Camera camera) {
        // beginCameraRendering fires for every camera, so only the camera found in OnEnable gets
        // the pass.
        if (camera == thisCamera) {
            var data = camera.GetUniversalAdditionalCameraData();
            data.scriptableRenderer.EnqueuePass(renderPass);
        }
    }
}
