// Stand-in for Unity's Resources and TextAsset: registered in-memory assets first, then Resources/<path>.json|.txt
// beside the assemblies (a TextAsset, or a ScriptableObject filled by JsonUtility); null otherwise.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();
        static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        // Stand-in only: the host registers art assets (prefabs, shaders, fonts ...) under their Resources path.
        public static void Register(string path, Object asset)
        {
            Object.MarkAsAsset(asset);
            registered[path] = asset;
        }

        public static T Load<T>(string path) where T : Object
        {
            if (registered.TryGetValue(path, out var asset) && asset && asset is T match) return match;
            if (loaded.TryGetValue((path, typeof(T)), out var cached) && cached) return (T)cached;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string found = System.IO.File.Exists(file + ".json") ? file + ".json" : System.IO.File.Exists(file + ".txt") ? file + ".txt" : null;
            if (found == null) return null;
            Object result = null;
            // Only TextAsset and ScriptableObject types can be read from disk, and any other type
            // gives null unless it is registered; Unity loads any asset type kept in a Resources
            // folder.
            if (typeof(T).IsAssignableFrom(typeof(TextAsset))) result = new TextAsset(System.IO.File.ReadAllText(found));
            else if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)))
            {
                var so = ScriptableObject.CreateInstance(typeof(T));
                JsonUtility.FromJsonOverwrite(System.IO.File.ReadAllText(found), so);
                result = so;
            }
            if (result == null) return null;
            result.name = Path.GetFileName(path);
            Object.MarkAsAsset(result);
            loaded[(path, typeof(T))] = result;
            return (T)result;
        }

        internal static void Reset() { registered.Clear(); loaded.Clear(); }
    }
}
