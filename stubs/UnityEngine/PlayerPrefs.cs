// Stand-in for Unity's PlayerPrefs: kept in memory and written as JSON to persistentDataPath/PlayerPrefs.json by Save.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static Store store;
        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Store Data
        {
            get
            {
                if (store != null) return store;
                try { store = System.IO.File.Exists(File) ? JsonSerializer.Deserialize<Store>(System.IO.File.ReadAllText(File)) : null; }
                catch (JsonException) { store = null; }
                return store ??= new Store();
            }
        }

        public static int GetInt(string key, int defaultValue) => Data.ints.TryGetValue(key, out int v) ? v : defaultValue;
        public static void SetInt(string key, int value) { Data.strings.Remove(key); Data.ints[key] = value; }
        public static string GetString(string key, string defaultValue = "") => Data.strings.TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value) { Data.ints.Remove(key); Data.strings[key] = value; }
        public static bool HasKey(string key) => Data.ints.ContainsKey(key) || Data.strings.ContainsKey(key);
        /// <summary>
        /// Writes only when Save is called; Unity also writes preferences to disk by itself when
        /// the application quits.
        /// </summary>
        public static void Save() => System.IO.File.WriteAllText(File, JsonSerializer.Serialize(Data));

        // Forgets the in-memory copy; the next read loads the file of the current persistentDataPath.
        internal static void Reset() => store = null;
    }
}
