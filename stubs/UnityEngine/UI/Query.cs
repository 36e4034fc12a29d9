// Stand-in for Unity's UIElements queries (Unity is not available here): Q and Query over the element and its descendants, depth first, by type, name and class.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UIElements
{
    public static class UQueryExtensions
    {
        public static T Q<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement =>
            e.Query<T>(name, className).First();

        public static VisualElement Q(this VisualElement e, string name = null, string className = null) =>
            e.Q<VisualElement>(name, className);

        public static UQueryBuilder<T> Query<T>(this VisualElement e, string name = null, string className = null) where T : VisualElement =>
            new UQueryBuilder<T>(e, name, className);
    }

    public struct UQueryBuilder<T> where T : VisualElement
    {
        readonly VisualElement root;
        readonly string name;
        readonly string className;

        public UQueryBuilder(VisualElement root, string name, string className)
        {
            this.root = root;
            this.name = name;
            this.className = className;
        }

        IEnumerable<T> matches()
        {
            var stack = new Stack<VisualElement>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                VisualElement e = stack.Pop();
                if (e is T t && (name == null || e.name == name) && (className == null || e.ClassListContains(className)))
                {
                    yield return t;
                }
                for (int i = e.childCount - 1; i >= 0; i--)
                {
                    stack.Push(e[i]);
                }
            }
        }

        public T First() => matches().FirstOrDefault();
        public T AtIndex(int index) => matches().ElementAtOrDefault(index);
        public List<T> ToList() => matches().ToList();
        /// <summary>
        /// Build takes a snapshot of the matches at that moment, while Unity's UQueryState runs the
        /// query again each time it is enumerated.
        /// </summary>
        public UQueryState<T> Build() => new UQueryState<T>(ToList());
    }

    public struct UQueryState<T> : IEnumerable<T> where T : VisualElement
    {
        readonly List<T> found;
        public UQueryState(List<T> found) { this.found = found; }
        public IEnumerator<T> GetEnumerator() => found.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
