// Stand-in for Unity's GUIStyle (with GUIStyleState, RectOffset, GUISkin and GUIContent): style data and a text
// metric. Metric: a character is 0.5 × fontSize wide (1 × for wide CJK/Hangul characters; fontSize 0 means 13),
// a line is 1.2 × fontSize tall, word wrap is greedy by words; rich-text tags take no room when richText is on.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GUIStyleState
    {
        public Color textColor { get; set; } = Color.black;
        internal GUIStyleState Copy() => new GUIStyleState { textColor = textColor };
    }

    public sealed class RectOffset
    {
        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
        public int horizontal => left + right;
        public int vertical => top + bottom;
        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        internal RectOffset Copy() => new RectOffset(left, right, top, bottom);
    }

    public sealed class GUIContent
    {
        public string text { get; set; } = "";
        public GUIContent() { }
        public GUIContent(string text) { this.text = text ?? ""; }
        public static GUIContent none => new GUIContent();
    }

    public sealed class GUIStyle
    {
        public Font font { get; set; }
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public bool richText { get; set; }
        public float fixedWidth { get; set; }
        public float fixedHeight { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
        public RectOffset padding { get; set; } = new RectOffset();

        public GUIStyle() { }
        public GUIStyle(GUIStyle other)
        {
            if (other == null) return;
            font = other.font; fontSize = other.fontSize; fontStyle = other.fontStyle; alignment = other.alignment;
            wordWrap = other.wordWrap; richText = other.richText; fixedWidth = other.fixedWidth; fixedHeight = other.fixedHeight;
            normal = other.normal.Copy();
            padding = other.padding.Copy();
        }
        public static GUIStyle none => new GUIStyle();

        /// <summary>
        /// Font and fontStyle play no part in measuring here, so a bold title measures as wide as
        /// plain text; in Unity the real font's glyphs set the size.
        /// </summary>
        float Size => fontSize > 0 ? fontSize : 13;
        List<string> Lines(string text, float width)
        {
            var result = new List<string>();
            foreach (var raw in (richText ? TextMetric.StripTags(text ?? "") : text ?? "").Split('\n'))
            {
                if (!wordWrap) { result.Add(raw); continue; }
                string line = "";
                foreach (var word in raw.Split(' '))
                {
                    string next = line.Length == 0 ? word : line + " " + word;
                    if (line.Length > 0 && TextMetric.Width(next) * Size > width) { result.Add(line); next = word; }
                    // A word longer than the line is broken by characters.
                    while (next.Length > 1 && TextMetric.Width(next) * Size > width)
                    {
                        int fit = 1; while (fit < next.Length && TextMetric.Width(next.Substring(0, fit + 1)) * Size <= width) fit++;
                        result.Add(next.Substring(0, fit)); next = next.Substring(fit);
                    }
                    line = next;
                }
                result.Add(line);
            }
            return result;
        }

        public float CalcHeight(GUIContent content, float width)
            => Lines(content?.text, width - padding.horizontal).Count * Size * 1.2f + padding.vertical;
        public Vector2 CalcSize(GUIContent content)
        {
            float w = 0; var lines = Lines(content?.text, float.PositiveInfinity);
            foreach (var l in lines) w = Mathf.Max(w, TextMetric.Width(l) * Size);
            return new Vector2(fixedWidth > 0 ? fixedWidth : w + padding.horizontal, fixedHeight > 0 ? fixedHeight : lines.Count * Size * 1.2f + padding.vertical);
        }
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle { wordWrap = true, richText = true, padding = new RectOffset(2, 2, 1, 2) };
        public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter, richText = true, padding = new RectOffset(6, 6, 3, 3) };
    }
}
