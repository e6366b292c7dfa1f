// Stand-in for Unity's ParticleSystem: play state only; nothing is emitted or simulated.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    // Unity adds a ParticleSystemRenderer together with a ParticleSystem.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        bool playing = true;
        public bool isPlaying => playing;

        // Both act on the children too (every caller passes withChildren = true).
        public void Play() => SetPlaying(true);
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) => SetPlaying(false);
        public void Emit(int count) { }
        public void Clear() { }

        void SetPlaying(bool on) { foreach (var p in GetComponentsInChildren<ParticleSystem>(true)) p.playing = on; }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public override Bounds localBounds => default;
    }
}
