// Stand-in for Unity's Rigidbody: holds its values; position and rotation go straight to the transform.
// Physics.Step lets a non-kinematic body fall and come to rest on the first collider below it.
namespace UnityEngine
{
    public enum CollisionDetectionMode { ContinuousDynamic = 2 }

    public class Rigidbody : Component
    {
        bool kinematic, sleeping;
        Vector3 velocity, restPosition;
        public Vector3 position { get => transform.position; set { transform.position = value; sleeping = false; } }
        public Quaternion rotation { get => transform.rotation; set { transform.rotation = value; sleeping = false; } }
        public bool isKinematic { get => kinematic; set { kinematic = value; sleeping = false; } }
        public Vector3 linearVelocity { get => velocity; set { velocity = value; if (value != Vector3.zero) sleeping = false; } }
        public Vector3 angularVelocity { get; set; }
        public float maxAngularVelocity { get; set; } = 7;
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public void WakeUp() => sleeping = false;

        internal bool Asleep() { if (sleeping && transform.position != restPosition) sleeping = false; return sleeping; }
        internal void Settle() => sleeping = true;
        internal void MarkSettledPose() => restPosition = transform.position;
    }
}
