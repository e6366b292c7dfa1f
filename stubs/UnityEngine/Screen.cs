// Stand-in for Unity's Screen, Resolution and FullScreenMode: a 1920x1080 display unless SetResolution changes it.
namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution => new Resolution { width = 1920, height = 1080 };
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1280, height = 720 }, new Resolution { width = 1600, height = 900 }, new Resolution { width = 1920, height = 1080 },
        };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // The change takes effect at once here; Unity applies a new resolution only after the
            // current frame ends.
            Screen.width = width; Screen.height = height; fullScreenMode = fullscreenMode;
        }

        internal static void Reset() => SetResolution(1920, 1080, FullScreenMode.FullScreenWindow);
    }
}
