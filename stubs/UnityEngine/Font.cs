// Stand-in for Unity's Font: a named font asset; text sizes come from the GUIStyle/TextMesh metric, not from glyphs.
namespace UnityEngine
{
    public sealed class Font : Object
    {
        public Font(string name) { this.name = name; }
    }
}
