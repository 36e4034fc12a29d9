// Stand-in for Unity's UIElements VisualElement tree (Unity is not available here): names, classes, inline style, children, queries, events; no layout.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class VisualElement
    {
        public class UxmlFactory : UxmlFactory<VisualElement, UxmlTraits> { }
        public class UxmlTraits : UnityEngine.UIElements.UxmlTraits { }

        public string name { get; set; } = "";
        public VisualElement parent { get; private set; }
        readonly List<VisualElement> children = new List<VisualElement>();
        readonly List<string> classes = new List<string>();
        readonly InlineStyle inlineStyle = new InlineStyle();
        Dictionary<Type, List<Delegate>> callbacks;

        public IStyle style => inlineStyle;
        /// <summary>
        /// Returns the inline style object itself, so values set through style read back unchanged;
        /// Unity instead computes resolved style from style sheets and layout.
        /// </summary>
        public IResolvedStyle resolvedStyle => inlineStyle;
        public Hierarchy hierarchy => new Hierarchy(this);
        public VisualElementStyleSheetSet styleSheets { get; } = new VisualElementStyleSheetSet();
        public IVisualElementScheduler schedule => new VisualElementScheduler();
        public int childCount => children.Count;
        public VisualElement this[int index] => children[index];

        public void Add(VisualElement child) => Insert(children.Count, child);

        public void Insert(int index, VisualElement child)
        {
            if (child == null)
            {
                throw new ArgumentException("Cannot add null child");
            }
            child.RemoveFromHierarchy();
            child.parent = this;
            children.Insert(Math.Min(index, children.Count), child);
        }

        public void Remove(VisualElement child)
        {
            if (child == null || child.parent != this)
            {
                throw new ArgumentException("This VisualElement is not my child");
            }
            children.Remove(child);
            child.parent = null;
        }

        public void RemoveFromHierarchy() => parent?.Remove(this);

        public void Clear()
        {
            foreach (VisualElement child in children)
            {
                child.parent = null;
            }
            children.Clear();
        }

        public IEnumerable<VisualElement> Children() => children.ToArray();

        public void AddToClassList(string className)
        {
            if (!classes.Contains(className))
            {
                classes.Add(className);
            }
        }

        public void RemoveFromClassList(string className) => classes.Remove(className);
        public bool ClassListContains(string className) => classes.Contains(className);

        public void EnableInClassList(string className, bool enable)
        {
            if (enable)
            {
                AddToClassList(className);
            }
            else
            {
                RemoveFromClassList(className);
            }
        }

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback) where TEventType : EventBase
        {
            callbacks ??= new Dictionary<Type, List<Delegate>>();
            if (!callbacks.TryGetValue(typeof(TEventType), out List<Delegate> list))
            {
                callbacks[typeof(TEventType)] = list = new List<Delegate>();
            }
            list.Add(callback);
        }

        // Sends the event to this element, then bubbles it up through the ancestors.
        public void SendEvent(EventBase evt)
        {
            // Handlers run at once, only for the exact runtime event type, with no trickle-down
            // phase and no way to stop propagation, unlike Unity, which dispatches through the
            // panel with those phases.
            for (VisualElement e = this; e != null; e = e.parent)
            {
                if (e.callbacks != null && e.callbacks.TryGetValue(evt.GetType(), out List<Delegate> list))
                {
                    foreach (Delegate d in list.ToArray())
                    {
                        d.DynamicInvoke(evt);
                    }
                }
            }
        }

        // The text and value that ScreenDriver prints for this element.
        internal virtual string describe() => "";

        internal bool isShown => !(style.display == DisplayStyle.None) && !(style.visibility == Visibility.Hidden);

        public readonly struct Hierarchy
        {
            readonly VisualElement owner;
            public Hierarchy(VisualElement owner) { this.owner = owner; }
            public IEnumerable<VisualElement> Children() => owner.Children();
        }
    }

    public class VisualElementStyleSheetSet
    {
        readonly List<StyleSheet> sheets = new List<StyleSheet>();
        /// <summary>
        /// The sheet is only stored and never applied, unlike Unity, which styles the element and
        /// its children with it.
        /// </summary>
        public void Add(StyleSheet styleSheet) => sheets.Add(styleSheet);
    }

    // Stand-in for a USS style sheet asset: a blank placeholder, no rules are read.
    public class StyleSheet : ScriptableObject
    {
    }

    public abstract class UxmlTraits
    {
    }

    public class UxmlFactory<TCreatedType, TTraits> where TCreatedType : VisualElement, new() where TTraits : UxmlTraits, new()
    {
    }

    public class UxmlFactory<TCreatedType> : UxmlFactory<TCreatedType, VisualElement.UxmlTraits> where TCreatedType : VisualElement, new()
    {
    }
}
