// Stand-in for Unity's MeshCollider: tested as the box of its mesh's bounds (the MeshFilter's mesh if none is set).
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        Mesh mesh;
        public Mesh sharedMesh
        {
            get { if (!mesh) { var f = GetComponent<MeshFilter>(); if (f) mesh = f.sharedMesh; } return mesh; }
            set => mesh = value;
        }
        internal override void LocalBox(out Vector3 c, out Vector3 s)
        {
            var m = sharedMesh;
            if (m) { c = m.bounds.center; s = m.bounds.size; } else { c = Vector3.zero; s = Vector3.zero; }
        }
    }
}
