// Stand-in for Unity's UIElements events (Unity is not available here): the events the game registers, sent by VisualElement.SendEvent.
namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);

    public abstract class EventBase
    {
    }

    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        public static T GetPooled() => new T();
    }

    public class MouseUpEvent : EventBase<MouseUpEvent>
    {
    }

    public class ClickEvent : EventBase<ClickEvent>
    {
    }

    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T newValue { get; private set; }

        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            ChangeEvent<T> evt = GetPooled();
            evt.newValue = newValue;
            return evt;
        }
    }
}
