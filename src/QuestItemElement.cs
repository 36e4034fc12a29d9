/*
 * One objective row of the quest log: a rich-text title label followed by a description label.
 * Setting title or description stores the value and redraws that label. setCompleted switches a
 * USS class and redraws both labels, since completion changes the title markup and hides the
 * description. SetOffScreen and SetOnScreen only toggle the "offscreen" class and leave any
 * movement to the stylesheet.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UIElements;

public class QuestItemElement : VisualElement
{
    private string _title = "";
    private string _description = "";
    private Label titleElement;
    private bool _completed = false;

    public new class UxmlFactory : UxmlFactory<QuestItemElement> { }

    public string title
    {
        get
        {
            return _title;
        }

        set
        {
            _title = value;
            updateTitleDisplay();
        }
    }

    public bool isCompleted
    {
        get
        {
            return _completed;
        }
    }

    public string description
    {
        get
        {
            return _description;
        }

        set
        {
            _description = value;
            updateDescriptionDisplay();
        }
    }

    public QuestItemElement()
    {
        titleElement = new Label()
        {
            text = "Quest objective",
            enableRichText = true
        };
        titleElement.AddToClassList("quest-item-title");
        Add(titleElement);

        Label descriptionElement = new Label();
        descriptionElement.AddToClassList("quest-item-description");
        Add(descriptionElement);

        // Runs after both labels are added, because updateDescriptionDisplay finds the description
        // label by position; an empty value keeps that label hidden.
        description = "";
    }

    public void setCompleted(bool done)
    {
        _completed = done;
        if (done)
        {
            titleElement.AddToClassList("quest-item-title-completed");
        }
        else
        {
            titleElement.RemoveFromClassList("quest-item-title-completed");
        }

        updateTitleDisplay();
        updateDescriptionDisplay();
    }

    private void updateTitleDisplay()
    {
        if (_completed)
        {
            // Completed titles are struck through and followed by a bracketed check mark.
            titleElement.text = $@"<s>{_title}</s> <b><color=#FFFFFF>[<color=#75B8CB>✓</color>]</color></b>";
        }
        else
        {
            titleElement.text = $"{_title} <b><color=#FFFFFF>[\u2002 ]</color></b>";
        }
    }

    private void updateDescriptionDisplay()
    {
        // AtIndex(1) is the second Label in tree order, which is the description because the title
        // label is added first.
        Label descriptionElement = this.Query<Label>().AtIndex(1);
        descriptionElement.text = _description;
        descriptionElement.style.display = (_description != "" && !_completed) ? DisplayStyle.Flex : DisplayStyle.None;
    }

    public void SetOffScreen()
    {
        AddToClassList("offscreen");
    }
    public void SetOnScreen()
    {
        RemoveFromClassList("offscreen");
    }
}
