using System.Globalization;
using UnityEngine;

// The board beside the window: the day's required tribute and what has been offered so far, with a bar that
// fills toward the quota.
public sealed class ForgeTributeMeter : MonoBehaviour
{
    public ForgeRoom room;
    public TextMesh requiredText,offeredText;
    public Transform fill;
    double shownQuota=-1,shownDelivered=-1;int shownLanguage=-1;
    Vector3 fillScale,fillPosition;bool fillKnown;

    void Update()
    {
        if(room.StartScreenActive||room.quota==shownQuota&&room.delivered==shownDelivered&&ForgeLocalization.Version==shownLanguage)return;
        shownQuota=room.quota;shownDelivered=room.delivered;shownLanguage=ForgeLocalization.Version;
        requiredText.text=Text("meter.required","Required {0} G",shownQuota);
        offeredText.text=Text("meter.offered","Offered {0} G",shownDelivered);
        if(!fillKnown){fillScale=fill.localScale;fillPosition=fill.localPosition;fillKnown=true;}
        // The bar grows from its left end.
        float part=shownQuota>0?Mathf.Clamp01((float)(shownDelivered/shownQuota)):1;
        fill.localScale=new Vector3(fillScale.x*part,fillScale.y,fillScale.z);
        fill.localPosition=fillPosition-new Vector3(fillScale.x*(1-part)*.5f,0,0);
    }

    static string Text(string key,string fallback,double amount)=>string.Format(CultureInfo.InvariantCulture,ForgeLocalization.T(key,fallback),ForgeEnhancementBalance.Money(amount));
}
