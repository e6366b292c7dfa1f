// Stand-in for Unity's Collider: the base shape that physics queries, character moves and bodies test.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        // World axis-aligned box around the shape.
        public Bounds bounds
        {
            get
            {
                if (Capsule(out var a, out var b, out float r))
                    return PhysicsMath.FromMinMax(Vector3.Min(a, b) - Vector3.one * r, Vector3.Max(a, b) + Vector3.one * r);
                LocalBox(out var c, out var s);
                return PhysicsMath.TransformBox(transform, c, s);
            }
        }

        // Returns the point itself when it lies inside.
        public Vector3 ClosestPoint(Vector3 position)
        {
            if (Capsule(out var a, out var b, out float r))
            {
                var q = PhysicsMath.ClosestOnSegment(a, b, position);
                var d = position - q;
                return d.sqrMagnitude <= r * r ? position : q + d.normalized * r;
            }
            LocalBox(out var c, out var s);
            var local = transform.InverseTransformPoint(position) - c;
            var h = s * .5f;
            local = new Vector3(Mathf.Clamp(local.x, -h.x, h.x), Mathf.Clamp(local.y, -h.y, h.y), Mathf.Clamp(local.z, -h.z, h.z));
            return transform.TransformPoint(local + c);
        }

        // Shape: either a capsule (world segment and radius: CharacterController) or a box in local space (BoxCollider).
        internal virtual bool Capsule(out Vector3 a, out Vector3 b, out float radius) { a = b = Vector3.zero; radius = 0; return false; }
        internal virtual void LocalBox(out Vector3 center, out Vector3 size) { center = Vector3.zero; size = Vector3.zero; }

        // Ray (unit direction) against the shape grown by `inflate`; misses when the origin starts inside.
        internal bool Cast(Vector3 origin, Vector3 direction, float inflate, out float distance, out Vector3 normal)
        {
            if (Capsule(out var a, out var b, out float r))
                return PhysicsMath.RayCapsule(origin, direction, a, b, r + inflate, out distance, out normal);
            LocalBox(out var c, out var s);
            var t = transform;
            var lo = t.InverseTransformPoint(origin);
            var ld = t.InverseTransformPoint(origin + direction) - lo;
            var scale = t.lossyScale;
            var h = s * .5f + new Vector3(PhysicsMath.Grow(inflate, scale.x), PhysicsMath.Grow(inflate, scale.y), PhysicsMath.Grow(inflate, scale.z));
            if (!PhysicsMath.RayBox(lo - c, ld, h, out distance, out var localNormal)) { normal = Vector3.zero; return false; }
            normal = (t.rotation * localNormal).normalized;
            return true;
        }
    }
}
