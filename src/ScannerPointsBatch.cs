/*
 * Draws up to 300000 scanner points with one indirect instanced draw of a shared quad. Callers
 * write positions into points. Each draw uploads the whole array to a structured buffer that the
 * material reads as _PerInstanceData, and sends the point size only when it has changed. The
 * constructor builds the quad and the single indirect-args record, and Dispose releases the mesh,
 * the material and both GPU buffers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;
using Object = UnityEngine.Object;

public class ScannerPointsBatch : IDisposable
{
	private Mesh mesh;
	private Material material;
	private GraphicsBuffer bufferWithArgs;
	private GraphicsBuffer.IndirectDrawIndexedArgs[] bufferWithArgsData;
	public const int POINTS_COUNT = 300000;

	private GraphicsBuffer perInstanceBuffer;
	/// <summary>
	/// Three floats per point: point i occupies indices 3i to 3i+2, for 900000 floats in all.
	/// Callers write into it directly between draws.
	/// </summary>
	public readonly float[] points = new float[POINTS_COUNT*3];

	/// <summary>
	/// The −1 starting value never equals a valid size, so the first draw always sends the size to
	/// the material.
	/// </summary>
	private float currentScannerPointSizeInPx = -1;
	public float scannerPointSizeInPx = 5;

	readonly int scannerPointSizeInPxShaderId = Shader.PropertyToID("_scannerPointSizeInPx");
	readonly int perInstanceDataShaderId = Shader.PropertyToID("_PerInstanceData");
	public ScannerPointsBatch()
	{
		var shader = Shader.Find("Custom/ScannerPointsShader");
		material = new Material(shader);

		// Holds exactly one indexed indirect-draw record, which gives the index and instance
		// counts the draw uses.
		bufferWithArgs = new GraphicsBuffer(GraphicsBuffer.Target.IndirectArguments, 1, GraphicsBuffer.IndirectDrawIndexedArgs.size);
		bufferWithArgsData = new GraphicsBuffer.IndirectDrawIndexedArgs[1];

		// This must run after bufferWithArgsData exists, because it writes indexCountPerInstance.
		// It must also run before the SetData below, so that the upload carries both counts.
		setupBaseMesh();
		// One 4-byte element per float in points, so 900000 elements or about 3.6 MB.
		perInstanceBuffer = new GraphicsBuffer(GraphicsBuffer.Target.Structured, points.Length, Marshal.SizeOf(typeof(float)));
		material.SetBuffer(perInstanceDataShaderId, perInstanceBuffer);

		bufferWithArgsData[0].instanceCount = (uint) POINTS_COUNT;
		bufferWithArgs.SetData(bufferWithArgsData);
	}

	public void draw(RasterGraphContext context)
	{
		if(currentScannerPointSizeInPx != scannerPointSizeInPx)
		{
			material.SetFloat(scannerPointSizeInPxShaderId, scannerPointSizeInPx);
			currentScannerPointSizeInPx = scannerPointSizeInPx;
		}

		// The full array is uploaded on every draw, whether or not any point changed.
		perInstanceBuffer.SetData(points);

		// The counts come from bufferWithArgs: 6 indices per instance, times 300000 instances.
		context.cmd.DrawMeshInstancedIndirect(mesh, 0, material, 0, bufferWithArgs);
	}

	///<summary>Sets up mesh data that can be reused later,
	///eg vertex buffers and index buffers
	///</summary>
	void setupBaseMesh()
	{
		var vertices = new List<ScannerPointVertex>();
		var indices = new List<uint>();

		// The corners of a 2-unit square sit in the first two components; the last two are zero.
		var point1 = new Vector4(-1, -1, 0, 0);
		var point2 = new Vector4(1, -1, 0, 0);
		var point3 = new Vector4(-1, 1, 0, 0);
		var point4 = new Vector4(1, 1, 0, 0);

		var start = (uint) vertices.Count;

		vertices.Add(new ScannerPointVertex {pos = point1});
		vertices.Add(new ScannerPointVertex {pos = point2});
		vertices.Add(new ScannerPointVertex {pos = point3});
		vertices.Add(new ScannerPointVertex {pos = point4});

		// Triangles (0,1,2) and (1,3,2) share an edge and together cover the square.
		indices.Add(start);
		indices.Add(start + 1);
		indices.Add(start + 2);
		indices.Add(start + 1);
		indices.Add(start + 3);
		indices.Add(start + 2);

		mesh = new Mesh();
		mesh.SetVertexBufferParams(vertices.Count, scannerPointVertexAttributes);
		mesh.SetIndexBufferParams(indices.Count, IndexFormat.UInt32);

		// These flags skip bounds recalculation, index validation and user notification on each
		// buffer write below.
		var flags = MeshUpdateFlags.DontRecalculateBounds
		            | MeshUpdateFlags.DontResetBoneBounds
		            | MeshUpdateFlags.DontNotifyMeshUsers
		            | MeshUpdateFlags.DontValidateIndices
		            | MeshUpdateFlags.DontValidateLodRanges;

		mesh.SetVertexBufferData(vertices, 0, 0, vertices.Count, 0, flags);
		mesh.SetIndexBufferData(indices, 0, 0, indices.Count, flags);

		mesh.subMeshCount = 1;
		mesh.SetSubMesh(0, new SubMeshDescriptor(0, indices.Count, MeshTopology.Triangles), flags);

		bufferWithArgsData[0].indexCountPerInstance = (uint)indices.Count;
	}

	/// <summary>
	/// Unity objects are released with Object.Destroy, while the GPU buffers are disposed directly.
	/// </summary>
	public void Dispose()
	{
		Object.Destroy(mesh);
		Object.Destroy(material);
		bufferWithArgs.Dispose();
		perInstanceBuffer.Dispose();
	}

	struct ScannerPointVertex
	{
		public Vector4 pos;
	}

	/// <summary>
	/// A single four-float attribute matches ScannerPointVertex, whose only field is one Vector4,
	/// giving 16 bytes per vertex.
	/// </summary>
	static VertexAttributeDescriptor[] scannerPointVertexAttributes =
	{
		new VertexAttributeDescriptor(VertexAttribute.TexCoord0, VertexAttributeFormat.Float32, 4),
	};
}
