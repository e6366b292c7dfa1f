// Stand-in for Unity's Material: a shader plus a property and keyword store. HasProperty is true for the shader's
// declared properties and for any value set on the material.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            if (shader == null) throw new System.ArgumentNullException(nameof(shader));
            this.shader = shader;
        }
        public Material(Material source)
        {
            if (source == null) throw new System.ArgumentNullException(nameof(source));
            shader = source.shader; name = source.name;
            foreach (var kv in source.values) values[kv.Key] = kv.Value;
            keywords.UnionWith(source.keywords);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => values.ContainsKey(nameID) || shader && shader.declared.Contains(nameID);
        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => values[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => values.TryGetValue(nameID, out var v) && v is Color c ? c
            : nameID == Shader.PropertyToID("_EmissionColor") ? Color.black : Color.white;
        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public float GetFloat(string name) => values.TryGetValue(Shader.PropertyToID(name), out var v) && v is float f ? f : 0;
        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;
        public Texture GetTexture(string name) => values.TryGetValue(Shader.PropertyToID(name), out var v) ? v as Texture : null;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }
}
