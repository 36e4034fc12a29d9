/*
 * Draws one sphere per connection point in a single indirect instanced call. Each frame the caller
 * runs start to clear the list, calls add for each point, then calls end inside a raster
 * render-graph pass to upload the instances and draw. Dispose releases the mesh, the material and
 * the GPU buffers. The mesh is copied once from Unity's built-in sphere into a position-only
 * layout of four floats.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;
using System.Collections.Generic;
using UnityEngine.Rendering.RenderGraphModule;
using System.Runtime.InteropServices;

public unsafe class ConnectionPointSphereBatch : IDisposable
{
    Mesh mesh;
    Material material;
    GraphicsBuffer bufferWithArgs;
    GraphicsBuffer.IndirectDrawIndexedArgs[] bufferWithArgsData;
    /// <summary>
    /// Element count of perInstanceBuffer, kept so the buffer is recreated only when the list
    /// outgrows it.
    /// </summary>
    int perInstanceBufferCapacity;
    GraphicsBuffer perInstanceBuffer;
    List<PerInstanceData> perInstanceDataList = new List<PerInstanceData>();

    readonly int perInstanceDataShaderId = Shader.PropertyToID("_PerInstanceData");

    static VertexAttributeDescriptor[] connectionPointVertexAttributes =
    {
        new VertexAttributeDescriptor(VertexAttribute.Position, VertexAttributeFormat.Float32, 4),
    };

    public ConnectionPointSphereBatch()
    {
        var shader = Shader.Find("Custom/ConnectionPointSphere");
        material = new Material(shader);
        bufferWithArgs = new GraphicsBuffer(GraphicsBuffer.Target.IndirectArguments, 1, GraphicsBuffer.IndirectDrawIndexedArgs.size);
        bufferWithArgsData = new GraphicsBuffer.IndirectDrawIndexedArgs[1];

        setupMesh();
    }

    void setupMesh()
    {
        List<ConnectionPointVertex> vertices = new List<ConnectionPointVertex>();
        List<ushort> indices = new List<ushort>();

        var sphere = Resources.GetBuiltinResource<Mesh>("Sphere.fbx");

        foreach(var vertex in sphere.vertices)
        {
            vertices.Add(new ConnectionPointVertex
            {
                pos = new Vector4(vertex.x, vertex.y, vertex.z, 1f)
            });
        }

        foreach(var index in sphere.triangles)
        {
            // Narrowed to 16 bits to match the UInt16 index buffer set below.
            indices.Add((ushort)index);
        }
        
        mesh = new Mesh();
        mesh.SetVertexBufferParams(vertices.Count, connectionPointVertexAttributes);
        mesh.SetIndexBufferParams(indices.Count, IndexFormat.UInt16);
        var flags = MeshUpdateFlags.DontRecalculateBounds | MeshUpdateFlags.DontNotifyMeshUsers | MeshUpdateFlags.DontValidateIndices | MeshUpdateFlags.DontResetBoneBounds | MeshUpdateFlags.DontValidateLodRanges;
        mesh.SetVertexBufferData(vertices, 0, 0, vertices.Count, 0, flags);
        mesh.SetIndexBufferData(indices, 0, 0, indices.Count, flags);
        mesh.subMeshCount = 1;
        mesh.SetSubMesh(0, new SubMeshDescriptor(0, indices.Count), flags);

        // Only the index count is filled in here; the other offsets stay 0, and end sets
        // instanceCount for each draw.
        bufferWithArgsData[0].indexCountPerInstance = (uint)indices.Count;
    }

    public void start()
    {
        perInstanceDataList.Clear();
    }

    public void add(ConnectionPointHandle connectionPointHandle, Vector3 pos, Color32 fillColor, float radiusInMetres, int minRadiusInPixels)
    {
        // Packs RGB into the top three bytes and drops alpha: red 255, green 128, blue 0 gives
        // 0xFF800000.
        uint col = ((uint)fillColor.r << 24) | (uint)(fillColor.g << 16) | (uint)(fillColor.b << 8);
        var extra = new Vec4u { x = (uint)connectionPointHandle.real.v, y = connectionPointHandle.real._playerIndexAndGeneration, z = col };

        perInstanceDataList.Add(new PerInstanceData
        {
            objectPos = new Vector4(pos.x, pos.y, pos.z, 1f),
            extra = extra,
            radiusInMetres = radiusInMetres,
            minRadiusInPixels = minRadiusInPixels,
        });
    }

    public void end(RasterGraphContext context)
    {
        // With nothing added, there is neither an upload nor a draw.
        if(perInstanceDataList.Count == 0) return;

        // Sizing by Capacity rather than Count follows List growth: 5 points give 8 elements and 9
        // give 16, so the buffer is not rebuilt every frame.
        if(perInstanceBufferCapacity < perInstanceDataList.Capacity)
        {
            perInstanceBuffer?.Dispose();
            perInstanceBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, perInstanceDataList.Capacity, Marshal.SizeOf(typeof(PerInstanceData)));
            perInstanceBufferCapacity = perInstanceDataList.Capacity;
            // The binding changes only when the buffer is replaced, so it is set here and not each
            // frame.
            material.SetBuffer(perInstanceDataShaderId, perInstanceBuffer);
        }

        // Only Count elements are uploaded; elements past instanceCount are never drawn.
        perInstanceBuffer.SetData(perInstanceDataList, 0, 0, perInstanceDataList.Count);

        bufferWithArgsData[0].instanceCount = (uint)perInstanceDataList.Count;
        bufferWithArgs.SetData(bufferWithArgsData);

        context.cmd.DrawMeshInstancedIndirect(mesh, 0, material, 0, bufferWithArgs, 0);
    }

    public void Dispose()
    {
        GameObject.Destroy(mesh);
        GameObject.Destroy(material);
        bufferWithArgs.Dispose();
        perInstanceBuffer?.Dispose();
    }

    struct ConnectionPointVertex
    {
        public Vector4 pos;
    }

    struct PerInstanceData
    {
        public Vector4 objectPos;
        public Vec4u extra;
        public float radiusInMetres;
        public float minRadiusInPixels;
    }
}
