// Stand-in for Unity's AudioListener: the global volume and pause flags (silent).
namespace UnityEngine
{
    public sealed class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1;
        public static bool pause { get; set; }
    }
}
