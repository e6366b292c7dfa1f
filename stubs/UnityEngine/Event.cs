// Stand-in for Unity's Event: the IMGUI event of the current OnGUI pass (null outside OnGUI).
// mousePosition is reported in the current GUI space (inverse GUI.matrix, then group and scroll offsets).
namespace UnityEngine
{
    public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, Repaint = 7, Used = 12 }

    public sealed class Event
    {
        internal Vector2 screenMouse;
        public static Event current { get; set; }
        public EventType type { get; set; }
        public int button { get; set; }
        public Vector2 mousePosition => GUI.ScreenToGUI(screenMouse);
        public void Use() => type = EventType.Used;
    }
}
