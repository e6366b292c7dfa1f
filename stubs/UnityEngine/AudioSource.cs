// Stand-in for Unity's AudioSource: a silent source that keeps its settings and play state.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        bool playing;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool isPlaying => playing;
        public void Play() => playing = clip;
        public void Stop() => playing = false;
    }
}
