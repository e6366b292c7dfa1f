// Stand-in for Unity's CharacterController: an upright capsule that Move() slides along the world bounds of
// enabled solid colliders (axis by axis: x, z, then y), so it walks on floors and stops at walls.
namespace UnityEngine
{
    public class CharacterController : Collider
    {
        public float height { get; set; } = 2;
        public float radius { get; set; } = .5f;
        public Vector3 center { get; set; } = Vector3.zero;
        public bool isGrounded { get; private set; }

        internal override bool Capsule(out Vector3 a, out Vector3 b, out float r)
        {
            var s = transform.lossyScale;
            r = radius * System.Math.Max(System.Math.Abs(s.x), System.Math.Abs(s.z));
            var c = transform.TransformPoint(center);
            var axis = transform.up * System.Math.Max(0, height * .5f * System.Math.Abs(s.y) - r);
            a = c + axis; b = c - axis;
            return true;
        }

        public void Move(Vector3 motion)
        {
            if (!enabled || !gameObject.activeInHierarchy) return;
            var box = bounds;
            var blockers = Physics.Blockers(transform, new Collider[] { this });
            var moved = Vector3.zero;
            isGrounded = false;
            foreach (int axis in new[] { 0, 2, 1 })
            {
                float got = PhysicsMath.Sweep(box, axis, motion[axis], blockers);
                if (axis == 1 && got != motion.y && motion.y < 0) isGrounded = true;
                moved[axis] = got; box.center += PhysicsMath.Axis(axis) * got;
            }
            transform.position += moved;
        }
    }
}
