// Stand-in for Unity's renderer components (Unity is not available here): they keep their materials, property blocks, meshes and positions and draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        readonly List<Material> materials = new List<Material>();
        readonly Dictionary<int, Dictionary<int, object>> propertyBlocks = new Dictionary<int, Dictionary<int, object>>();
        public bool enabled { get; set; } = true;

        public Material material
        {
            set
            {
                materials.Clear();
                materials.Add(value);
            }
        }

        public void GetMaterials(List<Material> m)
        {
            m.Clear();
            m.AddRange(materials);
        }

        public void SetMaterials(List<Material> m)
        {
            materials.Clear();
            materials.AddRange(m);
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => GetPropertyBlock(properties, -1);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => SetPropertyBlock(properties, -1);

        public void GetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            properties.values.Clear();
            if (propertyBlocks.TryGetValue(materialIndex, out Dictionary<int, object> stored))
            {
                foreach (var pair in stored) properties.values[pair.Key] = pair.Value;
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) =>
            propertyBlocks[materialIndex] = new Dictionary<int, object>(properties.values);
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Returns the shared mesh itself, while Unity's mesh getter gives the filter its own copy
        /// of the shared mesh on first read.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];

        public int positionCount => positions.Length;

        /// <summary>
        /// Here the count follows the array's length, while in Unity SetPositions keeps
        /// positionCount, which has to be set first.
        /// </summary>
        public void SetPositions(Vector3[] positions) => this.positions = (Vector3[])positions.Clone();

        public int GetPositions(Vector3[] result)
        {
            int n = System.Math.Min(result.Length, positions.Length);
            System.Array.Copy(positions, result, n);
            return n;
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1;
        public Color color { get; set; } = Color.white;
    }
}
