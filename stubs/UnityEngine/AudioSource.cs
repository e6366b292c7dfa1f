// Stand-in for Unity's AudioSource: a silent source that keeps its settings and play state. A non-looping clip
// stops playing once its length has passed (unscaled time).
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        bool playing; float started;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float spatialBlend { get; set; }
        public bool isPlaying
        {
            get
            {
                if (playing && !loop && clip && clip.length > 0 && Time.unscaledTime - started >= clip.length / System.Math.Max(System.Math.Abs(pitch), 1e-3f)) playing = false;
                return playing;
            }
        }
        public void Play() { playing = clip; started = Time.unscaledTime; }
        public void Stop() => playing = false;
    }
}
