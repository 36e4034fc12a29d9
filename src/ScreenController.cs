using UnityEngine;
using UnityEngine.UIElements;

/// <summary>
/// An in-world ship screen on its own UIDocument: a header with the screen's name and a "content" element that the
/// subclass fills in BuildScreen and refreshes in UpdateScreen.
/// </summary>
public class ScreenController : MonoBehaviour
{
    // Ship time in seconds when the game's clock started.
    public double shipLaunchTime;
    protected UIDocument doc;

    protected double currentTime => shipLaunchTime + (double)PiperMain.p.game.world.data.currentTick / Constants.TICKS_PER_SECOND;

    void Start()
    {
        doc = GetComponent<UIDocument>();
        BuildScreen();
    }

    void Update()
    {
        UpdateScreen();
    }

    protected virtual void BuildScreen(string screenName = "")
    {
        var root = doc.rootVisualElement;
        root.Clear();
        var header = new Label { name = "screen-name", text = screenName };
        header.AddToClassList("screen-name");
        root.Add(header);
        root.Add(new VisualElement { name = "content" });
    }

    protected virtual void UpdateScreen()
    {
    }
}
