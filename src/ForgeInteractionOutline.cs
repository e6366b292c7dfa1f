using System.Collections.Generic;
using UnityEngine;

// Highlights the focused object: its renderers glow with a warm emission through property blocks,
// which are put back when the focus moves on.
public sealed class ForgeInteractionOutline : MonoBehaviour
{
    private const string Emission="_EmissionColor";
    private static readonly Color Glow=new Color(.55f,.42f,.2f);
    private readonly List<Renderer> lit=new List<Renderer>();
    private readonly List<Color> previous=new List<Color>();
    private MaterialPropertyBlock block;
    private Transform current;

    // Called every frame; nothing happens while the target stays the same.
    public void Select(Transform target)
    {
        if(target==current&&(target!=null||lit.Count==0))return;
        Restore();current=target;
        if(!target)return;
        if(block==null)block=new MaterialPropertyBlock();
        foreach(var renderer in target.GetComponentsInChildren<MeshRenderer>())
        {
            if(!renderer.enabled||renderer.GetComponent<TextMesh>())continue;
            renderer.GetPropertyBlock(block);
            previous.Add(block.GetColor(Emission));lit.Add(renderer);
            block.SetColor(Emission,Glow);renderer.SetPropertyBlock(block);
        }
    }

    private void Restore()
    {
        for(int index=0;index<lit.Count;index++)
        {
            var renderer=lit[index];if(!renderer)continue;
            renderer.GetPropertyBlock(block);block.SetColor(Emission,previous[index]);renderer.SetPropertyBlock(block);
        }
        lit.Clear();previous.Clear();
    }

    private void OnDisable(){Restore();current=null;}
}
