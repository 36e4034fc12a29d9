// Stand-in for Unity's UIDocument (Unity is not available here): a component holding a root VisualElement; the enabled ones are what ScreenDriver sees.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class UIDocument : MonoBehaviour
    {
        internal static readonly List<UIDocument> enabledDocuments = new List<UIDocument>();
        VisualElement root;

        public VisualElement rootVisualElement => root ??= new VisualElement { name = gameObject.name + "-container" };

        void OnEnable() => enabledDocuments.Add(this);
        void OnDisable() => enabledDocuments.Remove(this);
    }
}
