using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Handles the shader operations that rendering Pipe-Vision involves.
/// I made this a separate class because interaction mode state is very different from the build state.
/// RenderPasses can only be created/attached at startup and levelload time.
/// </summary>
public class PipeVisionRenderPass : ScriptableRenderPass, IDisposable {
    /// <summary>
    /// Written by the readback callback; after a scan at most one of the three is non-null.
    /// </summary>
    public ConnectionPair lookingAtPipe { get; private set; } = ConnectionPair.Null;
    public PropHandle lookingAtProp { get; private set; } = PropHandle.Null;
    public ConnectionPointHandle lookingAtConnectionPoint { get; private set; } = ConnectionPointHandle.Null;

    private UnityEngine.Camera? camera;
    private Material resolveColorsMaterial;
    private RTHandle? renderBufferRTHandle; // soon RenderTargetHandle was deprecated in some version of Unity, so this replaces it.
    private AsyncGPUReadbackRequest currentReadbackRequest;
    private int currentWidth;
    private int currentHeight;
    private int lineWidthInPx; // the Compute shader doesn't work with linewidths 0 or 1, so 2 it is. "6cm wide" at 4K is the best i found.
    private int mediumConnectionPointMinRadiusInPx;
    private float mediumConnectionPointRadiusInMetres;
    private int smallConnectionPointMinRadiusInPx;
    private float smallConnectionPointRadiusInMetres;
    private int scannerPointSizeInPx;
    private int tooltipSelectRadiusPx; // when hovering with cursor over the screen in pipe vision mode,

    /// <summary>
    /// RaycastNonAlloc fills at most 64 hits per ray; any further hits are dropped.
    /// </summary>
    private RaycastHit[] hits = new RaycastHit[64]; // scartch array for raycasts.
    private RaycastHitComparer raycastHitComparer = new();
    private System.Random random = new();

    private ScannerPointsBatch scannerPointsBatch = new();
    private LinesBatch pipeLinesBatch = new();
    private Dictionary<PropPrototypeId, WireframeBatch> wireframeBatches = new();
    private Dictionary<PropPrototypeId, WireframeBatch> wireframeBoxBatches = new();
    private ConnectionPointSphereBatch connectionPointSphereBatch = new();

    public PipeVisionRenderPass() {
        this.renderPassEvent = RenderPassEvent.AfterRendering; // must be after applying joystick etc.
        resolveColorsMaterial = new Material(UnityEngine.Shader.Find("Custom/PipeVisionResolveColours"));
    }

    public override void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData) {
        var resourceData = frameData.Get<UniversalResourceData>();
        camera = frameData.Get<UniversalCameraData>().camera;

        // by waiting here, all lines will either be loaded in or disappear in the same frame, instead of staggering + flickering a bit
        currentReadbackRequest.WaitForCompletion();

        // The mask buffer takes its size from the depth texture, so it matches the depth
        // attachment used in the first pass.
        var textureDesc = resourceData.cameraDepthTexture.GetDescriptor(renderGraph);
        currentWidth = textureDesc.width;
        currentHeight = textureDesc.height;
        // make a custom buffer because we weant to resolve + mask into a stencil buffer.
        // also for MSAA for lines. we can't read the rendertexture as color (.Blit with a shader that croppy tricks) otherwise, we get an error with MSAA.
        var descriptor = new RenderTextureDescriptor(currentWidth, currentHeight,
            RenderTextureFormat.ARGB32, // we don't need full floats. no need for main buffer colours.
            0, // if a renderdoc user asserts error that color format must be .Depth if depth texture is nonzero, just find a clean way to disable this assert of renderdoc in the settings UI. Read renderdocs spec for depth buffers.
            1); // 0 is not allowed for msaaSamples lol, they should've covered this case with an error.
        descriptor.sRGB = false;
        descriptor.useMipMap = false;
        descriptor.autoGenerateMips = false;
        descriptor.enableRandomWrite = false; // we need to WRITE to it as a render target
        // The buffer is only reallocated when the descriptor changes, such as after a resolution
        // change.
        RenderingUtils.ReAllocateHandleIfNeeded(ref renderBufferRTHandle, descriptor);
        TextureHandle renderBufferTextureHandle = renderGraph.ImportTexture(renderBufferRTHandle);

        // Pixel sizes are recomputed every frame from the current width; at 1920 wide, 5 becomes
        // ceil(2.5) = 3.
        lineWidthInPx = scaleFrom4k(5, 1);
        mediumConnectionPointRadiusInMetres = 0.2f;
        mediumConnectionPointMinRadiusInPx = scaleFrom4k(15, 1);
        smallConnectionPointRadiusInMetres = 0.1f; // their body diameter is 7cm
        smallConnectionPointMinRadiusInPx = scaleFrom4k(7, 1);
        scannerPointSizeInPx = scaleFrom4k(3, 1);
        // At 1920 wide this is 32, with a floor of 10.
        tooltipSelectRadiusPx = scaleFrom4k(64, 10);

        // Make a RenderGraph pass that outputs to an intermediate render buffer texture. It renders the pipes as a mask.
        using (var builder = renderGraph.AddRasterRenderPass<PassData>("PipeVision renderPipesAndMachines", out var passData)) {
            // you can optionally set the clear color for the next line, but i don't know how to do that with render graph. use a new command buffer i guess.
            builder.SetRenderAttachment(renderBufferTextureHandle, 0);
            // our raster draw functions need the depth buffer,
            builder.SetRenderAttachmentDepth(resourceData.activeDepthTexture);
            // The first pass draws pipes, machines and points into the mask buffer, depth-tested
            // against the scene.
            builder.SetRenderFunc((PassData data, RasterGraphContext context) => renderPipesAndMachines(data, context));
        }

        // Quad shader that renders both on top of Mask and renders the resolve color on top of the screen as a resolve.
        using (var builder = renderGraph.AddRasterRenderPass<PassData>("PipeVision compositeWithScannerPoints", out var passData)) {
            // The second pass reads that mask and composites it onto the camera colour target.
            passData.renderBuffer = renderBufferTextureHandle;
            builder.UseTexture(passData.renderBuffer); // from texture -> render texture -> screen

            // We don't have a render target for our render attachments here, meaning weit s render directly to the screen it.
            // This is Unity's way fo saying, "Render a fullscreen quad as a post-processing effect after rendering."
            builder.SetRenderAttachment(resourceData.activeColorTexture, 0, AccessFlags.ReadWrite);
            builder.SetRenderAttachmentDepth(resourceData.activeDepthTexture);
            builder.SetRenderFunc((PassData data, RasterGraphContext context) => compositeWithScannerPoints(data, context));
        }
    }

    /// <summary>
    /// Each pixel carries x and y handle fields and a kind in w: 1 is a pipe, found through a
    /// connection point, 2 is a prop, 3 is a connection point.
    /// </summary>
    unsafe void onReadbackComplete(AsyncGPUReadbackRequest request) {
        var data = request.GetData<Vec4u>(0);

        // Coordinates are relative to the readback region, which is centred on the screen centre
        // unless it is clamped at an edge.
        var center = new Vector2((float)request.width / 2, (float)request.height / 2);
        var bestMatch = ConnectionPair.Null;
        var bestMatchProp = PropHandle.Null;
        var bestMatchConnectionPoint = ConnectionPointHandle.Null;
        float closestSqDistance = float.MaxValue;

        for (int y = 0; y < request.height; y++) {
            for (int x = 0; x < request.width; x++) {
                // Row-major indexing over the readback region.
                var index = request.width * y + x;

                var item = data[index];

                // Any other w, including 0 from the clear, is ignored.
                switch (data[index].w) {
                    case 1: {
                            var handle = new ConnectionPointHandle {
                                real = {
                                    v = (int)item.x,
                                    _playerIndexAndGeneration = item.y
                                }
                            };
                            // A pipe is only reported when the point is connected, because the
                            // pair is built from the point and its partner.
                            if (handle == null || handle.p->connectedTo == null) continue;
                            var sqDistance = (new Vector2(x, y) - center).sqrMagnitude;

                            // The strict less-than keeps the first pixel in scan order when
                            // distances tie.
                            if (sqDistance < closestSqDistance && sqDistance <= tooltipSelectRadiusPx * tooltipSelectRadiusPx) {
                                closestSqDistance = sqDistance;
                                bestMatch = new ConnectionPair(PiperMain.p.game.world, handle, handle.p->connectedTo);
                                bestMatchProp = PropHandle.Null;
                                bestMatchConnectionPoint = ConnectionPointHandle.Null;
                            }
                        }
                        break;
                    case 2: {
                            var handle = new PropHandle {
                                real = {
                                    v = (int)item.x,
                                    _playerIndexAndGeneration = item.y
                                }
                            };
                            if (handle == null) continue;
                            var sqDistance = (new Vector2(x, y) - center).sqrMagnitude;

                            if (sqDistance < closestSqDistance && sqDistance <= tooltipSelectRadiusPx * tooltipSelectRadiusPx) {
                                closestSqDistance = sqDistance;
                                bestMatchProp = handle;
                                bestMatch = ConnectionPair.Null;
                                bestMatchConnectionPoint = ConnectionPointHandle.Null;
                            }
                        }
                        break;
                    case 3: {
                            var handle = new ConnectionPointHandle {
                                real = {
                                    v = (int)item.x,
                                    _playerIndexAndGeneration = item.y
                                }
                            };
                            if (handle == null) continue;
                            var sqDistance = (new Vector2(x, y) - center).sqrMagnitude;

                            if (sqDistance < closestSqDistance && sqDistance <= tooltipSelectRadiusPx * tooltipSelectRadiusPx) {
                                closestSqDistance = sqDistance;
                                bestMatchProp = PropHandle.Null;
                                bestMatch = ConnectionPair.Null;
                                bestMatchConnectionPoint = handle;
                            }
                        }
                        break;
                }
            }
        }

        // Results are published only after the full scan; if nothing is hit, all three become
        // Null.
        this.lookingAtPipe = bestMatch;
        this.lookingAtProp = bestMatchProp;
        this.lookingAtConnectionPoint = bestMatchConnectionPoint;
    }
    void compositeWithScannerPoints(PassData data, RasterGraphContext context) {
        // we actually have to resolve our rendertexture into the normal renderbuffer ourselves, and also render scanner points.
        // https://docs.unity3d.com/6000.2/Documentation/ScriptReference/Rendering.UnsafeCommandBuffer.BlitTexture.html says we can just blit to the source 
        Blitter.BlitTexture(context.cmd, data.renderBuffer, new Vector4(1, 1, 0, 0), resolveColorsMaterial, 0);

        var cameraPos = camera!.transform.position;

        {
            var hitCount = Physics.RaycastNonAlloc(new Ray(camera!.transform.position, camera!.transform.forward), hits, 100f, Constants.LAYER_TERRAIN);
            if (hitCount > 0) {
                // unfortunately we have to sort again. Since raycasts are technically penetrating rays.
                Array.Sort(hits, 0, hitCount, raycastHitComparer);
                Vector3 dirToCamera = (camera!.transform.position - hits[0].point).normalized;
                Vector3 pointOffsetTowardCamera = hits[0].point + (dirToCamera * 1.5f);
            }
        }

        // Each hit overwrites a random cache slot, so the point cloud refreshes gradually and old
        // points survive until they are overwritten.
        int raysPerFrame = 120;
        for (int i = 0; i < raysPerFrame; i++) {
            Vector3 randomDirection = new Vector3(
                (float)(random.NextDouble() * 2 - 1),
                (float)(random.NextDouble() * 2 - 1),
                (float)(random.NextDouble() * 2 - 1)
            );

            var hitCount = Physics.RaycastNonAlloc(new Ray(camera!.transform.position, randomDirection), hits, 100f, Constants.LAYER_TERRAIN);
            for (int j = 0; j < hitCount; j++) {
                // Slots are stored as x, y, z floats, so the array needs POINTS_COUNT * 3 entries.
                var cacheIndex = random.Next(0, ScannerPointsBatch.POINTS_COUNT) * 3;

                scannerPointsBatch.points[cacheIndex] = hits[j].point.x;
                scannerPointsBatch.points[cacheIndex + 1] = hits[j].point.y;
                scannerPointsBatch.points[cacheIndex + 2] = hits[j].point.z;
            }
        }

        scannerPointsBatch.scannerPointSizeInPx = scannerPointSizeInPx;
        scannerPointsBatch.draw(context);
    }
    unsafe void renderPipesAndMachines(PassData data, RasterGraphContext context) {
        // Clearing to all zeros leaves w = 0 on empty pixels, which the readback skips.
        context.cmd.ClearRenderTarget(RTClearFlags.All, new Color(0, 0, 0, 0));

        pipeLinesBatch.lineWidthInPx = lineWidthInPx;
        pipeLinesBatch.start();
        foreach (var connection in PiperMain.p.game.world.directedConnections) {
            pipeLinesBatch.strokeLineWorld(connection.a, connection.b);
        }
        pipeLinesBatch.end(context);

        foreach (var (prototypeId, batch) in wireframeBoxBatches) {
            batch.lineWidthInPx = lineWidthInPx;
            batch.start();
        }
        foreach (var (prototypeId, batch) in wireframeBatches) {
            batch.lineWidthInPx = lineWidthInPx;
            batch.start();
        }
        connectionPointSphereBatch.start();

        for (int propIndex = 0; propIndex < PiperMain.p.game.world.props.slabs.size; propIndex++) {
            var prop = PiperMain.p.game.world.props.slabs.get(propIndex);
            // Unallocated slab entries and intermediate pipe spheres are skipped.
            if (!prop->slabHeader.allocated || prop->prototypeId == PropPrototypeId.IntermediatePipeSphere) continue;

            var hasAtLeastOneConnectedPoint = false;
            // Don't render bodies that have no connection points.

            for (int i = 0; i < prop->nodeCount; i++) {
                var node = prop->getNode(i);
                for (int j = 0; j < node.p->connectionPointCount; j++) {
                    var connectionPoint = node.p->getConnectionPoint(j);
                    if (connectionPoint.p->connectedTo != null) {
                        hasAtLeastOneConnectedPoint = true;
                        break;
                    }
                }
                if (hasAtLeastOneConnectedPoint) break;
            }

            if (!hasAtLeastOneConnectedPoint) continue; // don't render without any connection points.

            var position = (Vector3)prop->position;
            var roation = Quaternion.Euler(prop->eulerRotation);

            // Find the best mesh to render it with.
            var prototype = PropPrototypes.instance[prop->prototypeId];
            WireframeBatch batch = null!;
            // The detailed wireframe is used only when the prototype has one and the prop is
            // within 100 m of the camera; otherwise a box from its bounds is used. Both kinds are
            // cached per prototype.
            if (prototype.wireframeTriangleMesh != null) {
                var delta = position - camera!.transform.position;
                if (delta.sqrMagnitude < 100f * 100f) {
                    wireframeBatches.TryGetValue(prop->prototypeId, out batch!);
                    if (batch == null) {
                        batch = new WireframeBatch();
                        batch.lineWidthInPx = lineWidthInPx;
                        batch.setMesh(prototype.wireframeComplexMesh, prototype.wireframeTriangleMesh);
                        wireframeBatches[prop->prototypeId] = batch;
                    }
                }
            }
            if (batch == null) {
                wireframeBoxBatches.TryGetValue(prop->prototypeId, out batch!);
                if (batch == null) {
                    batch = new WireframeBatch();
                    batch.lineWidthInPx = lineWidthInPx;
                    batch.setMeshFromPropBounds(prototype.bounds);
                    wireframeBoxBatches[prop->prototypeId] = batch;
                }
            }

            // render machine as filled with black, with a cyan border, blinking red when unsatisfied. Really basic, but a good indicator!
            var insideColor = new Color32(0, 0, 0, 255);
            var borderColor = (Color32)Color.cyan;

            var rootNode = prop->getNode(0);
            if (!rootNode.p->satisfied) {
                float blinkInterval = 0.5f;
                // t goes from 0 to 1 every 0.5 s, so red fades from 1 to 0.3 and then jumps back;
                // at 0.25 s, t = 0.5 and red = 0.65.
                float t = (float)Utils.fmod(Time.realtimeSinceStartupAsDouble, blinkInterval) / blinkInterval;
                insideColor = new Color(Mathf.Lerp(0.3f, 1f, 1 - t), 0f, 0f, 255f);
                borderColor = new Color(Mathf.Lerp(0.3f, 1f, 1 - t), 0.2f, 0.2f, 255f);
            }
            batch.add(prop->getHandleToSelf(), Matrix4x4.Translate(position) * Matrix4x4.Rotate(roation), insideColor, borderColor);

            // Do similar for connection points, render them as spheres with a diameter of their pipe body, with a minimum size in pixels to stay visible.
            for (int i = 0; i < prop->nodeCount; i++) {
                var node = prop->getNode(i);
                for (int j = 0; j < node.p->connectionPointCount; j++) {
                    var connectionPoint = node.p->getConnectionPoint(j);
                    if (connectionPoint.p->connectedTo != null) {
                        float nodeSphereRadius = 0f;
                        int nodeSphereMinRadiusPx = 0;
                        switch (connectionPoint.p->pipeType) {
                            case PipeType.Standard:
                                nodeSphereRadius = mediumConnectionPointRadiusInMetres;
                                nodeSphereMinRadiusPx = mediumConnectionPointMinRadiusInPx;
                                break;
                            case PipeType.Micro:
                                nodeSphereRadius = smallConnectionPointRadiusInMetres;
                                nodeSphereMinRadiusPx = smallConnectionPointMinRadiusInPx;
                                break;
                            default:
                                // Only Standard and Micro have sphere sizes; any other pipe type
                                // hits the assert.
                                SUtil.ReleaseAssert(false);
                                break;
                        }

                        var color = (Vector3)FluidPrototypes.instance[connectionPoint.p->staticItemType].color;
                        var connectionPointPosition = connectionPoint.p->getPosition(PiperMain.p.game.world);
                        connectionPointSphereBatch.add(connectionPoint, connectionPointPosition, new Color(color.x, color.y, color.z, 1f), nodeSphereRadius, nodeSphereMinRadiusPx);
                    }
                }
            }
        }

        connectionPointSphereBatch.end(context);
        foreach (var (prototypeId, batch) in wireframeBatches) {
            batch.end(context);
        }
        foreach (var (prototypeId, batch) in wireframeBoxBatches) {
            batch.end(context);
        }

        // do tooltips
        Vector2Int center = new(currentWidth, currentHeight);
        center /= 2;

        int minX = Math.Max(center.x - tooltipSelectRadiusPx / 2, 0);
        int maxX = Math.Min(center.x + tooltipSelectRadiusPx / 2, currentWidth);
        int minY = Math.Max(center.y - tooltipSelectRadiusPx / 2, 0);
        int maxY = Math.Min(center.y + tooltipSelectRadiusPx / 2, currentHeight);
        // The callback completes later; its results are forced at the start of the next frame by
        // WaitForCompletion.
        currentReadbackRequest = AsyncGPUReadback.Request(renderBufferRTHandle!, 0, minX, maxX - minX, minY, maxY - minY, 0, 1, onReadbackComplete);
    }
    public void Dispose() {
        // avoid async shenanigans by blocking and waiting till readback is complete before releasing READBACK handle.
        currentReadbackRequest.WaitForCompletion();
        renderBufferRTHandle?.Release();
        UnityEngine.Object.Destroy(resolveColorsMaterial);

        connectionPointSphereBatch.Dispose();
        pipeLinesBatch.Dispose();
        scannerPointsBatch.Dispose();

        foreach (var (prototypeId, batch) in wireframeBatches) {
            batch.Dispose();
        }
        foreach (var (prototypeId, batch) in wireframeBoxBatches) {
            batch.Dispose();
        }
    }


    int scaleFrom4k(int refValueAt4k, int min = 1) { // scales a value from 4K-based thinking to actual virtual resolution
        // Ceil, then a floor of min; for example 64 at 1280 wide gives ceil(21.33) = 22.
        return Math.Max(min, (int)Mathf.Ceil((refValueAt4k / 3840f) * currentWidth));
    }

    private class PassData {
        public TextureHandle renderBuffer; // for passing the texture handle between passes.
    }
    void renderPipesAndMachinesFunc(PassData data, RasterGraphContext context) => renderPipesAndMachines(data, context);
    void compositeWithScannerPointsFunc(PassData data, RasterGraphContext context) => compositeWithScannerPoints(data, context);
}
