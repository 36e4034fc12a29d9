/*
 * Holds InventoryItemElement children under an "INVENTORY" header that is shown only while at
 * least one item is present. UpdateElement polls each item's up/down timer and refreshes the
 * header. ToggleNames flips the title visibility of every current item.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class InventoryListElement : VisualElement
{
    private Label header;

    public new class UxmlFactory : UxmlFactory<InventoryListElement, UxmlTraits> { }

    public InventoryListElement()
    {
        header = new Label() { text = "INVENTORY" };
        header.AddToClassList("inventory-header");
        header.style.display = new StyleEnum<DisplayStyle>(DisplayStyle.None);
        this.Add(header);
    }

    public void UpdateElement()
    {
        // Queries descendants every call, so items added or removed since the last call are picked
        // up.
        UQueryState<InventoryItemElement> query = this.Query<InventoryItemElement>().Build();
        bool at_least_one = false;
        foreach(InventoryItemElement element in query)
        {
            element.UpdateItem();
            at_least_one = true;
        }

        header.style.display = new StyleEnum<DisplayStyle>(at_least_one ? DisplayStyle.Flex : DisplayStyle.None);
    }

    public void ToggleNames()
    {
        // namesDisplayed starts true, so the first toggle hides the names; items added later keep
        // their own visibility until the next toggle.
        namesDisplayed = !namesDisplayed;
        foreach(InventoryItemElement element in this.Query<InventoryItemElement>().Build())
        {
            element.SetNameVisibility(namesDisplayed);
        }
    }

    private bool namesDisplayed = true;

}
