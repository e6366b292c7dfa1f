// Stand-in for Unity's Camera: a perspective projection through the transform (fieldOfView is vertical, the
// aspect is Screen.width / Screen.height); used for view rays, nothing is rendered.
namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60;
        const float NearClipPlane = .3f;
        float Aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1;

        // Viewport x, y in 0..1 from the bottom left; the ray starts on the near plane.
        public Ray ViewportPointToRay(Vector3 position)
        {
            float tan = Mathf.Tan(fieldOfView * .5f * Mathf.Deg2Rad);
            var local = new Vector3((position.x * 2 - 1) * tan * Aspect, (position.y * 2 - 1) * tan, 1);
            var t = transform;
            return new Ray(t.position + t.rotation * (local * NearClipPlane), t.rotation * local);
        }
    }
}
