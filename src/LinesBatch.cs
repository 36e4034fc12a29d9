/*
 * Batches line segments into one instanced procedural draw per frame. start clears the list, and
 * strokeLineWorld appends one instance per connection-point pair with both positions and packed
 * extra data. end uploads the list into a structured GPU buffer and issues an indirect draw whose
 * instance count equals the number of lines. Dispose releases both buffers and the material.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;


public class LinesBatch : IDisposable {
    private readonly int lineWidthInPxShaderId = Shader.PropertyToID("_lineWidthInPx");
    private readonly int perInstanceDataShaderId = Shader.PropertyToID("_PerInstanceData");
    private Material material;
    private List<PerInstanceData> perInstanceDataList = new();
    private int perInstanceBufferCapacity;
    private GraphicsBuffer perInstanceBuffer;
    private GraphicsBuffer bufferWithArgs;
    private GraphicsBuffer.IndirectDrawIndexedArgs[] bufferWithArgsData;
    /// <summary>
    /// Starts at -1 so that the first end call always pushes the width to the material.
    /// </summary>
    private float currentLineWidthInPx = -1f;
    public float lineWidthInPx = 5f;

    public LinesBatch() {
        var shader = Shader.Find("Custom/LineShader");
        this.material = new Material(shader);

        // Initialize the arguments buffer used for the indirect procedural draw
        bufferWithArgs = new GraphicsBuffer(GraphicsBuffer.Target.IndirectArguments, 1,
            GraphicsBuffer.IndirectDrawIndexedArgs.size);
        bufferWithArgsData = new[] { new GraphicsBuffer.IndirectDrawIndexedArgs() };
        // Six indices per instance form two triangles for each line.
        bufferWithArgsData[0].indexCountPerInstance = 2 * 3;
    }

    /// <summary>
    /// Sequential layout keeps the field order and size consistent with the Marshal.SizeOf value
    /// used as the GPU buffer stride.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct PerInstanceData {
        public Vector4 posA;
        public Vector4 posB;
        public Vec4u extra;
    }

    public void start() {
        perInstanceDataList.Clear();
    }

    public void end(RasterGraphContext context) {
        // With no lines queued, nothing is uploaded and no draw call is issued this frame.
        if (perInstanceDataList.Count == 0) {
            return;
        }

        if (currentLineWidthInPx != lineWidthInPx) {
            material.SetFloat(lineWidthInPxShaderId, lineWidthInPx);
            currentLineWidthInPx = lineWidthInPx;
        }

        // The GPU buffer follows the list's Capacity, not its Count, so it is reallocated only
        // when the list itself has grown, and is rebound to the material each time.
        if (perInstanceBufferCapacity < perInstanceDataList.Capacity) {
            perInstanceBuffer?.Dispose();
            perInstanceBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, perInstanceDataList.Capacity,
                Marshal.SizeOf(typeof(PerInstanceData)));
            perInstanceBufferCapacity = perInstanceDataList.Capacity;
            material.SetBuffer(perInstanceDataShaderId, perInstanceBuffer);
        }

        perInstanceBuffer.SetData(perInstanceDataList, 0, 0, perInstanceDataList.Count);

        bufferWithArgsData[0].instanceCount = (uint)perInstanceDataList.Count;
        bufferWithArgs.SetData(bufferWithArgsData);
        context.cmd.DrawProceduralIndirect(Matrix4x4.identity, material,
            0, MeshTopology.Triangles,
            bufferWithArgs);
    }


    // aHandle, bHandle provided as authoritative source of world for pipe rendering
    public void strokeLineWorld(ConnectionPointHandle aHandle, ConnectionPointHandle bHandle) {
        unsafe {
            var cpa = aHandle.p;
            var cpb = bHandle.p;
            var col = (Vector3)FluidPrototypes.instance[cpa->currentItemType].pipeViewColor;
            // Packs RGB into the top three bytes and leaves the low byte zero: colour (1, 0.5, 0)
            // gives 255<<24 | 127<<16 | 0, which is 0xFF7F0000, since 127.5 truncates to 127.
            var colu32 = (uint)(col.x * 255) << 24 | (uint)(col.y * 255) << 16 | (uint)(col.z * 255) << 8;
            var extra = new Vec4u() {
                x = (uint)aHandle.real.v, y = aHandle.real._playerIndexAndGeneration, z = colu32
            };
            perInstanceDataList.Add(new PerInstanceData() {
                posA = cpa->getPosition(PiperMain.p.game.world),
                posB = cpb->getPosition(PiperMain.p.game.world),
                extra = extra
            });
        }
    }

    public void Dispose() {
        bufferWithArgs.Dispose();
        perInstanceBuffer?.Dispose();
        MonoBehaviour.Destroy(material);
    }
}
