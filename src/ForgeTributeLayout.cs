using System.Collections.Generic;
using UnityEngine;

// Where an offered blade lies on the tribute tray, in dragon-local space: the first free spot in rows across
// the tray, front row and centre first, stacking in layers once the tray is full.
public static class ForgeTributeLayout
{
    // The tray in front of the dragon (the tribute window's counter top), in dragon-local metres.
    const float MinX=-1.1f,MaxX=1.1f,MinZ=-1.12f,MaxZ=.12f,Floor=.96f;
    const float Gap=.02f;

    public static Vector3 Place(Vector3 size,List<Bounds> occupied)
    {
        int columns=Mathf.Max(1,Mathf.FloorToInt((MaxX-MinX+Gap)/(size.x+Gap)));
        int rows=Mathf.Max(1,Mathf.FloorToInt((MaxZ-MinZ+Gap)/(size.z+Gap)));
        var xs=new List<float>();
        for(int c=0;c<columns;c++)xs.Add(columns==1?(MinX+MaxX)*.5f:MinX+size.x*.5f+c*(size.x+Gap)+(MaxX-MinX-columns*size.x-(columns-1)*Gap)*.5f);
        xs.Sort((a,b)=>Mathf.Abs(a).CompareTo(Mathf.Abs(b)));
        // A layer whose bottom clears the highest occupied bounds is free, so the loop always ends.
        for(int layer=0;;layer++)
        {
            float y=Floor+size.y*.5f+layer*(size.y+Gap);
            for(int r=0;r<rows;r++)
            {
                float z=rows==1?(MinZ+MaxZ)*.5f:MinZ+size.z*.5f+r*(size.z+Gap);
                foreach(float x in xs)
                {
                    var centre=new Vector3(x,y,z);
                    if(Free(new Bounds(centre,size+Vector3.one*Gap),occupied))return centre;
                }
            }
        }
    }

    static bool Free(Bounds candidate,List<Bounds> occupied)
    {
        foreach(var b in occupied)if(candidate.Intersects(b))return false;
        return true;
    }
}
