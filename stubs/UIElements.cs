// Stand-in for Unity's UI Toolkit: a plain element tree with inline styles, per-element event
// callbacks and one UI clock. There is no layout engine: the game sets worldBound.
namespace UnityEngine.UIElements
{
    public enum FlexDirection { Column, Row }
    public enum Position { Relative, Absolute }
    public enum Align { Auto, Center, FlexEnd, Stretch }
    public enum Justify { FlexStart, SpaceBetween }
    public enum DisplayStyle { Flex, None }
    public enum TimeUnit { Millisecond }
    public enum TrickleDown { NoTrickleDown }

    public readonly record struct TimeValue(float value, TimeUnit unit);

    public readonly record struct StylePropertyName(string name)
    {
        public static implicit operator StylePropertyName(string name) => new(name);
    }

    /// <summary>An element's inline style, as plain fields.</summary>
    public sealed class InlineStyle
    {
        public float opacity = 1f, left, right, top, bottom, width, height, flexGrow, fontSize;
        public float marginTop, marginBottom, marginLeft, marginRight, paddingTop, paddingBottom, paddingLeft, paddingRight;
        public float borderTopWidth, borderBottomWidth, borderLeftWidth, borderRightWidth;
        public float borderTopLeftRadius, borderTopRightRadius, borderBottomLeftRadius, borderBottomRightRadius;
        public Color color, backgroundColor, borderTopColor, borderBottomColor, borderLeftColor, borderRightColor;
        public Position position;
        public DisplayStyle display;
        public FlexDirection flexDirection;
        public Align alignItems, alignSelf;
        public Justify justifyContent;
        public FontStyle unityFontStyleAndWeight;
        public List<StylePropertyName> transitionProperty;
        public List<TimeValue> transitionDuration;
    }

    public delegate void EventCallback<T>(T evt);

    public abstract class EventBase
    {
        /// <summary>Events go only to the element they are sent to, so there is nothing to stop.</summary>
        public void StopPropagation() { }
    }

    public sealed class MouseEnterEvent : EventBase;
    public sealed class MouseLeaveEvent : EventBase;
    public sealed class ClickEvent : EventBase;
    public sealed class DetachFromPanelEvent : EventBase;

    public class VisualElement
    {
        private readonly List<VisualElement> m_children = new();
        private readonly List<Delegate> m_callbacks = new();

        public string name;
        public string tooltip;
        public object userData;
        public InlineStyle style { get; } = new();
        public VisualElement parent { get; private set; }
        /// <summary>Set by the game: there is no layout engine.</summary>
        public Rect worldBound { get; set; }
        public UiClock schedule => UiClock.Shared;

        public IEnumerable<VisualElement> Children() => m_children;

        public void Add(VisualElement child)
        {
            child.RemoveFromHierarchy();
            child.parent = this;
            m_children.Add(child);
        }

        public void Clear()
        {
            foreach (VisualElement child in m_children.ToList()) child.RemoveFromHierarchy();
        }

        /// <summary>Sends <see cref="DetachFromPanelEvent"/> to this element and its descendants.</summary>
        public void RemoveFromHierarchy()
        {
            if (parent == null) return;
            parent.m_children.Remove(this);
            parent = null;
            SendDetach();
        }

        private void SendDetach()
        {
            SendEvent(new DetachFromPanelEvent());
            foreach (VisualElement child in m_children) child.SendDetach();
        }

        public void RegisterCallback<T>(EventCallback<T> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where T : EventBase
            => m_callbacks.Add(callback);

        /// <summary>Calls this element's callbacks for the event's type; events do not bubble.</summary>
        public void SendEvent<T>(T evt) where T : EventBase
        {
            foreach (var callback in m_callbacks.OfType<EventCallback<T>>().ToList()) callback(evt);
        }

        public Vector2 WorldToLocal(Vector2 point) => new(point.x - worldBound.x, point.y - worldBound.y);
    }

    public class Label : VisualElement
    {
        public string text;

        public Label(string text = "")
        {
            this.text = text;
        }
    }

    /// <summary>The one UI clock, in milliseconds, that the game advances; every element schedules on it.</summary>
    public sealed class UiClock
    {
        public static readonly UiClock Shared = new();
        private readonly List<ScheduledItem> m_items = new();

        public long Now { get; private set; }

        /// <summary>Due at once, unless <see cref="ScheduledItem.StartingIn"/> delays it.</summary>
        public ScheduledItem Execute(Action action)
        {
            var item = new ScheduledItem(action, Now);
            m_items.Add(item);
            return item;
        }

        /// <summary>Runs, in due order, all that falls due within the span, including items queued meanwhile.</summary>
        public void Advance(long milliseconds)
        {
            long end = Now + milliseconds;
            while (m_items.Where(item => item.Due <= end).MinBy(item => item.Due) is { } next)
            {
                m_items.Remove(next);
                Now = next.Due;
                next.Action();
            }
            Now = end;
        }
    }

    public sealed class ScheduledItem(Action action, long due)
    {
        internal Action Action => action;
        internal long Due { get; private set; } = due;

        public ScheduledItem StartingIn(long delayMs)
        {
            Due += delayMs;
            return this;
        }
    }
}
