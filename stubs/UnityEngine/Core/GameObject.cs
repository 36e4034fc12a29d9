// Stand-in for Unity's GameObject (Unity is not available here): components, active state, tags, layers, Find.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        readonly Transform ownTransform;
        bool activeFlag = true;
        internal bool inScene, destroying;
        internal bool dontDestroyOnLoad;
        /// <summary>
        /// Any int is accepted here, where Unity only takes layers 0 to 31 and logs an error for
        /// others.
        /// </summary>
        public int layer;
        /// <summary>
        /// Any string can be assigned here, where Unity throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            ownTransform = new Transform { owner = this };
            this.components.Add(ownTransform);
            if (!SceneRegistry.buildingAsset) SceneRegistry.Register(this);
        }

        public Transform transform => ownTransform;
        public GameObject gameObject => this;
        public bool activeSelf => activeFlag;
        public bool activeInHierarchy => activeFlag && (ownTransform.parentTransform is null || ownTransform.parentTransform.owner.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            activeFlag = value;
            SceneRegistry.Refresh(this);
        }

        public bool CompareTag(string t) => tag == t;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type)
        {
            if (type == typeof(Transform)) return ownTransform;
            Component c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            components.Add(c);
            if (c is MonoBehaviour mb) SceneRegistry.RefreshBehaviour(mb);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components) if (c is T t) return t;
            return default;
        }
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        void CollectInChildren<T>(List<T> into, bool includeInactive, bool firstOnly)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    into.Add(t);
                    if (firstOnly) return;
                }
            }
            foreach (Transform child in ownTransform.children.ToArray())
            {
                child.owner.CollectInChildren(into, includeInactive, firstOnly);
                if (firstOnly && into.Count > 0) return;
            }
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive, true);
            return list.Count > 0 ? list[0] : default;
        }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectInChildren(list, includeInactive, false);
            return list.ToArray();
        }
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = ownTransform; !(t is null); t = t.parentTransform)
            {
                if (!includeInactive && !t.owner.activeInHierarchy) continue;
                foreach (Component c in t.owner.components) if (c is T found) return found;
            }
            return default;
        }

        public static GameObject Find(string name)
        {
            if (name.Contains('/'))
            {
                bool rooted = name.StartsWith("/");
                string path = name.TrimStart('/');
                int cut = path.IndexOf('/');
                string first = cut < 0 ? path : path.Substring(0, cut), rest = cut < 0 ? "" : path.Substring(cut + 1);
                foreach (GameObject go in SceneRegistry.Live())
                {
                    if (go.activeInHierarchy && go.name == first && (!rooted || go.transform.parent == null))
                    {
                        Transform t = go.transform.Find(rest);
                        if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                    }
                }
                return null;
            }
            foreach (GameObject go in SceneRegistry.Live())
            {
                if (!go.activeInHierarchy) continue;
                if (go.name == name) return go;
            }
            return null;
        }
    }
}
