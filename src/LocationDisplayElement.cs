/*
 * Shows a two-line place name that briefly slides into view whenever either line is changed.
 * Assigning location or subLocation removes the "toast" class and stamps the time. UpdateElement,
 * which the caller must run repeatedly, puts the class back once displaySeconds have passed.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class LocationDisplayElement : VisualElement
{
    const float displaySeconds = 2;

    public new class UxmlFactory : UxmlFactory<LocationDisplayElement> { }

    public string location
    {
        get { return this.Q<Label>("location").text; }
        set { this.Q<Label>("location").text = value; ToastOut(); }
    }

    public string subLocation
    {
        get { return this.Q<Label>("sub-location").text; }
        set { this.Q<Label>("sub-location").text = value; ToastOut(); }
    }

    /// <summary>
    /// -1 means no change is pending; any other value is the Time.time of the last assignment.
    /// </summary>
    private float lastChangedTime = -1;

    public LocationDisplayElement()
    {
        VisualElement indicator = new VisualElement();
        indicator.AddToClassList("location-indicator");
        Add(indicator);

        VisualElement clipElement = new VisualElement();
        clipElement.AddToClassList("location-clip");
        Add(clipElement);

        VisualElement displayElement = new VisualElement();
        displayElement.AddToClassList("location-content");
        clipElement.Add(displayElement);

        Label l = new Label()
        {
            name = "location"
        };
        l.AddToClassList("hudtext-large");
        displayElement.Add(l);
        displayElement.Add(new Label() { name = "sub-location" });

        AddToClassList("toast");
    }

    void ToastOut()
    {
        RemoveFromClassList("toast");
        lastChangedTime = Time.time;
    }

    void ToastIn()
    {
        AddToClassList("toast");
        lastChangedTime = -1;
    }

    public void UpdateElement()
    {
        // Example: a change at Time.time 10 re-adds "toast" on the first call made after 12.
        if (lastChangedTime > -1 && (Time.time > lastChangedTime + displaySeconds))
        {
            ToastIn();
        }
    }
}
