/*
 * Builds a tail mesh from three submeshes: a tapering tube, overlapping armour plates in rings
 * over it, and spines along its top. Radius and Center turn a position u, 0 at the root and 1 at
 * the tip, into the tube's size and curving centre line, so every part follows the same curve.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ForgeDragonTailMesh
{
    public static Mesh Build()
    {
        var vertices=new List<Vector3>();var uvs=new List<Vector2>();
        // Index 0 holds the tube, 1 the plates and 2 the spines, and each list becomes the submesh
        // with the same number.
        var submeshes=new List<List<int>>{new List<int>(),new List<int>(),new List<int>()};
        const int rings=44,sectors=14;
        for(int ring=0;ring<=rings;ring++)
        {
            float u=ring/(float)rings,radius=Radius(u);Vector3 c=Center(u);
            // The last vertex of each ring repeats the first, so the U coordinate can reach 1 at
            // the seam instead of wrapping back to 0.
            for(int sector=0;sector<=sectors;sector++)
            {
                float a=sector*Mathf.PI*2f/sectors;
                vertices.Add(c+new Vector3(Mathf.Cos(a)*radius,Mathf.Sin(a)*radius*.78f,0));
                // V runs up to 5 along the length, so the texture repeats five times from root to
                // tip.
                uvs.Add(new Vector2(sector/(float)sectors,u*5));
            }
        }
        for(int ring=0;ring<rings;ring++)for(int sector=0;sector<sectors;sector++)
        {
            int first=ring*(sectors+1)+sector;int second=first+sectors+1;
            submeshes[0].AddRange(new[]{first,first+1,second,first+1,second+1,second});
        }
        for(int plate=0;plate<25;plate++)
        {
            // Plate rings run from u=.025 to .913 (.025+24*.037), and odd rings turn by half a
            // step so their nine plates fall between those of the ring before.
            float u=.025f+plate*.037f,radius=Radius(u),stagger=(plate%2)*.5f;
            for(int step=0;step<9;step++)
            {
                float a=(step+stagger)*Mathf.PI*2f/9f;
                Vector3 outward=new Vector3(Mathf.Cos(a),Mathf.Sin(a)*.78f,0).normalized;
                Vector3 tangent=new Vector3(-Mathf.Sin(a),Mathf.Cos(a),0);
                Vector3 c=Center(u)+new Vector3(Mathf.Cos(a)*radius,Mathf.Sin(a)*radius*.78f,0);
                float half=radius*.34f,depth=Mathf.Lerp(.24f,.09f,u);
                int first=vertices.Count;
                vertices.AddRange(new[]
                {
                    c-tangent*half-Vector3.forward*depth*.6f,
                    c+tangent*half-Vector3.forward*depth*.6f,
                    c+tangent*half*.8f+Vector3.forward*depth*.35f,
                    c+Vector3.forward*depth,
                    c-tangent*half*.8f+Vector3.forward*depth*.35f,
                    c+outward*radius*.1f
                });
                for(int vertex=0;vertex<6;vertex++)uvs.Add(new Vector2(vertex%2,vertex/5f));
                // Fans five triangles from the raised sixth vertex to each edge of the pentagon.
                for(int edge=0;edge<5;edge++)submeshes[1].AddRange(new[]{first+5,first+edge,first+(edge+1)%5});
            }
            // Spines go only on the even rings 0 to 22, which makes twelve in all.
            if(plate%2==0&&plate<23)
            {
                Vector3 c=Center(u)+Vector3.up*radius*.74f;int first=vertices.Count;float width=radius*.24f,height=radius*.63f;
                vertices.AddRange(new[]
                {
                    c+new Vector3(-width,0,-.15f),c+new Vector3(width,0,-.15f),
                    c+new Vector3(width,0,.19f),c+new Vector3(-width,0,.19f),
                    c+new Vector3(0,height,.32f)
                });
                for(int vertex=0;vertex<5;vertex++)uvs.Add(new Vector2(vertex%2,vertex/4f));
                // Four side faces meet at the peak vertex, and the base quad is left open.
                submeshes[2].AddRange(new[]{first,first+4,first+1,first+1,first+4,first+2,first+2,first+4,first+3,first+3,first+4,first});
            }
        }
        var mesh=new Mesh{name="Collector / sweeping armoured tail"};
        mesh.SetVertices(vertices);mesh.SetUVs(0,uvs);mesh.subMeshCount=3;
        for(int part=0;part<3;part++)mesh.SetTriangles(submeshes[part],part);
        mesh.RecalculateNormals();mesh.RecalculateBounds();return mesh;
    }
    static float Radius(float u)
    {
        // Tapers from .765 at u=0 down to .055 at u=1.
        return .055f+.71f*Mathf.Pow(1f-u,.72f);
    }
    static Vector3 Center(float u)
    {
        float angle=u*Mathf.PI;
        return new Vector3(Mathf.Sin(angle)*.55f,Mathf.Sin(u*Mathf.PI*1.5f)*.12f,-3.7f+u*8.5f);
    }
}
