// Stand-in for Unity's Resources (Unity is not available here): GameObject prefabs come from Resources/<path>.json, art is a blank placeholder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        static string Root => Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type type)
        {
            // A request for a plain Object is served as a GameObject prefab. Unity's
            // Resources.Load returns whatever asset is stored at the path, of any type.
            if (type == typeof(Object)) type = typeof(GameObject);
            if (cache.TryGetValue((path, type), out Object cached)) return cached;
            Object result;
            string json = Path.Combine(Root, path + ".json");
            if (type == typeof(GameObject) && File.Exists(json))
            {
                result = PrefabLoader.Load(json);
            }
            else if (type == typeof(GameObject))
            {
                result = null;
            }
            else if (typeof(Component).IsAssignableFrom(type))
            {
                result = ((GameObject)Load(path, typeof(GameObject)))?.GetComponent(type);
            }
            else if (type == typeof(TextAsset))
            {
                string file = Directory.Exists(Path.GetDirectoryName(Path.Combine(Root, path)))
                    ? Directory.GetFiles(Path.GetDirectoryName(Path.Combine(Root, path)), Path.GetFileName(path) + ".*").FirstOrDefault() : null;
                // Any file extension matches here, and the asset is named with the whole path
                // given, where Unity names a loaded asset by its file name alone.
                result = file == null ? null : new TextAsset { text = File.ReadAllText(file), name = path };
            }
            else
            {
                // Any other type gets a new blank object named after the path, even when nothing
                // exists there. Unity instead returns null for a path with no asset of that type.
                result = Placeholder(type, path);
            }
            cache[(path, type)] = result;
            return result;
        }

        /// <summary>
        /// Unity returns the actual built-in asset. This stub builds a fresh blank placeholder on
        /// every call, outside the cache, so two calls with the same path give two different
        /// objects.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object => (T)Placeholder(typeof(T), path);

        internal static Object Placeholder(Type type, string path)
        {
            // An abstract type is filled with the first concrete subtype found in that type's
            // assembly, so the object's runtime type is whichever subtype comes first there.
            Type concrete = type.IsAbstract ? type.Assembly.GetTypes().First(t => type.IsAssignableFrom(t) && !t.IsAbstract) : type;
            Object o = (Object)Activator.CreateInstance(concrete, true);
            o.name = path;
            return o;
        }
    }

    // Builds a prefab asset (not in the scene, gets no messages) from Resources/<path>.json: objects with a name and optional layer,
    // position, rotation (Euler degrees), scale, active, components ({type, fields}) and children. Fields are set once the whole tree
    // is built, so a {"path": ...} value can name any object by its path from the root; an {"asset": ...} value loads another resource.
    static class PrefabLoader
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static GameObject Load(string file)
        {
            using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true });
            var fields = new List<(Component, JsonElement)>();
            bool wasBuilding = SceneRegistry.buildingAsset;
            SceneRegistry.buildingAsset = true;
            GameObject root;
            try
            {
                root = Build(doc.RootElement, null, fields);
            }
            finally
            {
                SceneRegistry.buildingAsset = wasBuilding;
            }
            foreach (var (c, obj) in fields)
            {
                foreach (JsonProperty p in obj.EnumerateObject()) Set(c, p.Name, p.Value, root);
            }
            return root;
        }

        static GameObject Build(JsonElement e, Transform parent, List<(Component, JsonElement)> fields)
        {
            var go = new GameObject(e.GetProperty("name").GetString());
            if (parent != null) go.transform.SetParent(parent, false);
            if (e.TryGetProperty("layer", out JsonElement layer)) go.layer = layer.GetInt32();
            if (e.TryGetProperty("position", out JsonElement pos)) go.transform.localPosition = (Vector3)Convert(pos, typeof(Vector3), null);
            if (e.TryGetProperty("rotation", out JsonElement rot)) go.transform.localRotation = Quaternion.Euler((Vector3)Convert(rot, typeof(Vector3), null));
            if (e.TryGetProperty("scale", out JsonElement scale)) go.transform.localScale = (Vector3)Convert(scale, typeof(Vector3), null);
            if (e.TryGetProperty("components", out JsonElement comps))
            {
                foreach (JsonElement c in comps.EnumerateArray())
                {
                    string typeName = c.GetProperty("type").GetString();
                    Type type = FindType(typeName) ?? throw new Exception("Prefab component type not found: " + typeName);
                    Component comp = type == typeof(Transform) ? go.transform : go.AddComponent(type);
                    if (c.TryGetProperty("fields", out JsonElement f)) fields.Add((comp, f));
                }
            }
            if (e.TryGetProperty("children", out JsonElement children))
            {
                foreach (JsonElement c in children.EnumerateArray()) Build(c, go.transform, fields);
            }
            if (e.TryGetProperty("active", out JsonElement active) && !active.GetBoolean()) go.SetActive(false);
            return go;
        }

        static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
        static Type FindType(string name)
        {
            if (types.TryGetValue(name, out Type t)) return t;
            Assembly game = Assembly.GetEntryAssembly();
            IEnumerable<Assembly> asms = AppDomain.CurrentDomain.GetAssemblies().OrderBy(a => a == game ? 0 : a == typeof(Object).Assembly ? 1 : 2);
            foreach (Assembly a in asms)
            {
                Type[] all;
                try { all = a.GetTypes(); } catch (ReflectionTypeLoadException ex) { all = ex.Types.Where(x => x != null).ToArray(); }
                t = all.FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x) && x.Namespace == null)
                    ?? all.FirstOrDefault(x => (x.Name == name || x.FullName == name) && typeof(Component).IsAssignableFrom(x));
                if (t != null) break;
            }
            return types[name] = t;
        }

        static void Set(object target, string name, JsonElement value, GameObject root)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Members | BindingFlags.DeclaredOnly);
                if (f != null)
                {
                    f.SetValue(target, Convert(value, f.FieldType, root));
                    SceneRegistry.loaderFields.Add(f);
                    return;
                }
                PropertyInfo p = t.GetProperty(name, Members | BindingFlags.DeclaredOnly);
                if (p != null && p.CanWrite)
                {
                    p.SetValue(target, Convert(value, p.PropertyType, root));
                    FieldInfo backing = t.GetField("<" + name + ">k__BackingField", Members | BindingFlags.DeclaredOnly);
                    if (backing != null) SceneRegistry.loaderFields.Add(backing);
                    return;
                }
            }
            throw new Exception($"Prefab field {name} not found on {target.GetType().Name}");
        }

        static object Convert(JsonElement v, Type type, GameObject root)
        {
            if (v.ValueKind == JsonValueKind.Null) return null;
            Type nullable = Nullable.GetUnderlyingType(type);
            if (nullable != null) type = nullable;
            if (type.IsEnum)
            {
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt64());
            }
            if (type == typeof(string)) return v.GetString();
            if (type == typeof(bool)) return v.GetBoolean();
            if (type.IsPrimitive) return System.Convert.ChangeType(type == typeof(float) || type == typeof(double) ? v.GetDouble() : (object)v.GetInt64(), type);
            if (type == typeof(LayerMask))
            {
                return v.ValueKind == JsonValueKind.Array ? (LayerMask)LayerMask.GetMask(v.EnumerateArray().Select(x => x.GetString()).ToArray()) : (LayerMask)v.GetInt32();
            }
            if (typeof(Object).IsAssignableFrom(type) || type.IsInterface)
            {
                if (v.TryGetProperty("asset", out JsonElement asset)) return Resources.Load(asset.GetString(), type);
                Transform t = root.transform.Find(v.GetProperty("path").GetString()) ?? throw new Exception("Prefab path not found: " + v.GetProperty("path").GetString());
                return type == typeof(GameObject) ? t.gameObject : type == typeof(Transform) ? t : t.gameObject.GetComponent(type);
            }
            if (type.IsArray)
            {
                JsonElement[] items = v.EnumerateArray().ToArray();
                Array a = Array.CreateInstance(type.GetElementType(), items.Length);
                for (int i = 0; i < items.Length; i++) a.SetValue(Convert(items[i], type.GetElementType(), root), i);
                return a;
            }
            if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in v.EnumerateArray()) list.Add(Convert(item, type.GetGenericArguments()[0], root));
                return list;
            }
            if (v.ValueKind == JsonValueKind.Array)
            {
                float[] n = v.EnumerateArray().Select(x => x.GetSingle()).ToArray();
                if (type == typeof(Quaternion)) return n.Length == 4 ? new Quaternion(n[0], n[1], n[2], n[3]) : Quaternion.Euler(n[0], n[1], n[2]);
                if (type == typeof(Color)) return new Color(n[0], n[1], n[2], n.Length > 3 ? n[3] : 1);
                if (type == typeof(Color32)) return new Color32((byte)n[0], (byte)n[1], (byte)n[2], n.Length > 3 ? (byte)n[3] : (byte)255);
                if (type == typeof(Bounds)) return new Bounds(new Vector3(n[0], n[1], n[2]), new Vector3(n[3], n[4], n[5]));
                object s = Activator.CreateInstance(type);
                FieldInfo[] fs = type.GetFields(BindingFlags.Instance | BindingFlags.Public);
                for (int i = 0; i < n.Length; i++) fs[i].SetValue(s, System.Convert.ChangeType(n[i], fs[i].FieldType));
                return s;
            }
            object o = type.IsValueType || type.GetConstructor(Members, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            foreach (JsonProperty p in v.EnumerateObject()) Set(o, p.Name, p.Value, root);
            return o;
        }
    }
}
