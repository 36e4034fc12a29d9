// Stand-in for Unity's art assets (Unity is not available here): Mesh, Material, Shader, Texture, Sprite and friends store what they are given and draw nothing.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles }
    public enum RenderTextureFormat { ARGB32 }

    public class Mesh : Object
    {
        readonly List<int[]> subMeshIndices = new List<int[]> { new int[0] };
        public Vector3[] vertices { get; set; } = new Vector3[0];
        /// <summary>
        /// Only the first submesh's indices come back here, while Unity's triangles gathers the
        /// triangles of every submesh.
        /// </summary>
        public int[] triangles => subMeshIndices[0];

        public int subMeshCount
        {
            get => subMeshIndices.Count;
            set
            {
                while (subMeshIndices.Count < value) subMeshIndices.Add(new int[0]);
                if (value < subMeshIndices.Count) subMeshIndices.RemoveRange(value, subMeshIndices.Count - value);
            }
        }

        public int[] GetIndices(int submesh) => subMeshIndices[submesh];
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();

        public void SetIndices(List<int> indices, MeshTopology topology, int submesh)
        {
            // An index past the last submesh grows subMeshCount in this stub, while Unity needs
            // subMeshCount raised first and reports an error otherwise.
            if (submesh >= subMeshCount) subMeshCount = submesh + 1;
            subMeshIndices[submesh] = indices.ToArray();
        }

        // Vertex and index buffers of a custom layout are for the GPU alone: nothing is kept.
        public void SetVertexBufferParams(int vertexCount, params VertexAttributeDescriptor[] attributes) { }
        public void SetIndexBufferParams(int indexCount, IndexFormat format) { }
        public void SetVertexBufferData<T>(List<T> data, int dataStart, int meshBufferStart, int count, int stream = 0, MeshUpdateFlags flags = MeshUpdateFlags.Default) { }
        public void SetIndexBufferData<T>(List<T> data, int dataStart, int meshBufferStart, int count, MeshUpdateFlags flags = MeshUpdateFlags.Default) { }
        public void SetSubMesh(int index, SubMeshDescriptor desc, MeshUpdateFlags flags = MeshUpdateFlags.Default) { }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> propertyIds = new Dictionary<string, int>();

        /// <summary>
        /// Any name gives a fresh Shader in this stub, while Unity's Shader.Find returns null when
        /// no shader of that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            if (!propertyIds.TryGetValue(name, out int id))
            {
                propertyIds[name] = id = propertyIds.Count + 1;
            }
            return id;
        }
    }

    // Shader properties by id, as a Material or MaterialPropertyBlock holds them.
    public class ShaderProperties
    {
        public readonly Dictionary<int, object> values = new Dictionary<int, object>();
        public void SetFloat(int id, float value) => values[id] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;
        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;
        public void SetBuffer(int id, GraphicsBuffer value) => values[id] = value;
    }

    public class Material : Object
    {
        public Shader shader;
        public readonly ShaderProperties properties = new ShaderProperties();
        public Material(Shader shader) { this.shader = shader; }
        public Material() { }
        public void SetFloat(int nameID, float value) => properties.SetFloat(nameID, value);
        public void SetBuffer(int nameID, GraphicsBuffer value) => properties.SetBuffer(nameID, value);
    }

    public class MaterialPropertyBlock : ShaderProperties
    {
    }

    public class Texture : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class TextAsset : Object
    {
        public string text { get; set; } = "";
    }

    public struct RenderTextureDescriptor
    {
        public int width;
        public int height;
        public RenderTextureFormat colorFormat;
        public int depthBufferBits;
        public int msaaSamples;
        public bool sRGB;
        public bool useMipMap;
        public bool autoGenerateMips;
        public bool enableRandomWrite;

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits, int mipCount)
        {
            this = default;
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
            msaaSamples = 1;
        }
    }

    public class GraphicsBuffer : System.IDisposable
    {
        public enum Target { Structured, IndirectArguments }

        public struct IndirectDrawIndexedArgs
        {
            public const int size = 20;
            public uint indexCountPerInstance;
            public uint instanceCount;
        }

        public readonly Target target;
        public readonly int count;
        public readonly int stride;
        public System.Array data { get; private set; }

        public GraphicsBuffer(Target target, int count, int stride)
        {
            this.target = target;
            this.count = count;
            this.stride = stride;
        }

        public void SetData(System.Array data) => this.data = (System.Array)data.Clone();
        /// <summary>
        /// The stored contents become just the copied range, and graphicsBufferStartIndex is
        /// ignored, while Unity writes the range into the existing buffer at that offset and leaves
        /// the rest in place.
        /// </summary>
        public void SetData<T>(List<T> data, int managedBufferStartIndex, int graphicsBufferStartIndex, int count) => this.data = data.GetRange(managedBufferStartIndex, count).ToArray();
        public void Dispose() => data = null;
    }
}
