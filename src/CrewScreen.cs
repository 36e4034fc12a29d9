/*
 * Builds a fixed roster view once, at build time. It places a heading and then one row per name in
 * the inline array into the "content" element that the base build provides. Each row pairs the
 * name with a right-aligned "[stored]" tag.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class CrewScreen : ScreenController
{
    protected override void BuildScreen(string screenName = "")
    {
        // The base build always receives "cargo.status", whatever screenName the caller passed.
        // The query below depends on the base build having created an element named "content".
        base.BuildScreen("cargo.status");

        var content = doc.rootVisualElement.Q<VisualElement>("content");
        content.AddToClassList("crewlist");

        var heading = new Label() { text = "Cargo status" };
        heading.AddToClassList("heading");
        content.Add(heading);

        // Rows are added in array order, so reordering this list reorders the screen.
        foreach (var crew in new[]
        {
            "Captain Elena Voss",
            "Commander Rajesh Nakamura",
            "Lieutenant Sofia Kowalski",
            "Chief Engineer Marcus Chen",
            "Engineer Amara Okonkwo",
            "Dr. Isaac Brenner",
            "Dr. Yuki Tanaka",
            "Lieutenant Zara Hassan",
            "Security Chief James Park",
            "Operations Officer Lucia Fernández",
            "Ensign Dmitri Volkov",
            "Dr. Kenji Sato",
            "Dr. Nadia Petrov",
            "Lieutenant Kyle Anderson",
            "Dr. Linnea Andersen",
            "Warrant Officer Jamal Williams",
            "Ensign Priya Sharma",
            "Dr. Kwame Mensah",
            "Dr. Erik Johansson",
        })
        {
            var crewbox = new VisualElement();
            crewbox.AddToClassList("crewbox");

            var label = new Label() { text = crew };
            label.AddToClassList("small");
            crewbox.Add(label);

            // Every row gets the same literal text here. The "right" and "blue" classes style and
            // position it against the name label.
            var username = new Label() { text = "[stored]" };
            username.AddToClassList("small");
            username.AddToClassList("blue");
            username.AddToClassList("right");
            crewbox.Add(username);

            content.Add(crewbox);
        }
    }
}
