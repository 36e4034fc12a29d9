// Stand-in for Unity's UIElements controls (Unity is not available here): Label, Button, TextField, DropdownField keep their text and values and send their events.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public class TextElement : VisualElement
    {
        public string text { get; set; } = "";
        public bool enableRichText { get; set; } = true;
        internal override string describe() => "\"" + text + "\"";
    }

    public class Label : TextElement
    {
    }

    public class Button : TextElement
    {
    }

    public abstract class BaseField<TValueType> : VisualElement
    {
        TValueType _value;

        public virtual TValueType value
        {
            get => _value;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(_value, value))
                {
                    return;
                }
                TValueType previous = _value;
                _value = value;
                // Sends the change event even when the element is not in a panel, while Unity
                // sends it only for an element attached to a panel.
                SendEvent(ChangeEvent<TValueType>.GetPooled(previous, value));
            }
        }

        public void SetValueWithoutNotify(TValueType newValue) => _value = newValue;
        internal override string describe() => "= " + value;
    }

    public class TextField : BaseField<string>
    {
        public TextField() { SetValueWithoutNotify(""); }
    }

    public class DropdownField : BaseField<string>
    {
        public List<string> choices { get; set; } = new List<string>();
    }
}
