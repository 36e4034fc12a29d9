/*
 * Shows one inventory row: a 16-step gradient background, an icon, a count label and a title
 * label. Setting quantity writes the count and tags the row "up" or "down" when the value rises or
 * falls. UpdateItem must be polled, for example by InventoryListElement, to clear that tag 0.95
 * seconds after the last change. quantity and title find their labels by position: the count is
 * the first Label and the title the second, following constructor order.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

public class InventoryItemElement : VisualElement
{
    /// <summary>
    /// Starts at 0 to match the count label's initial "0", so the first positive quantity counts as
    /// a rise.
    /// </summary>
    private int oldValue = 0;
    private float lastChangedTime = 0.0f;
    private const float changeTime = 0.95f;

    protected Sprite _icon;
    public Sprite icon
    {
        get => _icon;
        set
        {
            _icon = value;
            this.Q<VisualElement>("icon").style.backgroundImage = new StyleBackground(value);
        }
    }

    public int quantity
    {
        get
        {
            // Reads back the displayed text, so int.Parse throws if that text was replaced with
            // something non-numeric.
            return int.Parse(this.Query<Label>().First().text);
        }
        set
        {
            SetValue(value);
        }
    }

    public string title
    {
        get => this.Query<Label>().AtIndex(1).text;
        set
        {
            this.Query<Label>().AtIndex(1).text = value;
        }
    }

    public new class UxmlFactory : UxmlFactory<InventoryItemElement, UxmlTraits> {}

    public InventoryItemElement()
    {

        VisualElement gradientBG = new VisualElement();
        gradientBG.AddToClassList("inventory-gradient");
        for (int i = 0; i < 16; ++i)
        {
            VisualElement step = new VisualElement();
            step.AddToClassList("gradient-step");
            step.AddToClassList($"gradient-step-{i+1}");
            gradientBG.Add(step);
        }
        this.Add(gradientBG);

        VisualElement icon = new VisualElement() { name = "icon" };
        icon.AddToClassList("icon-16");
        this.Add(icon);
        var countLbl = new Label() { name = "count" };
        countLbl.text = "0";
        this.Add(countLbl);
        this.Add(new Label() { name = "title" });
    }

    private void SetValue(int newValue)
    {
        Label countLabel = this.Query<Label>().First();
        // An equal value changes neither class nor timer, only the text.
        if (newValue > oldValue)
        {
            this.AddToClassList("up");
            this.RemoveFromClassList("down");
            lastChangedTime = Time.time;
        }
        if (newValue < oldValue)
        {
            this.AddToClassList("down");
            this.RemoveFromClassList("up");
            lastChangedTime = Time.time;
        }
        oldValue = newValue;

        countLabel.text = newValue.ToString();
    }

    public void UpdateItem()
    {
        // A timer of -1 means nothing is pending. A change at Time.time 10 is cleared on the first
        // call after 10.95.
        if (lastChangedTime > -1 && Time.time > lastChangedTime + changeTime)
        {
            this.RemoveFromClassList("up");
            this.RemoveFromClassList("down");
            lastChangedTime = -1.0f;
        }
    }

    public void SetNameVisibility(bool state)
    {
        this.Query<Label>().AtIndex(1).style.display = new StyleEnum<DisplayStyle>(state ? DisplayStyle.Flex : DisplayStyle.None);
    }

    public void SlideIn()
    {
        // The row is first styled "offscreen" and returned to normal styling 50 ms later, so any
        // style transition on that class can play.
        this.AddToClassList("offscreen");
        this.schedule.Execute(() => { 
            this.RemoveFromClassList("offscreen");
        }).StartingIn(50);
    }
}
