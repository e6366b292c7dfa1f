// Stand-in for Unity's ParticleSystem: play state and a count of emitted particles; nothing is simulated.
namespace UnityEngine
{
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }

    // Unity adds a ParticleSystemRenderer together with a ParticleSystem.
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component
    {
        bool playing = true;
        public bool isPlaying => playing;
        public int particleCount { get; private set; }

        public void Play(bool withChildren = true) { foreach (var p in Affected(withChildren)) p.playing = true; }
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var p in Affected(withChildren))
            {
                p.playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) p.particleCount = 0;
            }
        }
        public void Clear(bool withChildren = true) { foreach (var p in Affected(withChildren)) p.particleCount = 0; }
        public void Emit(int count) => particleCount += count;

        ParticleSystem[] Affected(bool withChildren) => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public override Bounds localBounds => default;
    }
}
