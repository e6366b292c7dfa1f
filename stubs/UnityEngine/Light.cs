// Stand-in for Unity's Light: lighting values only.
namespace UnityEngine
{
    public enum LightType { Point = 2 }

    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1;
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10;
    }
}
