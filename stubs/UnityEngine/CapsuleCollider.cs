// Stand-in for Unity's CapsuleCollider: a segment along direction (0 x, 1 y, 2 z) swept by a radius.
namespace UnityEngine
{
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public float radius { get; set; } = .5f;
        public float height { get; set; } = 2;
        public int direction { get; set; } = 1;
        internal override bool Capsule(out Vector3 a, out Vector3 b, out float r)
            => PhysicsMath.LocalCapsule(transform, center, radius, height, direction, out a, out b, out r);
    }
}
