/*
 * Draws many copies of one wireframe mesh with a single indirect instanced draw. setMesh builds
 * the shared mesh, turning polygon edges into quads of line vertices and appending an optional
 * triangle mesh as point vertices, and records its index count in the indirect arguments.
 * setMeshFromPropBounds produces that input for a box and hands it to setMesh. Each frame, start
 * clears the instance list, add appends a transform with packed colors and handle values, and end
 * uploads the list to a structured buffer and issues the draw. A mesh must be set before the first
 * end, since only setMesh writes the index count per instance.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;

public class WireframeBatch : IDisposable
{
    private Mesh mesh;
    private Material material;
    private GraphicsBuffer bufferWithArgs;
    private GraphicsBuffer.IndirectDrawIndexedArgs[] bufferWithArgsData;
    private int perInstanceBufferCapacity;
    private GraphicsBuffer perInstanceBuffer;
    /// <summary>
    /// Instances for the current frame, filled between start and end; clearing keeps the list's
    /// capacity, which end uses to size the GPU buffer.
    /// </summary>
    List<PerInstanceData> perInstanceDataList = new List<PerInstanceData>();
    /// <summary>
    /// Line width last sent to the material; the initial -1 makes the first end upload
    /// lineWidthInPx.
    /// </summary>
    float currentLineWidthInPx = -1;
    public float lineWidthInPx = 5f;

    private readonly int lineWidthInPxShaderId = Shader.PropertyToID("_lineWidthInPx");
    private readonly int perInstanceDataShaderId = Shader.PropertyToID("_PerInstanceData");

    public WireframeBatch()
    {
        mesh = new Mesh();
        // The material's _lineWidthInPx and _PerInstanceData properties are set later, in end.
        Shader shader = Shader.Find("Custom/InstancedWireframe");
        material = new Material(shader);
        bufferWithArgs = new GraphicsBuffer(GraphicsBuffer.Target.IndirectArguments, 1, GraphicsBuffer.IndirectDrawIndexedArgs.size);
        // Single set of indexed indirect arguments; fields other than indexCountPerInstance and
        // instanceCount keep their zero defaults.
        bufferWithArgsData = new GraphicsBuffer.IndirectDrawIndexedArgs[1];
    }

    public void start()
    {
        perInstanceDataList.Clear();
    }

    public void add(PropHandle propHandle,Matrix4x4 objectMatrix, Color32 fillColor, Color32 lineColor)
    {
        const int shift = 8;
        // Each color packs into one uint with r, g and b in the top three bytes, the low byte zero
        // and alpha dropped; e.g. (255, 128, 0) gives 0xFF800000.
        uint fillColorInt = ((uint)fillColor.r << 24 | (uint)fillColor.g << 16 | (uint)fillColor.b << shift);
        uint lineColorInt = ((uint)lineColor.r << 24 | (uint)lineColor.g << 16 | (uint)lineColor.b << shift);
        // x and y carry the handle's real.v and real._playerIndexAndGeneration, z and w the fill
        // and line colors.
        Vec4u extra = new Vec4u
        {
            x = (uint)propHandle.real.v,
            y = propHandle.real._playerIndexAndGeneration,
            z = fillColorInt,
            w = lineColorInt,
        };

        PerInstanceData perInstanceData = new()
        {
            objectMatrix = objectMatrix,
            extra = extra,
        };
        perInstanceDataList.Add(perInstanceData);
    }

    unsafe public void end(RasterGraphContext context)
    {
        // An empty frame draws nothing and leaves both buffers and the material untouched.
        if (perInstanceDataList.Count == 0)
            return;

        if (currentLineWidthInPx != lineWidthInPx)
        {
            material.SetFloat(lineWidthInPxShaderId, lineWidthInPx);
            currentLineWidthInPx = lineWidthInPx;
        }

        // The buffer grows to the list's capacity rather than its count, so it follows the list's
        // own growth and never shrinks; a new buffer replaces the old one, so it must be bound to
        // the material again.
        if (perInstanceBufferCapacity < perInstanceDataList.Capacity)
        {
            perInstanceBuffer?.Dispose();
            perInstanceBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, perInstanceDataList.Capacity, Marshal.SizeOf(typeof(PerInstanceData)));
            perInstanceBufferCapacity = perInstanceDataList.Capacity;
            material.SetBuffer(perInstanceDataShaderId, perInstanceBuffer);
        }

        // Only the first Count elements are uploaded; slots past them keep older data, but
        // instanceCount limits the draw to Count instances.
        perInstanceBuffer.SetData(perInstanceDataList, 0, 0, perInstanceDataList.Count);
        bufferWithArgsData[0].instanceCount = (uint)perInstanceDataList.Count;
        bufferWithArgs.SetData(bufferWithArgsData);
        // Draws submesh 0 with shader pass 0, reading its arguments from offset 0 of the argument
        // buffer.
        context.cmd.DrawMeshInstancedIndirect(mesh, 0, material, 0, bufferWithArgs, 0);
    }

    /// <summary>
    /// Vertex layout matching WireframeVertex field for field: three float4 values in TexCoord0 to
    /// TexCoord2 and one uint in TexCoord3.
    /// </summary>
    static VertexAttributeDescriptor[] wireframeVertexAttributes = new[]
    {
        new VertexAttributeDescriptor(attribute: VertexAttribute.TexCoord0, format: VertexAttributeFormat.Float32, dimension: 4),
        new VertexAttributeDescriptor(attribute: VertexAttribute.TexCoord1, format: VertexAttributeFormat.Float32, dimension: 4),
        new VertexAttributeDescriptor(attribute: VertexAttribute.TexCoord2, format: VertexAttributeFormat.Float32, dimension: 4),
        new VertexAttributeDescriptor(attribute: VertexAttribute.TexCoord3, format: VertexAttributeFormat.UInt32, dimension: 1),
    };

    /// <summary>
    /// One GPU vertex: f0 to f2 hold positions, f1.w holds the width in pixels for line vertices,
    /// and u0 packs flags and color.
    /// </summary>
    unsafe struct WireframeVertex
    {
        public Vector4 f0;
        public Vector4 f1;
        public Vector4 f2;
        public uint u0;

        public WireframeVertex(Vector3 posA, Vector3 posB, Vector3 posC, bool selectAB, bool sign, float widthInPx, Color color)
        {
            f0 = new Vector4(posA.x, posA.y, posA.z, 0);
            f1 = new Vector4(posB.x, posB.y, posB.z, widthInPx);
            f2 = new Vector4(posC.x, posC.y, posC.z, 0);
            uint signUint = sign ? (uint)1 : 0;
            uint selectABUint = selectAB ? (uint)1 : 0;
            const uint isLine = 1;
            // Bit 0 of u0 marks a line vertex, bit 1 holds sign, bit 2 holds selectAB, and bits 8
            // to 31 hold the color scaled from 0..1 to 0..255; e.g. cyan with selectAB set and
            // sign clear gives 0x00FFFF05.
            u0 = ((selectABUint << 2) | (signUint << 1) | (isLine)) |
                ((uint)(color.r * 255) << 24 | (uint)(color.g * 255) << 16 | (uint)(color.b * 255) << 8);
        }

        /// <summary>
        /// Point vertex for the triangle mesh: the line bit and both flags are zero, and only f0
        /// carries a position.
        /// </summary>
        public WireframeVertex(Vector3 pos, Color color)
        {
            f0 = new Vector4(pos.x, pos.y, pos.z, 0);
            f1 = Vector4.zero;
            f2 = Vector4.zero;
            const bool sign = false;
            const bool selectAB = false;
            const uint isLine = 0;
            uint signUint = sign ? (uint)1 : 0;
            uint selectABUint = selectAB ? (uint)1 : 0;
            u0 = ((selectABUint << 2) | (signUint << 1) | (isLine)) |
                ((uint)(color.r * 255) << 24 | (uint)(color.g * 255) << 16 | (uint)(color.b * 255) << 8);
        }
    }

    /// <summary>
    /// Per-instance record read from _PerInstanceData; the buffer stride comes from Marshal.SizeOf,
    /// so field order and types set the GPU layout.
    /// </summary>
    struct PerInstanceData
    {
        public Matrix4x4 objectMatrix;
        public Vec4u extra;
    }

    public void setMesh(ComplexPolygonMesh complex, Mesh triangleMesh)
    {
        var vertices = new List<WireframeVertex>();
        var indices = new List<UInt32>();

        // Emits one edge as four vertices that share the same three positions and differ only in
        // selectAB and sign, plus two triangles (0, 1, 2) and (1, 3, 2) over them.
        void strokeLine(Vector3 posA, Vector3 neighbour, Vector3 associatedwithA, float widthInPx, Color color)
        {
            uint oldCount = (uint)vertices.Count;
            vertices.Add(new WireframeVertex(posA, neighbour, associatedwithA, false, true, widthInPx, color));
            vertices.Add(new WireframeVertex(posA, neighbour, associatedwithA, false, false, widthInPx, color));
            vertices.Add(new WireframeVertex(posA, neighbour, associatedwithA, true, true, widthInPx, color));
            vertices.Add(new WireframeVertex(posA, neighbour, associatedwithA, true, false, widthInPx, color));
            indices.Add(oldCount + 0);
            indices.Add(oldCount + 1);
            indices.Add(oldCount + 2);
            indices.Add(oldCount + 1);
            indices.Add(oldCount + 3);
            indices.Add(oldCount + 2);
        }

        // Each face is a closed loop of vertex indices; every consecutive pair, last to first
        // included, becomes one stroked edge, so an edge shared by two faces is stroked once per
        // face.
        foreach (var vertexList in complex.faces)
        {
            for (int i = 0; i < vertexList.Count; i++)
            {
                Vector3 pos = complex.vertices[vertexList[i]];
                Vector3 neighbourPos = complex.vertices[vertexList[(i + 1) % vertexList.Count]];
                Vector3 associatedWithPos = new Vector3();
                // Searches forward from the vertex after the neighbour for the first point not
                // colinear with the edge; e.g. on a four-vertex face at i = 3 the neighbour is
                // index 0 and the search starts at index 1. If all are colinear, the last point
                // tried, which is the neighbour itself, is kept.
                for (int offset = 0; offset < vertexList.Count; offset++)
                {
                    associatedWithPos = complex.vertices[vertexList[(i + 2 + offset) % vertexList.Count]];
                    if (!Utils.areColinear(pos, neighbourPos, associatedWithPos, 0.000001f))
                        break;
                }
                // Each edge gets width 5 and cyan here; lineWidthInPx reaches the shader
                // separately through the material.
                strokeLine(pos, neighbourPos, associatedWithPos, 5f, Color.cyan);
            }
        }

        if (triangleMesh != null)
        {
            // Triangle indices are offset by the number of line vertices already emitted, so they
            // point at the black point vertices appended here; only submesh 0 of triangleMesh is
            // read.
            var vertexBase = vertices.Count;
            foreach (var vertex in triangleMesh.vertices)
            {
                vertices.Add(new WireframeVertex(vertex, Color.black));
            }

            foreach (var triangleMeshIndex in triangleMesh.GetIndices(0))
            {
                indices.Add((uint)(vertexBase + triangleMeshIndex));
            }
        }

        mesh.SetVertexBufferParams(vertices.Count, wireframeVertexAttributes);
        mesh.SetIndexBufferParams(indices.Count, IndexFormat.UInt32);
        // These flags skip index validation and bounds recalculation, so the indices built above
        // must already be in range.
        const MeshUpdateFlags flags = MeshUpdateFlags.DontValidateIndices |
                                      MeshUpdateFlags.DontNotifyMeshUsers |
                                      MeshUpdateFlags.DontRecalculateBounds |
                                      MeshUpdateFlags.DontResetBoneBounds |
                                      MeshUpdateFlags.DontValidateLodRanges;
        mesh.SetVertexBufferData(vertices, 0, 0, vertices.Count, 0, flags);
        mesh.SetIndexBufferData(indices, 0, 0, indices.Count, flags);
        mesh.subMeshCount = 1;
        mesh.SetSubMesh(0, new SubMeshDescriptor(0, indices.Count, MeshTopology.Triangles), flags);
        // Stored now but sent to the GPU only when end writes the argument buffer.
        bufferWithArgsData[0].indexCountPerInstance = (uint)indices.Count;
    }

    /// <summary>
    /// Builds an axis-aligned box: in the corner names Max and Min give the x side and a to d the
    /// four y and z combinations. Its six quad faces supply the edges, and twelve triangles, two
    /// per side, the filled mesh.
    /// </summary>
    public void setMeshFromPropBounds(PropBounds b)
    {
        Vector3 aMax = new Vector3(b.xMax, b.yMin, b.zMin);
        Vector3 bMax = new Vector3(b.xMax, b.yMin, b.zMax);
        Vector3 cMax = new Vector3(b.xMax, b.yMax, b.zMin);
        Vector3 dMax = new Vector3(b.xMax, b.yMax, b.zMax);

        Vector3 aMin = new Vector3(b.xMin, b.yMin, b.zMin);
        Vector3 bMin = new Vector3(b.xMin, b.yMin, b.zMax);
        Vector3 cMin = new Vector3(b.xMin, b.yMax, b.zMin);
        Vector3 dMin = new Vector3(b.xMin, b.yMax, b.zMax);

        ComplexPolygonMesh complexMesh = new();
        complexMesh.vertices.Add(aMax);
        complexMesh.vertices.Add(bMax);
        complexMesh.vertices.Add(cMax);
        complexMesh.vertices.Add(dMax);
        complexMesh.vertices.Add(aMin);
        complexMesh.vertices.Add(bMin);
        complexMesh.vertices.Add(cMin);
        complexMesh.vertices.Add(dMin);

        var faces = complexMesh.faces;
        faces.Add(new List<short> { 3, 2, 0, 1 });
        faces.Add(new List<short> { 5, 7, 3, 1 });
        faces.Add(new List<short> { 4, 6, 7, 5 });
        faces.Add(new List<short> { 2, 6, 4, 0 });
        faces.Add(new List<short> { 6, 2, 3, 7 });
        faces.Add(new List<short> { 4, 5, 1, 0 });

        Mesh magnumOpusMesh = new Mesh();
        var vertices = new List<Vector3>();
        var indices = new List<int>();
        vertices.Add(aMax);
        vertices.Add(bMax);
        vertices.Add(cMax);
        vertices.Add(dMax);
        vertices.Add(aMin);
        vertices.Add(bMin);
        vertices.Add(cMin);
        vertices.Add(dMin);
        indices.Add(2);
        indices.Add(3);
        indices.Add(0);

        indices.Add(0);
        indices.Add(3);
        indices.Add(1);

        indices.Add(0);
        indices.Add(1);
        indices.Add(5);

        indices.Add(5);
        indices.Add(4);
        indices.Add(0);

        indices.Add(0);
        indices.Add(4);
        indices.Add(6);

        indices.Add(6);
        indices.Add(2);
        indices.Add(0);

        indices.Add(6);
        indices.Add(4);
        indices.Add(5);

        indices.Add(5);
        indices.Add(7);
        indices.Add(6);

        indices.Add(5);
        indices.Add(1);
        indices.Add(3);

        indices.Add(3);
        indices.Add(7);
        indices.Add(5);

        indices.Add(2);
        indices.Add(6);
        indices.Add(3);

        indices.Add(3);
        indices.Add(6);
        indices.Add(7);
        magnumOpusMesh.SetVertices(vertices);
        magnumOpusMesh.SetIndices(indices, MeshTopology.Triangles, 0);
        setMesh(complexMesh, magnumOpusMesh);
        // setMesh has already copied the vertices and indices into the batch mesh, so this
        // temporary mesh is no longer needed.
        UnityEngine.Object.Destroy(magnumOpusMesh);
    }

    public void Dispose()
    {
        UnityEngine.Object.Destroy(mesh);
        UnityEngine.Object.Destroy(material);
        bufferWithArgs.Dispose();
        // perInstanceBuffer exists only after an end call that had instances, hence the null
        // check.
        perInstanceBuffer?.Dispose();
    }
}
