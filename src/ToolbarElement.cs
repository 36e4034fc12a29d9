/*
 * A toolbar whose added children can be highlighted one at a time: SelectByIndex moves the
 * "selected" class to the child at that index.
 */
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace VisualElements
{
    public class ToolbarElement : VisualElement
    {
        private List<VisualElement> selectableElements = new List<VisualElement>();

        public void AddSelectableElementToArray(VisualElement element)
        {
            selectableElements.Add(element);
            Add(element);
        }

        public void SelectByIndex(int index)
        {
            for (int i = 0; i < selectableElements.Count; i++)
            {
                selectableElements[i].RemoveFromClassList("selected");
                // An index outside the list leaves no child selected.
                if (i == index)
                {
                    selectableElements[i].AddToClassList("selected");
                }
            }
        }
    }
}
