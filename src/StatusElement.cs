/*
 * Pairs a title label with a status label whose colouring follows a correct/incorrect flag, with
 * both the element and its status label carrying the matching class.
 */
using UnityEngine.UIElements;

public class StatusElement : VisualElement
{
    bool correctness;
    bool initialized;

    public new class UxmlFactory : UxmlFactory<StatusElement> { }
    public string title
    {
        get { return this.Q<Label>("title").text; }
        set { this.Q<Label>("title").text = value; }
    }
    public string status
    {
        get { return this.Q<Label>("status").text; }
        set { this.Q<Label>("status").text = value; }
    }
    public StatusElement()
    {
        Add(new Label() { name = "title" });
        Add(new Label() { name = "status" });
    }

    public void SetCorrectness(bool state)
    {
        // initialized makes the first call always apply the classes, even when state equals
        // correctness's default of false; later repeats of the same state are skipped.
        if (state == correctness && initialized)
        {
            return;
        }
        // Both classes are removed first so exactly one of them remains afterward.
        this.Q<Label>("status").RemoveFromClassList("incorrect");
        this.Q<Label>("status").RemoveFromClassList("correct");
        this.Q<Label>("status").AddToClassList(state ? "correct" : "incorrect");

        this.RemoveFromClassList("incorrect");
        this.RemoveFromClassList("correct");
        this.AddToClassList(state ? "correct" : "incorrect");

        correctness = state;
        initialized = true;
    }
}
