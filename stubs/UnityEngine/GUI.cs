// Stand-in for Unity's immediate-mode GUI: draws nothing, but applies GUI.matrix, groups and scroll views to
// rects and to the mouse, answers Button/HorizontalSlider from the current mouse event, and records every
// text drawn in the Repaint pass with its screen rect (GUIDriver.Texts).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ScaleMode { ScaleToFit = 2 }

    public static class GUI
    {
        struct Scope { public Vector2 offset; public Rect clip; }
        static readonly List<Scope> scopes = new List<Scope>();
        static GUISkin defaultSkin;
        static bool hasHot; static Rect hot;

        public static Color color { get; set; } = Color.white;
        public static bool enabled { get; set; } = true;
        public static int depth { get; set; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static GUISkin skin => defaultSkin ??= new GUISkin();

        // Resets the per-pass state (GUIDriver, before each pass).
        internal static void BeginPass(bool newClick)
        {
            scopes.Clear(); matrix = Matrix4x4.identity; color = Color.white; enabled = true; depth = 0;
            if (newClick) hasHot = false;
        }

        static Scope Top => scopes.Count > 0 ? scopes[scopes.Count - 1] : new Scope { clip = new Rect(-1e6f, -1e6f, 2e6f, 2e6f) };
        internal static Vector2 ScreenToGUI(Vector2 screen) => (Vector2)matrix.inverse.MultiplyPoint3x4(screen) - Top.offset;
        static Rect ToScreen(Rect r)
        {
            var o = Top.offset;
            Vector2 a = matrix.MultiplyPoint3x4(new Vector3(r.x + o.x, r.y + o.y, 0)), b = matrix.MultiplyPoint3x4(new Vector3(r.xMax + o.x, r.yMax + o.y, 0));
            return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
        }
        static bool Visible(Rect r) { var o = Top.offset; return Top.clip.Overlaps(new Rect(r.x + o.x, r.y + o.y, r.width, r.height)); }
        static bool MouseIn(Rect r, Event e)
        {
            var m = e.mousePosition;
            return r.Contains(m) && Top.clip.Contains(m + Top.offset);
        }
        static void Record(Rect r, string text)
        {
            if (Event.current != null && Event.current.type == EventType.Repaint && !string.IsNullOrEmpty(text) && Visible(r))
                GUIDriver.Add(new GUIDriver.Drawn(text, ToScreen(r)), depth);
        }

        public static void Label(Rect position, string text, GUIStyle style) => Record(position, text);

        public static void DrawTexture(Rect position, Texture image) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { }
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend) { }
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { }

        public static bool Button(Rect position, string text, GUIStyle style) => Button(position, new GUIContent(text), style);
        // True on the mouse-up of a click that went down inside the same button, while GUI.enabled.
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            Record(position, content?.text);
            var e = Event.current;
            if (e == null || !enabled) return false;
            if (e.type == EventType.MouseDown && MouseIn(position, e)) { hasHot = true; hot = ToScreen(position); e.Use(); }
            else if (e.type == EventType.MouseUp && hasHot && hot == ToScreen(position))
            {
                hasHot = false; e.Use();
                return MouseIn(position, e);
            }
            return false;
        }

        // A click on the track moves the value to the clicked spot.
        public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue, GUIStyle slider, GUIStyle thumb)
        {
            var e = Event.current;
            if (e == null || !enabled || (e.type != EventType.MouseDown && e.type != EventType.MouseDrag) || !MouseIn(position, e)) return value;
            float w = thumb != null && thumb.fixedWidth > 0 ? thumb.fixedWidth : 12;
            float t = Mathf.Clamp01((e.mousePosition.x - position.x - w / 2) / Mathf.Max(1, position.width - w));
            e.Use();
            return leftValue + (rightValue - leftValue) * t;
        }

        public static void BeginGroup(Rect position) => Push(position, Vector2.zero);
        public static void EndGroup() { if (scopes.Count > 0) scopes.RemoveAt(scopes.Count - 1); }
        // The view is clipped to `position`; scrolling happens only through the returned position (no wheel input).
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            Push(position, scrollPosition + viewRect.position);
            return scrollPosition;
        }
        // A scope clipped to `position` whose contents are drawn shifted back by `scroll`.
        static void Push(Rect position, Vector2 scroll)
        {
            var top = Top;
            var abs = new Rect(position.x + top.offset.x, position.y + top.offset.y, position.width, position.height);
            scopes.Add(new Scope { offset = abs.position - scroll, clip = Intersect(top.clip, abs) });
        }
        public static void EndScrollView() => EndGroup();

        static Rect Intersect(Rect a, Rect b)
            => Rect.MinMaxRect(Mathf.Max(a.xMin, b.xMin), Mathf.Max(a.yMin, b.yMin), Mathf.Max(Mathf.Max(a.xMin, b.xMin), Mathf.Min(a.xMax, b.xMax)), Mathf.Max(Mathf.Max(a.yMin, b.yMin), Mathf.Min(a.yMax, b.yMax)));
    }
}
