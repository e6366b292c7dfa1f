// Stand-in for Unity's MeshFilter: holds the mesh a MeshRenderer draws (and measures).
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
