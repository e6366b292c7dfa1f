// Stand-in for Unity's Material: a shader plus a property and keyword store. HasProperty is true for the shader's
// declared properties and for any value set on the material.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        readonly HashSet<string> keywords = new HashSet<string>();
        readonly Shader shader;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name;
            foreach (var kv in source.values) values[kv.Key] = kv.Value;
            keywords.UnionWith(source.keywords);
        }

        /// <summary>
        /// Always _Color in this stub, while Unity uses the shader's [MainColor] property, such as
        /// _BaseColor in URP Lit, when the shader declares one.
        /// </summary>
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public bool HasProperty(string name) { int id = Shader.PropertyToID(name); return values.ContainsKey(id) || shader && shader.declared.Contains(id); }
        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
        public Color GetColor(string name) => values.TryGetValue(Shader.PropertyToID(name), out var v) && v is Color c ? c
            : name == "_EmissionColor" ? Color.black : Color.white;
        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public float GetFloat(string name) => values.TryGetValue(Shader.PropertyToID(name), out var v) && v is float f ? f : 0;
        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;
        public Texture GetTexture(string name) => values.TryGetValue(Shader.PropertyToID(name), out var v) ? v as Texture : null;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
    }
}
