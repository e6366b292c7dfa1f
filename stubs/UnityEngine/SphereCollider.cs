// Stand-in for Unity's SphereCollider: radius scaled by the largest axis of the transform's scale.
namespace UnityEngine
{
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = .5f;
        internal override bool Capsule(out Vector3 a, out Vector3 b, out float r)
        {
            a = b = transform.TransformPoint(center);
            var s = transform.lossyScale;
            r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            return true;
        }
    }
}
