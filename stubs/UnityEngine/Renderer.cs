// Stand-in for Unity's Renderer: enabled flag, materials, a per-renderer property block and bounds. Nothing is drawn.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off = 0, On = 1 }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        bool instanced;
        readonly MaterialPropertyBlock block = new MaterialPropertyBlock();
        public bool enabled { get; set; } = true;
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;

        public Material sharedMaterial
        {
            get => mats.Length > 0 ? mats[0] : null;
            set { if (mats.Length == 0) mats = new Material[1]; mats[0] = value; instanced = false; }
        }
        public Material[] sharedMaterials { get => (Material[])mats.Clone(); set { mats = (Material[])value.Clone(); instanced = false; } }
        // Like Unity, the first access copies the shared materials so edits stay on this renderer.
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    for (int i = 0; i < mats.Length; i++) if (mats[i]) mats[i] = new Material(mats[i]) { name = mats[i].name + " (Instance)" };
                    instanced = true;
                }
                return (Material[])mats.Clone();
            }
        }

        // Bounds in the renderer's own space: the mesh's, or a TextMesh's text box.
        public virtual Bounds localBounds
        {
            get
            {
                var text = GetComponent<TextMesh>();
                if (text) return text.LocalBounds();
                var filter = GetComponent<MeshFilter>();
                return filter && filter.sharedMesh ? filter.sharedMesh.bounds : default;
            }
        }
        // World axis-aligned box of localBounds.
        public Bounds bounds { get { var b = localBounds; return PhysicsMath.TransformBox(transform, b.center, b.size); } }

        public void SetPropertyBlock(MaterialPropertyBlock properties) { block.Clear(); if (properties != null) block.CopyFrom(properties); }
        public void GetPropertyBlock(MaterialPropertyBlock properties) { properties.Clear(); properties.CopyFrom(block); }
    }

    public class MeshRenderer : Renderer { }
}
