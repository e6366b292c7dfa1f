using UnityEngine;

// A relic slot: one of the vending machine's offers (shop) or a place on the relic shelf (desk).
// The room fills it; the slot shows the relic's name and animates its reveal and proc pulse.
public sealed class ForgeItemSlot : MonoBehaviour
{
    public int index;
    public bool shop;
    public GameObject itemVisual;
    public TextMesh caption;
    public TextMesh label;
    private const float RevealSeconds=.35f;
    private Vector3 visualScale;
    private float revealAt=-1,pulse;
    private bool animating,measured;

    public void SetRelic(ForgeItemDefinition definition)
    {
        if(label)label.text=definition!=null?definition.LocalizedName:"";
    }

    // The item stays hidden for delay seconds, then grows in with a slight overshoot.
    public void Reveal(float delay)
    {
        Measure();revealAt=Time.time+delay;animating=true;
        if(itemVisual)itemVisual.transform.localScale=Vector3.zero;
    }

    public void Pulse(){Measure();pulse=1;animating=true;}

    // The model's authored scale is read before the first animation changes it.
    private void Measure()
    {
        if(measured||!itemVisual)return;
        visualScale=itemVisual.transform.localScale;measured=true;
    }

    private void Update()
    {
        if(!animating)return;
        float scale=1;
        if(revealAt>=0)
        {
            float t=(Time.time-revealAt)/RevealSeconds;
            if(t>=1)revealAt=-1;else scale=t<=0?0:Mathf.SmoothStep(0,1,t)*(1+.2f*Mathf.Sin(t*Mathf.PI));
        }
        if(pulse>0){scale*=1+.3f*pulse;pulse=Mathf.MoveTowards(pulse,0,Time.deltaTime*2.5f);}
        if(measured)itemVisual.transform.localScale=visualScale*scale;
        animating=revealAt>=0||pulse>0;
    }
}
