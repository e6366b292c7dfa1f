// Stand-in-only driver of the immediate-mode GUI (no Unity counterpart): each frame, after LateUpdate, it steps
// rigidbodies (Physics.Step), runs one MouseDown and one MouseUp pass of OnGUI per click queued through
// InputDriver.Click, then the Repaint pass (as Unity: input events before the frame's repaint), recording drawn texts.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public static class GUIDriver
    {
        public readonly struct Drawn
        {
            public readonly string Text;
            public readonly Rect Rect;
            internal Drawn(string text, Rect rect) { Text = text; Rect = rect; }
        }

        static readonly List<(Drawn text, int depth)> drawn = new List<(Drawn, int)>();
        static readonly List<Drawn> texts = new List<Drawn>();
        // Texts of the last Repaint pass, back to front (higher GUI.depth first, then drawing order); rects in
        // screen pixels (y down).
        public static IReadOnlyList<Drawn> Texts => texts;
        internal static void Add(Drawn text, int depth) => drawn.Add((text, depth));

        public static void RunFrame(Action invokeOnGUI)
        {
            Physics.Step(Time.deltaTime);
            texts.Clear(); drawn.Clear();
            var mouse = Mouse.current.position.ReadValue();
            foreach (var click in InputDriver.FrameClicks)
            {
                Pass(invokeOnGUI, EventType.MouseDown, click.point, click.button, true);
                Pass(invokeOnGUI, EventType.MouseUp, click.point, click.button, false);
            }
            Pass(invokeOnGUI, EventType.Repaint, new Vector2(mouse.x, Screen.height - mouse.y), 0, false);
            foreach (var d in drawn.OrderByDescending(d => d.depth)) texts.Add(d.text);
            Event.current = null;
        }

        static void Pass(Action invokeOnGUI, EventType type, Vector2 guiPoint, int button, bool newClick)
        {
            GUI.BeginPass(newClick);
            Event.current = new Event { type = type, screenMouse = guiPoint, button = button };
            invokeOnGUI?.Invoke();
        }
    }
}
