/*
 * Shows up to three warning marks by setting a _Cross shader value on each face renderer from the
 * campaign's missed tributes. It snaps to the new state outside play mode and animates during
 * play.
 */
using UnityEngine;

[ExecuteAlways,DisallowMultipleComponent]
public sealed class ForgeDragonWarningMarks:MonoBehaviour
{
    public ForgeRoom room;
    public Renderer[] faces=new Renderer[3];
    static readonly int Cross=Shader.PropertyToID("_Cross");
    MaterialPropertyBlock properties;readonly float[] progress=new float[3];int shown=-1;bool moving;
    /// <summary>
    /// Clamped to 0..3, and 0 when there is no room.
    /// </summary>
    public int WarningCount=>room?Mathf.Clamp(room.Campaign.missedTributes,0,3):0;
    void OnEnable(){Synchronize(false);}
    void Update()
    {
        if(shown!=WarningCount)Synchronize(Application.isPlaying);
        // moving stays set only while at least one mark is still short of its target.
        if(!moving)return;moving=false;
        for(int i=0;i<3;i++)
        {
            float target=i<shown?1:0;
            // A full change from 0 to 1 takes .65 seconds.
            progress[i]=Mathf.MoveTowards(progress[i],target,Time.deltaTime/.65f);
            moving|=progress[i]!=target;Apply(i);
        }
    }
    public void Synchronize(bool animate)
    {
        shown=WarningCount;moving=animate;
        if(animate)return;for(int i=0;i<3;i++){progress[i]=i<shown?1:0;Apply(i);}
    }
    void Apply(int index)
    {
        if(faces==null||index>=faces.Length||!faces[index])return;
        // A per-renderer property block changes the value without creating new materials.
        properties??=new MaterialPropertyBlock();faces[index].GetPropertyBlock(properties);
        properties.SetFloat(Cross,progress[index]);faces[index].SetPropertyBlock(properties);
    }
}
