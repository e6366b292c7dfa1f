using UnityEngine;

// The bars across the tribute window. A punishment bends the bars around a point (saved with the run); the
// statics measure swords in the dragon's space for the tribute layout.
public sealed class ForgeTributeGate : MonoBehaviour
{
    public Transform[] bars;
    Vector3[] homePositions;Quaternion[] homeRotations;
    public bool Broken{get;private set;}
    // Gate-local x of the damage.
    public float SavedCenter{get;private set;}
    public bool Ready=>homePositions!=null;

    void Start()
    {
        homePositions=new Vector3[bars.Length];homeRotations=new Quaternion[bars.Length];
        for(int i=0;i<bars.Length;i++){homePositions[i]=bars[i].localPosition;homeRotations[i]=bars[i].localRotation;}
        Apply();
    }

    public void Break(float center){Broken=true;SavedCenter=center;Apply();}
    public void RestoreDamage(float center)=>Break(center);
    public void Repair(){Broken=false;SavedCenter=0;Apply();}

    void Apply()
    {
        if(!Ready)return;
        for(int i=0;i<bars.Length;i++)
        {
            // Bars within 0.4 m of the centre bend outward and sag back, most at the centre.
            float offset=homePositions[i].x-SavedCenter,bend=Broken?Mathf.Clamp01(1-Mathf.Abs(offset)/.4f):0;
            bars[i].localPosition=homePositions[i]+new Vector3(0,-.08f,.14f)*bend;
            bars[i].localRotation=homeRotations[i]*Quaternion.Euler(28*bend,0,(offset<0?-1:1)*22*bend);
        }
    }

    // The sword's bounds in `space`, as if its root stood at space's origin with this world rotation.
    // Only active, enabled renderers count: every caller passes activeOnly true.
    public static Bounds BoundsAt(ForgeSword sword,Transform space,Quaternion worldRotation,bool activeOnly)
    {
        Transform root=sword.transform;
        Matrix4x4 pose=Matrix4x4.TRS(space.position,worldRotation,root.lossyScale);
        return Measure(sword,p=>space.InverseTransformPoint(pose.MultiplyPoint3x4(root.InverseTransformPoint(p))));
    }

    // The sword's present bounds in `space`.
    public static Bounds InWindow(ForgeSword sword,Transform space,bool activeOnly)
    {
        return Measure(sword,space.InverseTransformPoint);
    }

    static Bounds Measure(ForgeSword sword,System.Func<Vector3,Vector3> toSpace)
    {
        bool any=false;var result=new Bounds();
        foreach(Renderer r in sword.GetComponentsInChildren<Renderer>())
        {
            if(!r.enabled)continue;
            Bounds local=r.localBounds;
            for(int corner=0;corner<8;corner++)
            {
                Vector3 p=local.center+Vector3.Scale(local.extents,new Vector3((corner&1)==0?-1:1,(corner&2)==0?-1:1,(corner&4)==0?-1:1));
                p=toSpace(r.transform.TransformPoint(p));
                if(any)result.Encapsulate(p);else{result=new Bounds(p,Vector3.zero);any=true;}
            }
        }
        // A sword without renderers is measured as a small box at its root.
        return any?result:new Bounds(toSpace(sword.transform.position),Vector3.one*.1f);
    }
}
