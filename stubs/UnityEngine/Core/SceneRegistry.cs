// Stand-in for Unity's native object bookkeeping (Unity is not available here): live scene objects, message dispatch, activation, destruction and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    static class MessageCache
    {
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string message)
        {
            lock (methods)
            {
                if (methods.TryGetValue((type, message), out MethodInfo m)) return m;
                for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                methods[(type, message)] = m;
                return m;
            }
        }

        public static void Invoke(Object target, string message)
        {
            MethodInfo m = Find(target.GetType(), message);
            if (m == null) return;
            try
            {
                m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target);
            }
        }
    }

    static class SceneRegistry
    {
        internal static bool buildingAsset;
        // While a scene is being built, Awake and OnEnable wait until all its objects exist, as when Unity loads a scene.
        internal static int suspended;
        static readonly List<GameObject> live = new List<GameObject>();
        static int holes;
        static readonly List<Object> pendingDestroy = new List<Object>();

        internal static void Register(GameObject go)
        {
            go.inScene = true;
            live.Add(go);
        }

        internal static IEnumerable<GameObject> Live()
        {
            for (int i = 0; i < live.Count; i++)
            {
                GameObject go = live[i];
                if (go != null) yield return go;
            }
        }

        internal static GameObject[] Snapshot()
        {
            if (holes > 0)
            {
                live.RemoveAll(g => g is null);
                holes = 0;
            }
            return live.ToArray();
        }

        internal static IEnumerable<T> Find<T>(bool includeInactive) where T : Object
        {
            foreach (GameObject go in Live())
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) yield return g;
                foreach (Component c in go.components)
                {
                    if (c is T t && !c.destroyed) yield return t;
                }
            }
        }

        internal static void RefreshBehaviour(MonoBehaviour mb)
        {
            GameObject go = mb.owner;
            if (go == null || !go.inScene || mb.destroyed || suspended > 0) return;
            if (go.activeInHierarchy && !mb.awoken)
            {
                mb.awoken = true;
                MessageCache.Invoke(mb, "Awake");
            }
            bool want = !mb.destroyed && mb.enabledFlag && go.activeInHierarchy;
            if (want != mb.onEnableCalled)
            {
                mb.onEnableCalled = want;
                MessageCache.Invoke(mb, want ? "OnEnable" : "OnDisable");
            }
        }

        internal static void Refresh(GameObject go)
        {
            if (!go.inScene || go.destroyed) return;
            foreach (Component c in go.components.ToArray())
            {
                if (c is MonoBehaviour mb && mb.owner == go) RefreshBehaviour(mb);
            }
            foreach (Transform child in go.transform.children.ToArray()) Refresh(child.owner);
        }

        internal static void DestroyLater(Object obj)
        {
            if (!(obj is null) && !obj.destroyed) pendingDestroy.Add(obj);
        }

        internal static void FlushDestroys()
        {
            Object[] due = pendingDestroy.ToArray();
            pendingDestroy.Clear();
            foreach (Object o in due) DestroyNow(o);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    go.transform.parentTransform?.children.RemoveAll(t => ReferenceEquals(t, go.transform));
                    go.transform.parentTransform = null;
                    break;
                case Transform t:
                    Debug.LogError("Destroying the Transform component is not permitted: destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb) Retire(mb);
                    c.owner?.components.Remove(c);
                    c.destroyed = true;
                    break;
                default:
                    obj.destroyed = true;
                    break;
            }
        }

        static void Retire(MonoBehaviour mb)
        {
            if (mb.destroyed) return;
            if (mb.onEnableCalled)
            {
                mb.onEnableCalled = false;
                MessageCache.Invoke(mb, "OnDisable");
            }
            if (mb.awoken) MessageCache.Invoke(mb, "OnDestroy");
            mb.destroyed = true;
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            if (go.destroyed || go.destroying) return;
            go.destroying = true;
            into.Add(go);
            foreach (Transform child in go.transform.children.ToArray()) Collect(child.owner, into);
        }

        static void DestroyGameObject(GameObject go)
        {
            var doomed = new List<GameObject>();
            Collect(go, doomed);
            foreach (GameObject g in doomed)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.destroyed && mb.onEnableCalled)
                    {
                        mb.onEnableCalled = false;
                        MessageCache.Invoke(mb, "OnDisable");
                    }
                }
            }
            foreach (GameObject g in doomed)
            {
                foreach (Component c in g.components.ToArray())
                {
                    if (c is MonoBehaviour mb && !mb.destroyed && mb.awoken) MessageCache.Invoke(mb, "OnDestroy");
                }
            }
            foreach (GameObject g in doomed)
            {
                foreach (Component c in g.components) c.destroyed = true;
                g.destroyed = true;
                int i = g.inScene ? live.FindIndex(x => ReferenceEquals(x, g)) : -1;
                if (i >= 0)
                {
                    live[i] = null;
                    holes++;
                }
            }
        }

        internal static void DestroyAll(bool keepDontDestroyOnLoad)
        {
            foreach (GameObject go in Snapshot())
            {
                if (!go.destroyed && go.transform.parentTransform == null && !(keepDontDestroyOnLoad && go.dontDestroyOnLoad)) DestroyNow(go);
            }
            pendingDestroy.RemoveAll(p => p.destroyed);
            if (!keepDontDestroyOnLoad) pendingDestroy.Clear();
        }

        internal static void RunStarts(GameObject[] objects)
        {
            foreach (GameObject go in objects)
            {
                if (go is null || go.destroyed || !go.activeInHierarchy) continue;
                for (int i = 0; i < go.components.Count; i++)
                {
                    if (go.components[i] is MonoBehaviour mb && !mb.started && mb.enabledFlag && !mb.destroyed)
                    {
                        mb.started = true;
                        MessageCache.Invoke(mb, "Start");
                    }
                }
            }
        }

        internal static void Broadcast(GameObject[] objects, string message)
        {
            foreach (GameObject go in objects)
            {
                if (go is null || go.destroyed || !go.activeInHierarchy) continue;
                for (int i = 0; i < go.components.Count; i++)
                {
                    if (go.components[i] is MonoBehaviour mb && mb.started && mb.enabledFlag && !mb.destroyed && go.activeInHierarchy)
                    {
                        MessageCache.Invoke(mb, message);
                    }
                }
            }
        }

        // Instantiate: a GameObject (or a component's GameObject) is cloned with its hierarchy; other objects are copied.
        internal static Object Instantiate(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return original.CloneAsset();
            var map = new Dictionary<Object, Object>();
            bool wasBuilding = buildingAsset;
            buildingAsset = true;
            GameObject clone;
            try
            {
                clone = CloneTree(source, map);
            }
            finally
            {
                buildingAsset = wasBuilding;
            }
            foreach (var pair in map)
            {
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, (Component)pair.Value, map);
            }
            clone.name = source.name + "(Clone)";
            Transform ct = clone.transform;
            if (position == null && source.transform.parentTransform != null)
            {
                ct.localPosition = source.transform.position;
                ct.localRotation = source.transform.rotation;
            }
            if (parent != null) ct.SetParent(parent, worldPositionStays);
            if (position != null)
            {
                ct.position = position.Value;
                ct.rotation = rotation.Value;
            }
            if (!wasBuilding)
            {
                foreach (var o in map.Values) if (o is GameObject g) Register(g);
                Refresh(clone);
            }
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            if (!source.activeSelf) go.SetActive(false);
            map[source] = go;
            Transform st = source.transform, t = go.transform;
            map[st] = t;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.owner = go;
                go.components.Add(copy);
                map[c] = copy;
                if (c is Behaviour b) ((Behaviour)copy).enabledFlag = b.enabledFlag;
            }
            foreach (Transform child in st.children)
            {
                CloneTree(child.owner, map).transform.SetParent(t, false);
            }
            return go;
        }

        static readonly Assembly standIn = typeof(Object).Assembly;
        internal static readonly HashSet<FieldInfo> loaderFields = new HashSet<FieldInfo>();

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f)) f.SetValue(to, CopyValue(f.GetValue(from), map));
                    else if (t.Assembly == standIn || loaderFields.Contains(f)) f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
        }

        static bool IsSerialized(FieldInfo f) =>
            !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && f.DeclaringType.Assembly != standIn && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && SerializableType(f.FieldType);

        static bool SerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || (t.IsValueType && t.Assembly == standIn)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && SerializableType(t.GetElementType());
            // Nested lists, lists of arrays and arrays of lists all pass this check here. Unity
            // does not serialize nested collections, so such fields are copied into a clone here
            // but left at their default in a Unity clone.
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return SerializableType(t.GetGenericArguments()[0]);
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object Remap(object v, Dictionary<Object, Object> map) => v is Object o && map.TryGetValue(o, out Object m) ? m : v;

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            // A null value stays null in the clone here. Unity's serializer keeps no null for a
            // plain serializable class, so in Unity a null field or list element of such a type
            // comes out of Instantiate as a new default instance.
            if (v == null || v is string || v is Object) return Remap(v, map);
            Type vt = v.GetType();
            if (vt.IsPrimitive || vt.IsEnum || vt.Assembly == standIn) return v;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(vt.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list)
            {
                IList copy = (IList)Activator.CreateInstance(vt);
                foreach (object e in list) copy.Add(CopyValue(e, map));
                return copy;
            }
            // The copy takes the value's runtime type, so a derived object held in a field of its
            // base type stays derived. Unity's serializer stores such a field by its declared
            // type, so a Unity clone gets the base type and loses the derived fields.
            object result = vt.IsValueType ? v : vt.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(vt, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
            for (Type t = vt; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (IsSerialized(f)) f.SetValue(result, CopyValue(f.GetValue(v), map));
                }
            }
            return result;
        }
    }
}
