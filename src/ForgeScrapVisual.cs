/*
 * Swaps a sword's look for a static broken-steel model. Warm lazily builds three materials and one
 * fragment mesh into static fields that every instance shares. Prepare creates a hidden child that
 * uses them, with a trigger box the size of the mesh. Build hides the sword's own renderers,
 * evolution model and particles and shows that child, and RemovePieces hides it again. ScrapMesh
 * builds beveled plates into three submeshes whose order matches the material array.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class ForgeScrapVisual : MonoBehaviour
{
    private GameObject pieces;
    /// <summary>
    /// These are shared by every instance and created at most once, when Warm finds them missing.
    /// </summary>
    private static Material metal, edge, grip;
    private static Mesh fragment;

    public void Prepare()
    {
        // Repeated calls reuse the existing child, so each component owns at most one.
        if (pieces) return;
        Warm();
        pieces = new GameObject("Broken steel receipt");
        pieces.transform.SetParent(transform, false);
        pieces.AddComponent<MeshFilter>().sharedMesh = fragment;
        pieces.AddComponent<MeshRenderer>().sharedMaterials = new[] { metal, edge, grip };
        BoxCollider trigger = pieces.AddComponent<BoxCollider>();
        trigger.center = fragment.bounds.center; trigger.size = fragment.bounds.size; trigger.isTrigger = true;
        pieces.SetActive(false);
        // A collider child now exists, so a ForgeSword on this object, if there is one, is told to
        // refresh its pickup colliders.
        GetComponent<ForgeSword>()?.RefreshPickupColliders();
    }

    public void Build(ForgeSword sword)
    {
        ForgeSwordVisual original = sword.GetComponent<ForgeSwordVisual>();
        if (original) original.enabled = false;
        if (sword.Evolution)
        {
            sword.Evolution.enabled = false;
            if (sword.Evolution.Current) sword.Evolution.Current.SetActive(false);
        }
        foreach (Renderer r in sword.GetComponentsInChildren<Renderer>()) r.enabled = false;
        foreach (ParticleSystem p in sword.GetComponentsInChildren<ParticleSystem>()) p.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
        Prepare();
        // The loop above disabled every child renderer, including this one if Prepare had already
        // run, so it is turned back on here.
        pieces.GetComponent<Renderer>().enabled = true;
        pieces.SetActive(true);
    }

    public static void Warm()
    {
        // Only metal and fragment are tested; edge and grip are always built in the same call.
        if (metal && fragment) return;
        metal = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Salvage / oxidized steel" };
        metal.SetColor("_BaseColor", new Color(.19f, .21f, .22f)); metal.SetFloat("_Metallic", .76f); metal.SetFloat("_Smoothness", .24f);
        // Edge and grip start as copies of the steel material and then override some of its
        // properties.
        edge = new Material(metal) { name = "Salvage / newly fractured bevel" };
        edge.SetColor("_BaseColor", new Color(.48f, .49f, .46f)); edge.SetFloat("_Smoothness", .36f);
        grip = new Material(metal) { name = "Salvage / worn leather and oxide" };
        grip.SetColor("_BaseColor", new Color(.16f, .075f, .032f)); grip.SetFloat("_Metallic", .05f); grip.SetFloat("_Smoothness", .15f);
        ScrapMesh m = new ScrapMesh();
        // Plate takes an outline, an offset, a rotation in degrees about Z, a thickness and a face
        // submesh: 0 is steel and 2 is grip.
        m.Plate(new[] { new Vector2(-.065f, -.06f), new Vector2(.068f, -.06f), new Vector2(.065f, .22f), new Vector2(.018f, .185f), new Vector2(-.01f, .24f), new Vector2(-.064f, .2f) }, new Vector3(-.085f, 0, -.010f), -12, .045f, 0);
        m.Plate(new[] { new Vector2(-.058f, -.13f), new Vector2(-.013f, -.10f), new Vector2(.012f, -.155f), new Vector2(.056f, -.12f), new Vector2(.043f, .17f), new Vector2(0, .26f), new Vector2(-.046f, .17f) }, new Vector3(.130f, .140f, .004f), 24, .035f, 0);
        m.Plate(new[] { new Vector2(-.18f, -.04f), new Vector2(-.14f, -.058f), new Vector2(.015f, -.015f), new Vector2(.15f, -.035f), new Vector2(.17f, -.010f), new Vector2(.014f, .027f), new Vector2(-.15f, .005f) }, new Vector3(-.085f, -.073f, .002f), -12, .055f, 0);
        m.Plate(new[] { new Vector2(-.035f, -.15f), new Vector2(.025f, -.15f), new Vector2(.037f, .035f), new Vector2(-.04f, .035f) }, new Vector3(-.110f, -.140f, -.004f), -12, .063f, 2);
        // Six thin strips, each shifted by .004 in x and .025 in y, form the wrapped grip.
        for (int i = 0; i < 6; i++) m.Plate(new[] { new Vector2(-.035f, -.007f), new Vector2(.035f, -.004f), new Vector2(.035f, .008f), new Vector2(-.035f, .003f) }, new Vector3(-.125f + i * .004f, -.260f + i * .025f, -.043f), -12, .009f, 2);
        m.Plate(new[] { new Vector2(-.048f, -.025f), new Vector2(-.028f, -.043f), new Vector2(.031f, -.040f), new Vector2(.043f, -.014f), new Vector2(.029f, .018f), new Vector2(-.029f, .021f) }, new Vector3(-.144f, -.322f, -.008f), -12, .070f, 0);
        m.Plate(new[] { new Vector2(-.080f, -.017f), new Vector2(.035f, -.030f), new Vector2(.065f, .002f), new Vector2(-.016f, .027f) }, new Vector3(.190f, -.110f, .018f), -38, .020f, 0);
        fragment = m.Finish();
    }

    public void RemovePieces() { if (pieces) pieces.SetActive(false); }

    private sealed class ScrapMesh
    {
        private readonly List<Vector3> vertices = new List<Vector3>();
        /// <summary>
        /// One index list per submesh: 0 steel, 1 fractured bevel, 2 grip.
        /// </summary>
        private readonly List<int>[] triangles = { new List<int>(), new List<int>(), new List<int>() };

        private void Tri(Vector3 a, Vector3 b, Vector3 c, int surface)
        {
            // Each triangle gets its own three vertices, so RecalculateNormals produces flat,
            // faceted shading.
            int start = vertices.Count;
            vertices.Add(a); vertices.Add(b); vertices.Add(c);
            triangles[surface].Add(start); triangles[surface].Add(start + 1); triangles[surface].Add(start + 2);
        }

        public void Plate(Vector2[] outline, Vector3 offset, float angle, float depth, int surface)
        {
            Quaternion turn = Quaternion.Euler(0, 0, angle);
            Vector2 centre = Vector2.zero;
            foreach (Vector2 point in outline) centre += point;
            // The centre is the average of the outline points. Fanning from it covers the shape
            // correctly only when every edge can be seen from that point.
            centre /= outline.Length;
            // Bevel triangles go to the edge submesh, except on grip plates, which keep their
            // bevel in the grip submesh.
            int side = surface == 2 ? 2 : 1;
            for (int i = 0; i < outline.Length; i++)
            {
                Vector2 from = outline[i], to = outline[(i + 1) % outline.Length];
                // The faces are inset 12% toward the centre while the rim stays at z 0, and this
                // step between them forms the bevel.
                Vector2 innerFrom = Vector2.Lerp(from, centre, .12f), innerTo = Vector2.Lerp(to, centre, .12f);
                Vector3 rimFrom = offset + turn * new Vector3(from.x, from.y, 0);
                Vector3 rimTo = offset + turn * new Vector3(to.x, to.y, 0);
                Vector3 faceFrom = offset + turn * new Vector3(innerFrom.x, innerFrom.y, -depth / 2);
                Vector3 faceTo = offset + turn * new Vector3(innerTo.x, innerTo.y, -depth / 2);
                Vector3 middle = offset + turn * new Vector3(centre.x, centre.y, -depth / 2);
                Tri(middle, faceTo, faceFrom, surface);
                Tri(faceFrom, faceTo, rimTo, side);
                Tri(faceFrom, rimTo, rimFrom, side);
                // The turn only rotates about Z, so this unrotated offset still runs along the
                // plate's normal and moves the -depth/2 face to +depth/2.
                Vector3 back = Vector3.forward * depth;
                // The vertex order is reversed compared with the front face, so the back faces
                // outward.
                Tri(middle + back, faceFrom + back, faceTo + back, surface);
                Tri(faceFrom + back, rimFrom, rimTo, side);
                Tri(faceFrom + back, rimTo, faceTo + back, side);
            }
        }

        public Mesh Finish()
        {
            Mesh mesh = new Mesh { name = "Broken sword / beveled salvage" };
            mesh.SetVertices(vertices);
            // Planar UVs come from x and y shifted by .5.
            mesh.SetUVs(0, vertices.ConvertAll(p => new Vector2(p.x + .5f, p.y + .5f)));
            mesh.subMeshCount = 3;
            for (int i = 0; i < 3; i++) mesh.SetTriangles(triangles[i], i);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
