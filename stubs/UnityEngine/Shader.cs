// Stand-in for Unity's Shader: Find always returns a shader (one per name); PropertyToID gives stable ids.
// The URP Lit shader declares the properties the game asks Material.HasProperty about.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly string[] litProperties = { "_BaseColor", "_BaseMap", "_EmissionColor", "_Metallic", "_Smoothness" };
        internal readonly HashSet<int> declared = new HashSet<int>();

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }

        public static Shader Find(string name)
        {
            if (found.TryGetValue(name, out var s) && s) return s;
            s = new Shader { name = name };
            if (name == "Universal Render Pipeline/Lit") foreach (var p in litProperties) s.declared.Add(PropertyToID(p));
            return found[name] = s;
        }
    }
}
