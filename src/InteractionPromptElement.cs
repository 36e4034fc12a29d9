/*
 * Shows an interaction prompt: an icon beside a column with an action label and an error label
 * beneath it. setAction hides the whole prompt when the action text is empty. It hides the error
 * line when the message is empty. The constructor ends with setAction("", true), so a new prompt
 * starts hidden until it gets text.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class InteractionPromptElement : VisualElement
{
    private Sprite _icon;
    public Sprite icon
    {
        get => _icon;
        set
        {
            _icon = value;
            // Writes to the child named "icon" that the constructor creates, so this setter relies
            // on that child existing.
            this.Q<VisualElement>("icon").style.backgroundImage = new StyleBackground(value);
        }
    }

    private Label actionLabel;
    private Label errorLabel;

    public new class UxmlFactory : UxmlFactory<InteractionPromptElement, UxmlTraits> { }

    public void setAction(string text, bool enabled, string errorMessage="")
    {
        actionLabel.text = text;
        errorLabel.text = errorMessage;
        // The error line shows only for a non-empty message; the default "" keeps it hidden.
        errorLabel.style.display = new StyleEnum<DisplayStyle>(errorMessage != "" ? DisplayStyle.Flex : DisplayStyle.None);
        this.style.display = new StyleEnum<DisplayStyle>(text != "" ? DisplayStyle.Flex : DisplayStyle.None);
    }

    public InteractionPromptElement()
    {
        VisualElement iconContainer= new VisualElement() { name = "icon" };
        iconContainer.AddToClassList("icon-32");
        iconContainer.AddToClassList("prompt");
        this.Add(iconContainer);
        VisualElement textContainer = new VisualElement();
        textContainer.AddToClassList("prompt-text-container");
        textContainer.style.flexDirection = new StyleEnum<FlexDirection>(FlexDirection.Column);
        this.Add(textContainer);
        actionLabel = new Label() { name = "action" };
        actionLabel.AddToClassList("prompttext");
        textContainer.Add(actionLabel);
        errorLabel = new Label() { name = "error" };
        errorLabel.AddToClassList("prompterrortext");
        // The error label always carries the disabled-button style class, whatever is passed to
        // setAction.
        errorLabel.AddToClassList("button-prompt-disabled");
        textContainer.Add(errorLabel);
        setAction("", true);
    }
}
