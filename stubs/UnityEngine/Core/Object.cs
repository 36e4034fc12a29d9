// Stand-in for Unity's Object, Component, Behaviour, MonoBehaviour and ScriptableObject (Unity is not available here): destroyed objects equal null, Instantiate clones, Find* searches live scene objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        static int nextId;
        int instanceId = ++nextId;
        string objectName = "";
        internal bool destroyed;

        public string name { get => GetName(); set => SetName(value); }
        internal virtual string GetName() => objectName;
        internal virtual void SetName(string value) { objectName = value; }
        public int GetInstanceID() => instanceId;
        public override string ToString() => destroyed ? "null" : name + " (" + GetType().FullName + ")";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && this == null;
        public override int GetHashCode() => instanceId;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;

        internal Object CloneAsset()
        {
            Object copy = (Object)MemberwiseClone();
            copy.instanceId = ++nextId;
            copy.objectName = objectName + "(Clone)";
            return copy;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)SceneRegistry.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)SceneRegistry.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)SceneRegistry.Instantiate(original, parent, worldPositionStays, null, null);

        public static void Destroy(Object obj) => SceneRegistry.DestroyLater(obj);
        public static void DestroyImmediate(Object obj) => SceneRegistry.DestroyNow(obj);
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // For a child this marks its root, whereas Unity only accepts root objects and only
            // warns for others.
            if (go != null) go.transform.root.gameObject.dontDestroyOnLoad = true;
        }

        /// <summary>
        /// The sort mode is ignored, so InstanceID does not sort the results by instance ID as it
        /// does in Unity.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => SceneRegistry.Find<T>(false).ToArray();
        public static T[] FindObjectsOfType<T>() where T : Object => SceneRegistry.Find<T>(false).ToArray();
        public static T FindObjectOfType<T>() where T : Object => SceneRegistry.Find<T>(false).FirstOrDefault();
        public static T FindFirstObjectByType<T>() where T : Object => SceneRegistry.Find<T>(false).FirstOrDefault();
        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive) where T : Object => SceneRegistry.Find<T>(inactive == FindObjectsInactive.Include).FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => SceneRegistry.Find<T>(false).FirstOrDefault();
    }

    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner?.transform;
        internal override string GetName() => owner is null ? base.GetName() : owner.name;
        internal override void SetName(string value) { if (owner is null) base.SetName(value); else owner.name = value; }
        public bool CompareTag(string tag) => owner.CompareTag(tag);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => owner.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledFlag = true;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb) SceneRegistry.RefreshBehaviour(mb);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnableCalled;
    }

    public class ScriptableObject : Object
    {
    }
}
