// Stand-in for the screen and pointer of a Unity player (Unity is not available here): finds visible UI elements by name, clicks and types into them, prints what is visible.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine.UIElements
{
    public static class ScreenDriver
    {
        static IEnumerable<(VisualElement element, int depth)> visible()
        {
            foreach (UIDocument doc in UIDocument.enabledDocuments.ToArray())
            {
                if (doc == null)
                {
                    continue;
                }
                foreach (var item in visibleUnder(doc.rootVisualElement, 0))
                {
                    yield return item;
                }
            }
        }

        static IEnumerable<(VisualElement, int)> visibleUnder(VisualElement e, int depth)
        {
            if (!e.isShown)
            {
                yield break;
            }
            yield return (e, depth);
            foreach (VisualElement child in e.Children())
            {
                foreach (var item in visibleUnder(child, depth + 1))
                {
                    yield return item;
                }
            }
        }

        static VisualElement find(string name) => visible().Select(v => v.element).FirstOrDefault(e => e.name == name);

        public static bool Click(string name)
        {
            VisualElement e = find(name);
            if (e == null)
            {
                return false;
            }
            // A real pointer also sends down events before these and hit-tests the point, while
            // this driver sends only these two events, to the first shown element with that name.
            e.SendEvent(MouseUpEvent.GetPooled());
            e.SendEvent(ClickEvent.GetPooled());
            return true;
        }

        public static bool Type(string name, string text)
        {
            if (find(name) is not BaseField<string> field)
            {
                return false;
            }
            field.value = text;
            return true;
        }

        // One line per visible element, indented by depth: type, #name, "text" or = value; unnamed plain containers are left out.
        public static string Print()
        {
            var sb = new StringBuilder();
            foreach (var (e, depth) in visible())
            {
                string described = e.describe();
                if (e.GetType() == typeof(VisualElement) && string.IsNullOrEmpty(e.name))
                {
                    continue;
                }
                sb.Append(' ', depth * 2).Append(e.GetType().Name);
                if (!string.IsNullOrEmpty(e.name))
                {
                    sb.Append(" #").Append(e.name);
                }
                if (described != "")
                {
                    sb.Append(' ').Append(described);
                }
                sb.Append('\n');
            }
            return sb.ToString();
        }
    }
}
