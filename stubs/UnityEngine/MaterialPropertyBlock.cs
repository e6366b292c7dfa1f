// Stand-in for Unity's MaterialPropertyBlock: per-renderer property overrides keyed by Shader.PropertyToID.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
        public void Clear() => values.Clear();
        internal void CopyFrom(MaterialPropertyBlock other) { foreach (var kv in other.values) values[kv.Key] = kv.Value; }

        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
        public Color GetColor(string name) => values.TryGetValue(Shader.PropertyToID(name), out var v) && v is Color c ? c : default;
        public bool HasColor(string name) => values.TryGetValue(Shader.PropertyToID(name), out var v) && v is Color;
    }
}
