// Stand-in for Unity's TextMesh: text settings plus the text box its MeshRenderer reports as bounds.
// Metric: em = characterSize × (fontSize, or 13 when 0) / 10; a character is 0.5 em wide (1 em for wide CJK/Hangul
// characters); a line is 1 em tall; rich-text tags take no room. The box sits on the anchor.
using System.Text.RegularExpressions;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft = 0, MiddleLeft = 3, MiddleCenter = 4, MiddleRight = 5 }
    public enum FontStyle { Normal = 0, Bold = 1 }

    // Unity adds a MeshRenderer together with a TextMesh.
    [RequireComponent(typeof(MeshRenderer))]
    public sealed class TextMesh : Component
    {
        public string text { get; set; } = "";
        public float characterSize { get; set; } = 1;
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor anchor { get; set; } = TextAnchor.UpperLeft;
        public Color color { get; set; } = Color.white;
        public Font font { get; set; }

        internal Bounds LocalBounds()
        {
            float em = characterSize * (fontSize > 0 ? fontSize : 13) / 10f;
            var lines = TextMetric.StripTags(text ?? "").Split('\n');
            float width = 0;
            foreach (var line in lines) width = Mathf.Max(width, TextMetric.Width(line) * em);
            float height = lines.Length * em;
            int a = (int)anchor;
            float x = a % 3 == 0 ? width / 2 : a % 3 == 1 ? 0 : -width / 2;
            float y = a / 3 == 0 ? -height / 2 : a / 3 == 1 ? 0 : height / 2;
            return new Bounds(new Vector3(x, y, 0), new Vector3(width, height, 0));
        }
    }

    // The shared text metric of TextMesh and GUIStyle, in ems.
    internal static class TextMetric
    {
        static readonly Regex tags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>");
        internal static string StripTags(string s) => tags.Replace(s, "");
        internal static float Width(char c) => c >= 0x1100 && (c <= 0x115F || c >= 0x2E80 && c <= 0xA4CF || c >= 0xAC00 && c <= 0xD7A3 || c >= 0xF900 && c <= 0xFAFF || c >= 0xFF00 && c <= 0xFF60) ? 1f : .5f;
        internal static float Width(string s) { float w = 0; foreach (char c in s) w += Width(c); return w; }
    }
}
