// Stand-in for Unity's Debug: log lines go to stdout with a prefix and to the stand-in-only Logged event.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        // Stand-in only: every line as printed, for tests.
        public static event Action<string> Logged;

        public static void Log(object message) => Write("[Log] ", message);
        public static void LogWarning(object message) => Write("[Warning] ", message);
        public static void LogError(object message) => Write("[Error] ", message);
        public static void LogException(Exception exception) => Write("[Exception] ", exception);

        static void Write(string prefix, object message)
        {
            string line = prefix + (message ?? "Null");
            Console.WriteLine(line);
            Logged?.Invoke(line);
        }
    }
}
