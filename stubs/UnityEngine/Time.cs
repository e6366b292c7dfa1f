// Stand-in for Unity's Time: scaled and unscaled clocks advanced by the player loop (1/60 s per frame).
namespace UnityEngine
{
    public static class Time
    {
        internal static double scaled, unscaled, levelStart;
        public static float time => (float)scaled;
        public static float deltaTime { get; private set; }
        public static float unscaledTime => (float)unscaled;
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Any value is kept here; Unity refuses a negative time scale, which here would make
        /// Advance run the scaled clock backwards.
        /// </summary>
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; internal set; }
        public static float timeSinceLevelLoad => (float)(scaled - levelStart);

        internal static void Advance(double dt)
        {
            unscaledDeltaTime = (float)dt;
            deltaTime = (float)(dt * timeScale);
            unscaled += dt;
            scaled += dt * timeScale;
        }

        internal static void LevelLoaded() => levelStart = scaled;

        internal static void Reset()
        {
            scaled = unscaled = levelStart = 0;
            deltaTime = unscaledDeltaTime = 0;
            timeScale = 1;
            frameCount = 0;
        }
    }
}
