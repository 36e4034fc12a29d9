/*
 * Builds a static right-justified panel. It shows a count and caption for stored humans, a spacer,
 * then a count and caption for active humans. All figures are literal strings set once, not values
 * computed from game state.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class CryogenicsScreen : ScreenController
{
    protected override void BuildScreen(string screenName = "")
    {
        // As on the crew screen, the base build is always given "cargo.status", ignoring
        // screenName.
        base.BuildScreen("cargo.status");

        var content = doc.rootVisualElement.Q<VisualElement>("content");
        content.AddToClassList("right-justify");

        var hVar = new Label() { text = "4,999,999,999" };
        hVar.AddToClassList("count");
        content.Add(hVar);

        var hLabel = new Label() { text = "Humans in storage" };
        hLabel.AddToClassList("label");
        content.Add(hLabel);

        var spacer = new VisualElement();
        spacer.AddToClassList("spacer");
        content.Add(spacer);

        var pVar = new Label() { text = "1" };
        pVar.AddToClassList("count");
        content.Add(pVar);

        var pLabel = new Label() { text = "Humans active" };
        pLabel.AddToClassList("label");
        content.Add(pLabel);
    }
}
