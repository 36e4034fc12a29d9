// Stand-in for Unity's render pipeline API (Unity is not available here): URP passes, RenderGraph and command buffers are recorded types that draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Collections;
using UnityEngine.Rendering.RenderGraphModule;
using UnityEngine.Rendering.Universal;

namespace UnityEngine.Rendering
{
    public enum VertexAttribute { Position, TexCoord0, TexCoord1, TexCoord2, TexCoord3 }
    public enum VertexAttributeFormat { Float32, UInt32 }
    public enum IndexFormat { UInt16, UInt32 }
    public enum RTClearFlags { All = 7 }

    [Flags]
    public enum MeshUpdateFlags
    {
        Default = 0,
        DontValidateIndices = 1,
        DontResetBoneBounds = 2,
        DontNotifyMeshUsers = 4,
        DontRecalculateBounds = 8,
        DontValidateLodRanges = 16
    }

    public struct VertexAttributeDescriptor
    {
        public VertexAttribute attribute;
        public VertexAttributeFormat format;
        public int dimension;
        public int stream;

        public VertexAttributeDescriptor(VertexAttribute attribute = VertexAttribute.Position, VertexAttributeFormat format = VertexAttributeFormat.Float32, int dimension = 3, int stream = 0)
        {
            this.attribute = attribute;
            this.format = format;
            this.dimension = dimension;
            this.stream = stream;
        }
    }

    public struct SubMeshDescriptor
    {
        public int indexStart;
        public int indexCount;
        public MeshTopology topology;

        public SubMeshDescriptor(int indexStart, int indexCount, MeshTopology topology = MeshTopology.Triangles)
        {
            this.indexStart = indexStart;
            this.indexCount = indexCount;
            this.topology = topology;
        }
    }

    public struct ScriptableRenderContext
    {
    }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera> beginCameraRendering;

        // The player loop renders each enabled camera after LateUpdate, as Unity does.
        internal static void RenderCameras()
        {
            foreach (Camera camera in SceneRegistry.Find<Camera>(false).ToList())
            {
                if (!camera.enabled) continue;
                beginCameraRendering?.Invoke(new ScriptableRenderContext(), camera);
                var data = camera.GetComponent<UniversalAdditionalCameraData>();
                if (data != null) data.scriptableRenderer.Render(camera);
            }
        }
    }

    public class RTHandle
    {
        public RenderTextureDescriptor descriptor;
        public void Release() { }
        /// <summary>
        /// Each conversion gives a new empty Texture, while Unity gives the handle's own render
        /// texture.
        /// </summary>
        public static implicit operator Texture(RTHandle handle) => new Texture();
    }

    public abstract class ContextItem
    {
    }

    public class ContextContainer
    {
        readonly Dictionary<Type, ContextItem> items = new Dictionary<Type, ContextItem>();

        public T Get<T>() where T : ContextItem, new()
        {
            if (!items.TryGetValue(typeof(T), out ContextItem item))
            {
                items[typeof(T)] = item = new T();
            }
            return (T)item;
        }
    }

    // Nothing is rendered, so a readback reads a cleared target: all zeros.
    public struct AsyncGPUReadbackRequest
    {
        public int width;
        public int height;
        public void WaitForCompletion() { }
        public NativeArray<T> GetData<T>(int layer = 0) where T : struct => new NativeArray<T>(width * height, Allocator.Temp);
    }

    public static class AsyncGPUReadback
    {
        public static AsyncGPUReadbackRequest Request(Texture src, int mipIndex, int x, int width, int y, int height, int z, int depth, Action<AsyncGPUReadbackRequest> callback)
        {
            var request = new AsyncGPUReadbackRequest { width = width, height = height };
            // The callback runs at once, before Request returns, while Unity calls it later, once
            // the GPU has finished the copy.
            callback?.Invoke(request);
            return request;
        }
    }

    public static class Blitter
    {
        public static void BlitTexture(RasterCommandBuffer cmd, TextureHandle source, Vector4 scaleBias, Material material, int pass) { }
    }

    public class RasterCommandBuffer
    {
        public void ClearRenderTarget(RTClearFlags clearFlags, Color backgroundColor) { }
        public void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, int shaderPass, GraphicsBuffer bufferWithArgs, int argsOffset = 0) { }
        public void DrawProceduralIndirect(Matrix4x4 matrix, Material material, int shaderPass, MeshTopology topology, GraphicsBuffer bufferWithArgs) { }
    }
}

namespace UnityEngine.Rendering.RenderGraphModule
{
    public enum AccessFlags { Read = 1, Write = 2, ReadWrite = 3 }

    public delegate void BaseRenderFunc<PassData, ContextType>(PassData data, ContextType renderGraphContext) where PassData : class, new();

    public struct TextureDesc
    {
        public int width;
        public int height;
    }

    public struct TextureHandle
    {
        internal TextureDesc desc;
        public TextureDesc GetDescriptor(RenderGraph renderGraph) => desc;
    }

    public class RasterGraphContext
    {
        public RasterCommandBuffer cmd = new RasterCommandBuffer();
    }

    public interface IRasterRenderGraphBuilder : IDisposable
    {
        void SetRenderAttachment(TextureHandle tex, int index, AccessFlags flags = AccessFlags.Write);
        void SetRenderAttachmentDepth(TextureHandle tex, AccessFlags flags = AccessFlags.Write);
        void UseTexture(TextureHandle input, AccessFlags flags = AccessFlags.Read);
        void SetRenderFunc<PassData>(BaseRenderFunc<PassData, RasterGraphContext> renderFunc) where PassData : class, new();
    }

    // Records each pass's render func and runs it once with a plain context when the graph executes.
    public class RenderGraph
    {
        readonly List<Action> renderFuncs = new List<Action>();

        class Builder : IRasterRenderGraphBuilder
        {
            public RenderGraph graph;
            public object passData;
            public void SetRenderAttachment(TextureHandle tex, int index, AccessFlags flags = AccessFlags.Write) { }
            public void SetRenderAttachmentDepth(TextureHandle tex, AccessFlags flags = AccessFlags.Write) { }
            public void UseTexture(TextureHandle input, AccessFlags flags = AccessFlags.Read) { }
            /// <summary>
            /// Each recorded pass runs with a new RasterGraphContext, and attachments and texture
            /// uses are ignored.
            /// </summary>
            public void SetRenderFunc<PassData>(BaseRenderFunc<PassData, RasterGraphContext> renderFunc) where PassData : class, new() => graph.renderFuncs.Add(() => renderFunc((PassData)passData, new RasterGraphContext()));
            public void Dispose() { }
        }

        public TextureHandle ImportTexture(RTHandle rt) => new TextureHandle { desc = new TextureDesc { width = rt.descriptor.width, height = rt.descriptor.height } };

        public IRasterRenderGraphBuilder AddRasterRenderPass<PassData>(string passName, out PassData passData) where PassData : class, new()
        {
            passData = new PassData();
            return new Builder { graph = this, passData = passData };
        }

        internal void Execute()
        {
            // Every recorded pass runs, in recording order, while Unity's RenderGraph may cull
            // passes whose outputs nothing uses.
            foreach (Action renderFunc in renderFuncs) renderFunc();
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public enum RenderPassEvent { BeforeRendering = 0, AfterRendering = 1000 }

    public abstract class ScriptableRenderPass
    {
        public RenderPassEvent renderPassEvent { get; set; }
        public virtual void RecordRenderGraph(RenderGraph renderGraph, ContextContainer frameData) { }
    }

    public class ScriptableRenderer
    {
        public readonly List<ScriptableRenderPass> queuedPasses = new List<ScriptableRenderPass>();
        public void EnqueuePass(ScriptableRenderPass pass) => queuedPasses.Add(pass);

        internal void Render(Camera camera)
        {
            var passes = queuedPasses.OrderBy(p => p.renderPassEvent).ToList();
            queuedPasses.Clear();
            var frameData = new ContextContainer();
            frameData.Get<UniversalCameraData>().camera = camera;
            var resources = frameData.Get<UniversalResourceData>();
            var target = new TextureHandle { desc = new TextureDesc { width = camera.pixelWidth, height = camera.pixelHeight } };
            // Colour and depth share one handle sized to the camera in this stub, while URP gives
            // separate colour and depth textures.
            resources.cameraDepthTexture = resources.activeDepthTexture = resources.activeColorTexture = target;
            var renderGraph = new RenderGraph();
            foreach (ScriptableRenderPass pass in passes) pass.RecordRenderGraph(renderGraph, frameData);
            renderGraph.Execute();
        }
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        public ScriptableRenderer scriptableRenderer { get; } = new ScriptableRenderer();
    }

    public class UniversalResourceData : ContextItem
    {
        public TextureHandle cameraDepthTexture;
        public TextureHandle activeDepthTexture;
        public TextureHandle activeColorTexture;
    }

    public class UniversalCameraData : ContextItem
    {
        public Camera camera;
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var data = camera.gameObject.GetComponent<UniversalAdditionalCameraData>();
            return data != null ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }

    public static class RenderingUtils
    {
        public static bool ReAllocateHandleIfNeeded(ref RTHandle handle, in RenderTextureDescriptor descriptor)
        {
            // Only width and height are compared in this stub, while Unity also reallocates when
            // other descriptor fields, such as the format, differ.
            if (handle != null && handle.descriptor.width == descriptor.width && handle.descriptor.height == descriptor.height)
            {
                return false;
            }
            handle = new RTHandle { descriptor = descriptor };
            return true;
        }
    }
}
