using System.Collections;
using UnityEngine;

// The end of a lost contract: the dragon's armoured tail (ForgeDragonTailMesh) sweeps through the forge, and
// afterwards the player may walk the ruined forge freely.
public sealed class ForgeDragonTailDeath : MonoBehaviour
{
    public bool FreeMovement{get;private set;}
    Transform tail;

    public IEnumerator Sweep(ForgeRoom room)
    {
        FreeMovement=false;
        if(!tail)Build();
        tail.gameObject.SetActive(true);
        // The tail swings from one side of the window to the other in 1.3 s, hitting hardest mid-sweep.
        for(float t=0;t<1.3f;t+=Time.deltaTime)
        {
            float u=Mathf.SmoothStep(0,1,t/1.3f);
            tail.localRotation=Quaternion.Euler(0,Mathf.Lerp(-65,65,u),0);
            if(Mathf.Abs(u-.5f)<.05f)room.player.Punch(1.3f);
            yield return null;
        }
        tail.localRotation=Quaternion.Euler(0,65,0);
        yield return new WaitForSeconds(.8f);
        FreeMovement=true;
        room.player.enabled=true;room.player.Capture();
    }

    public void ResetTail()
    {
        StopAllCoroutines();FreeMovement=false;
        if(tail)tail.gameObject.SetActive(false);
    }

    void Build()
    {
        // The pivot sits at the window; the mesh's thick root (z -3.7) meets it and the tip reaches into the room.
        tail=new GameObject("Dragon tail").transform;
        tail.SetParent(transform,false);tail.localPosition=new Vector3(0,.7f,-.3f);
        var model=new GameObject("Dragon tail mesh");
        model.transform.SetParent(tail,false);
        model.transform.localPosition=new Vector3(0,0,-3.7f);model.transform.localRotation=Quaternion.Euler(0,180,0);
        model.AddComponent<MeshFilter>().sharedMesh=ForgeDragonTailMesh.Build();
        var materials=new Material[3];
        Color[] colors={new Color(.16f,.12f,.1f),new Color(.3f,.22f,.15f),new Color(.62f,.56f,.46f)};
        for(int i=0;i<3;i++){materials[i]=new Material(Shader.Find("Universal Render Pipeline/Lit"));materials[i].color=colors[i];}
        model.AddComponent<MeshRenderer>().sharedMaterials=materials;
    }
}
