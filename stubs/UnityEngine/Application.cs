// Stand-in for Unity's Application: a player (not the editor) whose data folder comes from FORGE_DATA.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum SystemLanguage { English = 10, Korean = 23 }

    public static class Application
    {
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static bool isEditor => false;
        public static int targetFrameRate { get; set; } = -1;

        public static SystemLanguage systemLanguage =>
            CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ko" ? SystemLanguage.Korean : SystemLanguage.English;

        // FORGE_DATA, or ~/.local/share/ForgeTax; created when first asked for.
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("FORGE_DATA");
                if (string.IsNullOrEmpty(path))
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "ForgeTax");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // At the end of the frame: OnApplicationQuit, then the scene is torn down and the loop stops.
        public static void Quit() => PlayerLoop.quitRequested = true;
    }
}
