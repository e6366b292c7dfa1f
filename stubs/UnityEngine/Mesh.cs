// Stand-in for Unity's Mesh: keeps only its vertices and their bounds (uvs, triangles and normals are not kept; nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0];
        public Bounds bounds { get; private set; }
        public int subMeshCount { get; set; } = 1;
        public void SetVertices(List<Vector3> inVertices) => verts = inVertices.ToArray();
        public void SetUVs(int channel, List<Vector2> inUVs) { }
        public void SetTriangles(List<int> inTriangles, int submesh) { }
        public void RecalculateNormals() { }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }

        static Mesh cube;
        // The shared unit cube of CreatePrimitive(PrimitiveType.Cube).
        internal static Mesh Cube => cube ? cube : cube = new Mesh { name = "Cube", bounds = new Bounds(Vector3.zero, Vector3.one) };
    }
}
