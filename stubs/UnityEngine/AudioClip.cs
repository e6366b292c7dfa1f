// Stand-in for Unity's AudioClip: a silent clip (the game's clips are null placeholders; none is ever created).
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; }
    }
}
