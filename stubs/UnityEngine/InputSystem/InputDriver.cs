// Stand-in-only input source (no Unity counterpart): the host and tests queue input, and the player loop
// latches it at the start of a frame (BeginFrame) and clears the per-frame part at its end (EndFrame).
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public static class InputDriver
    {
        internal struct QueuedClick { public int button; public Vector2 point; }
        static readonly HashSet<Key> held = new HashSet<Key>(), tapped = new HashSet<Key>();
        static readonly HashSet<int> buttonTaps = new HashSet<int>();
        static readonly List<QueuedClick> queued = new List<QueuedClick>(), frame = new List<QueuedClick>();
        static Vector2 look;

        // GUI clicks of the current frame (GUI coordinates, y down).
        internal static IReadOnlyList<QueuedClick> FrameClicks => frame;

        // Down for the next frame only.
        public static void Press(Key k) => tapped.Add(k);
        // Stays down from the next frame until released.
        public static void Hold(Key k, bool down) { if (down) held.Add(k); else held.Remove(k); }
        // Mouse delta of the next frame (added up when called more than once).
        public static void Look(Vector2 delta) => look += delta;
        // Button 0 left, 1 right: pressed for the next frame, with a GUI MouseDown/MouseUp pair at guiPoint
        // (GUI coordinates, y down; the screen centre by default), where the mouse then stays.
        public static void Click(int button, Vector2? guiPoint)
        {
            buttonTaps.Add(button);
            queued.Add(new QueuedClick { button = button, point = guiPoint ?? new Vector2(Screen.width / 2f, Screen.height / 2f) });
        }

        public static void BeginFrame()
        {
            var keyboard = Keyboard.current; var mouse = Mouse.current;
            foreach (var control in keyboard.keys) control.Latch(held.Contains(control.keyCode), tapped.Contains(control.keyCode));
            for (int b = 0; b < 2; b++) mouse.Button(b).Latch(false, buttonTaps.Contains(b));
            mouse.delta.value = look;
            frame.Clear(); frame.AddRange(queued);
            if (frame.Count > 0) { var p = frame[frame.Count - 1].point; mouse.position.value = new Vector2(p.x, Screen.height - p.y); }
            tapped.Clear(); buttonTaps.Clear(); queued.Clear(); look = Vector2.zero;
        }

        public static void EndFrame()
        {
            foreach (var control in Keyboard.current.keys) control.EndFrame();
            var mouse = Mouse.current;
            for (int b = 0; b < 2; b++) mouse.Button(b).EndFrame();
            mouse.delta.value = Vector2.zero;
            frame.Clear();
        }
    }
}
