// Headless stand-in for the Unity engine (see README): Event (the GUI event being processed) and EventType.
namespace UnityEngine
{
    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
        DragUpdated = 9,
        DragPerform = 10,
        DragExited = 15,
        Ignore = 11,
        Used = 12,
        ValidateCommand = 13,
        ExecuteCommand = 14,
        ContextClick = 16,
    }

    public sealed class Event
    {
        // The mouse position in screen space (top-left origin). While the event is being handled by
        // OnGUI code, mousePosition reads and writes it through the current groups and GUI.matrix.
        internal Vector2 m_ScreenMousePosition;

        public Event() { }

        public static Event current { get; set; }

        public EventType type { get; set; }

        public Vector2 mousePosition
        {
            get => IsLive ? GUIUtility.ScreenToGUIPoint(m_ScreenMousePosition) : m_ScreenMousePosition;
            set => m_ScreenMousePosition = IsLive ? GUIUtility.GUIToScreenPoint(value) : value;
        }

        public Vector2 delta { get; set; }

        public int button { get; set; }

        public int clickCount { get; set; }

        public void Use()
        {
            type = EventType.Used;
        }

        bool IsLive => GUI.s_InEvent && ReferenceEquals(current, this);

        public override string ToString() => "Event:" + type + " " + m_ScreenMousePosition;
    }
}
