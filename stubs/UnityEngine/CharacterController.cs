// Stand-in for Unity's CharacterController: an upright capsule that Move() slides along the world bounds of
// enabled solid colliders (axis by axis: x, z, then y), so it walks on floors and stops at walls.
namespace UnityEngine
{
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class CharacterController : Collider
    {
        public float height { get; set; } = 2;
        public float radius { get; set; } = .5f;
        public Vector3 center { get; set; } = Vector3.zero;
        public bool isGrounded { get; private set; }

        internal override bool Capsule(out Vector3 a, out Vector3 b, out float r)
            => PhysicsMath.LocalCapsule(transform, center, radius, height, 1, out a, out b, out r);

        public CollisionFlags Move(Vector3 motion)
        {
            if (!enabled || !gameObject.activeInHierarchy) return CollisionFlags.None;
            var box = bounds;
            var blockers = Physics.Blockers(transform, new Collider[] { this });
            var flags = CollisionFlags.None; var moved = Vector3.zero;
            foreach (int axis in new[] { 0, 2, 1 })
            {
                float got = PhysicsMath.Sweep(box, axis, motion[axis], blockers);
                if (got != motion[axis]) flags |= axis != 1 ? CollisionFlags.Sides : motion.y < 0 ? CollisionFlags.Below : CollisionFlags.Above;
                moved[axis] = got; box.center += PhysicsMath.Axis(axis) * got;
            }
            transform.position += moved;
            isGrounded = (flags & CollisionFlags.Below) != 0;
            return flags;
        }
    }
}
