// Stand-in for Unity's Physics: ray, sphere and box queries against the enabled colliders of active objects,
// ignored collider pairs, and a minimal fall-and-settle step for non-kinematic rigidbodies.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity's enum also has UseGlobal = 0, which follows Physics.queriesHitTriggers. That member
    /// is missing here, so a zero value is treated like Ignore and triggers are skipped.
    /// </summary>
    public enum QueryTriggerInteraction { Ignore = 1, Collide = 2 }

    /// <summary>
    /// Only collider, normal and distance are filled in, whereas Unity's RaycastHit also reports
    /// point, transform, rigidbody and more.
    /// </summary>
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
    }

    // Layer masks are accepted but ignored (every object counts as the Default layer); Physics.Step runs each frame from GUIDriver.RunFrame.
    public static class Physics
    {
        /// <summary>
        /// This is read-only in this stub, whereas Unity's Physics.gravity can also be set.
        /// </summary>
        public static Vector3 gravity { get; } = new Vector3(0, -9.81f, 0);
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();

        public static void IgnoreCollision(Collider collider1, Collider collider2) { ignored.Add((collider1, collider2)); ignored.Add((collider2, collider1)); }
        /// <summary>
        /// This does nothing in this stub because queries read collider bounds when they run,
        /// whereas Unity pushes pending Transform changes to the physics engine.
        /// </summary>
        public static void SyncTransforms() { }

        static List<Collider> Colliders(bool triggers)
        {
            var list = new List<Collider>();
            foreach (var c in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
                if (c && c.enabled && (triggers || !c.isTrigger)) list.Add(c);
            return list;
        }

        static List<RaycastHit> Cast(Vector3 origin, Vector3 direction, float radius, float maxDistance, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            direction = direction.normalized;
            if (direction.sqrMagnitude < .5f) return hits;
            foreach (var c in Colliders(q == QueryTriggerInteraction.Collide))
                if (c.Cast(origin, direction, radius, out float t, out var n) && t <= maxDistance)
                    hits.Add(new RaycastHit { collider = c, distance = t, normal = n });
            return hits;
        }

        // Hits come unsorted, as in Unity.
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => Cast(origin, direction, 0, maxDistance, queryTriggerInteraction).ToArray();
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = Cast(origin, direction, 0, maxDistance, queryTriggerInteraction);
            int n = System.Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);

        // The nearest hit; colliders the sphere overlaps at its start are not reported, as in Unity.
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = Cast(origin, direction, radius, maxDistance, queryTriggerInteraction);
            hitInfo = default;
            foreach (var h in hits) if (!hitInfo.collider || h.distance < hitInfo.distance) hitInfo = h;
            return hits.Count > 0;
        }

        // The query box is tested against each collider's world bounds (orientation is applied to the query box's bounds).
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var box = new Bounds(center, Vector3.zero);
            for (int i = 0; i < 8; i++)
                box.Encapsulate(center + orientation * new Vector3((i & 1) == 0 ? -halfExtents.x : halfExtents.x, (i & 2) == 0 ? -halfExtents.y : halfExtents.y, (i & 4) == 0 ? -halfExtents.z : halfExtents.z));
            int n = 0;
            foreach (var c in Colliders(queryTriggerInteraction == QueryTriggerInteraction.Collide))
                if (n < results.Length && PhysicsMath.Overlap(box, c.bounds, 0)) results[n++] = c;
            return n;
        }

        // Penetration of the two colliders' world bounds (each moved to the given position): the direction and
        // distance that move `colliderA` out of `colliderB`.
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            // rotationA and rotationB are ignored, and axis-aligned world bounds stand in for the
            // shapes, whereas Unity uses the exact collider geometry at the given poses.
            direction = Vector3.zero; distance = 0;
            var a = colliderA.bounds; a.center += positionA - colliderA.transform.position;
            var b = colliderB.bounds; b.center += positionB - colliderB.transform.position;
            if (!PhysicsMath.Overlap(a, b, 0)) return false;
            distance = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                float up = b.max[axis] - a.min[axis], down = a.max[axis] - b.min[axis];
                float d = System.Math.Min(up, down);
                if (d >= distance) continue;
                distance = d; direction = Vector3.zero; direction[axis] = up < down ? 1 : -1;
            }
            return true;
        }

        // Solid colliders that block `self` (a collider set in one hierarchy): enabled, not triggers, outside `root`, not ignored.
        internal static List<Bounds> Blockers(Transform root, Collider[] self)
        {
            var list = new List<Bounds>();
            foreach (var c in Colliders(false))
                if (!c.transform.IsChildOf(root) && !System.Array.Exists(self, s => ignored.Contains((s, c)))) list.Add(c.bounds);
            return list;
        }

        // Falls non-kinematic bodies under gravity and settles them (at rest) on the first collider below; a wall stops
        // sideways motion. Rotation is not integrated: a body keeps the orientation it was given.
        internal static void Step(float dt)
        {
            if (dt <= 0) return;
            foreach (var body in Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None))
            {
                if (!body || body.isKinematic || body.Asleep()) continue;
                var self = System.Array.FindAll(body.GetComponentsInChildren<Collider>(), c => c.enabled && !c.isTrigger);
                // Gravity is added to every non-kinematic body with no check of useGravity, mass
                // or drag, whereas in Unity a body with useGravity off does not fall and drag
                // slows it.
                var v = body.linearVelocity + gravity * dt;
                var move = v * dt;
                if (self.Length > 0)
                {
                    var box = self[0].bounds;
                    foreach (var c in self) box.Encapsulate(c.bounds);
                    var blockers = Blockers(body.transform, self);
                    for (int axis = 0; axis < 3; axis++)
                    {
                        int order = axis == 2 ? 1 : axis == 1 ? 2 : 0;
                        float want = move[order], got = PhysicsMath.Sweep(box, order, want, blockers);
                        if (got != want)
                        {
                            v[order] = 0;
                            if (order == 1 && want < 0) { v = Vector3.zero; body.angularVelocity = Vector3.zero; body.Settle(); }
                        }
                        move[order] = got; box.center += PhysicsMath.Axis(order) * got;
                    }
                }
                body.transform.position += move;
                body.linearVelocity = v;
                body.MarkSettledPose();
            }
        }
    }

    internal static class PhysicsMath
    {
        const float Eps = 1e-4f;
        internal static Vector3 Axis(int i) { var v = Vector3.zero; v[i] = 1; return v; }
        internal static Bounds FromMinMax(Vector3 min, Vector3 max) { var b = new Bounds(); b.SetMinMax(min, max); return b; }
        internal static float Grow(float inflate, float scale) => inflate == 0 ? 0 : inflate / System.Math.Max(System.Math.Abs(scale), 1e-6f);

        internal static Bounds TransformBox(Transform t, Vector3 c, Vector3 s)
        {
            var first = t.TransformPoint(c - s * .5f);
            var b = new Bounds(first, Vector3.zero);
            for (int i = 1; i < 8; i++)
                b.Encapsulate(t.TransformPoint(c + new Vector3((i & 1) == 0 ? -s.x : s.x, (i & 2) == 0 ? -s.y : s.y, (i & 4) == 0 ? -s.z : s.z) * .5f));
            return b;
        }

        internal static Vector3 ClosestOnSegment(Vector3 a, Vector3 b, Vector3 p)
        {
            var ab = b - a; float len = ab.sqrMagnitude;
            if (len < 1e-12f) return a;
            return a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / len);
        }

        // Slab test in box space (half extents h around the origin); d need not be unit length.
        internal static bool RayBox(Vector3 o, Vector3 d, Vector3 h, out float t, out Vector3 normal)
        {
            t = 0; normal = Vector3.zero;
            if (System.Math.Abs(o.x) < h.x && System.Math.Abs(o.y) < h.y && System.Math.Abs(o.z) < h.z) return false;
            float near = float.NegativeInfinity, far = float.PositiveInfinity; int hitAxis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                if (System.Math.Abs(d[i]) < 1e-9f) { if (o[i] < -h[i] || o[i] > h[i]) return false; continue; }
                float t1 = (-h[i] - o[i]) / d[i], t2 = (h[i] - o[i]) / d[i];
                float s = -1;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1; }
                if (t1 > near) { near = t1; hitAxis = i; sign = s; }
                if (t2 < far) far = t2;
                if (near > far) return false;
            }
            if (hitAxis < 0 || near < 0) return false;
            t = near; normal = Axis(hitAxis) * sign;
            return true;
        }

        internal static bool RayCapsule(Vector3 o, Vector3 d, Vector3 a, Vector3 b, float r, out float t, out Vector3 normal)
        {
            t = float.PositiveInfinity; normal = Vector3.zero;
            if ((ClosestOnSegment(a, b, o) - o).sqrMagnitude <= r * r) return false;
            RaySphere(o, d, a, r, ref t); RaySphere(o, d, b, r, ref t);
            var ba = b - a; var oa = o - a;
            float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
            float A = baba - bard * bard;
            if (baba > 1e-12f && A > 1e-9f)
            {
                float B = baba * Vector3.Dot(oa, d) - baoa * bard, C = baba * Vector3.Dot(oa, oa) - baoa * baoa - r * r * baba;
                float disc = B * B - A * C;
                if (disc >= 0)
                {
                    float tc = (-B - Mathf.Sqrt(disc)) / A, y = baoa + tc * bard;
                    if (tc >= 0 && y > 0 && y < baba && tc < t) t = tc;
                }
            }
            if (float.IsPositiveInfinity(t)) return false;
            var p = o + d * t;
            normal = (p - ClosestOnSegment(a, b, p)).normalized;
            return true;
        }

        static void RaySphere(Vector3 o, Vector3 d, Vector3 c, float r, ref float best)
        {
            var oc = o - c; float B = Vector3.Dot(d, oc), disc = B * B - (Vector3.Dot(oc, oc) - r * r);
            if (disc < 0) return;
            float t = -B - Mathf.Sqrt(disc);
            if (t >= 0 && t < best) best = t;
        }

        static bool Overlap(Bounds a, Bounds b, int axis, float eps) => a.min[axis] < b.max[axis] - eps && b.min[axis] < a.max[axis] - eps;
        internal static bool Overlap(Bounds a, Bounds b, float eps) => Overlap(a, b, 0, eps) && Overlap(a, b, 1, eps) && Overlap(a, b, 2, eps);

        // How far `box` can move by `delta` along `axis` before touching a blocker it does not already overlap.
        internal static float Sweep(Bounds box, int axis, float delta, List<Bounds> blockers)
        {
            if (delta == 0) return 0;
            int o1 = (axis + 1) % 3, o2 = (axis + 2) % 3;
            foreach (var b in blockers)
            {
                if (Overlap(box, b, Eps) || !Overlap(box, b, o1, Eps) || !Overlap(box, b, o2, Eps)) continue;
                if (delta > 0) { float gap = b.min[axis] - box.max[axis]; if (gap > -Eps && gap < delta) delta = System.Math.Max(0, gap); }
                else { float gap = b.max[axis] - box.min[axis]; if (gap < Eps && gap > delta) delta = System.Math.Min(0, gap); }
            }
            return delta;
        }
    }
}
