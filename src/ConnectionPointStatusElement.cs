/*
 * Shows a row of three HUD labels named direction, fluid and status. Each string property looks
 * its label up by name on every get and set. SetCorrectness marks the status label with exactly
 * one of the classes "correct" or "incorrect".
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class ConnectionPointStatusElement : VisualElement
{
    public String direction
    {
        get { return this.Q<Label>("direction").text; }
        set { this.Q<Label>("direction").text = value; }
    }

    public String fluid
    {
        get { return this.Q<Label>("fluid").text; }
        set { this.Q<Label>("fluid").text = value; }
    }

    public String msg
    {
        get { return this.Q<Label>("status").text; }
        set { this.Q<Label>("status").text = value; }
    }

    public new class UxmlFactory : UxmlFactory<ConnectionPointStatusElement, UxmlTraits> { }

    public ConnectionPointStatusElement()
    {
        this.Add(new Label() { name = "direction" });
        this.Q<Label>("direction").AddToClassList("hud-text");
        this.Add(new Label() { name = "fluid" });
        this.Q<Label>("fluid").AddToClassList("hud-text");
        this.Add(new Label() { name = "status" });
        this.Q<Label>("status").AddToClassList("hud-text");
    }

    private bool correctness = false;
    private bool initialized = false;
    /// <summary>
    /// Repeated calls with the same state skip the class work; the first call always applies,
    /// because initialized starts false.
    /// </summary>
    public void SetCorrectness(bool state)
    {
        if (state == correctness && initialized)
        {
            return;
        }
        // Both classes are removed before one is added, so the label never carries both.
        this.Q<Label>("status").RemoveFromClassList("incorrect");
        this.Q<Label>("status").RemoveFromClassList("correct");
        this.Q<Label>("status").AddToClassList(state ? "correct" : "incorrect");
        correctness = state;
        initialized = true;
    }
}
