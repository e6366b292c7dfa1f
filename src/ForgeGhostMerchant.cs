using System.Collections;
using UnityEngine;

// The ghost merchant on merchant days (3, 6, 9 …): it fades in while the campaign's merchant is open, shows one
// item per offer with its name, price and what is left, and fades out when the bell rings.
public sealed class ForgeGhostMerchant : MonoBehaviour
{
    const float FadeSeconds=1.2f;
    public ForgeRoom room;
    public Transform figure;
    public ForgeMerchantItem[] items;
    public ForgeMerchantItem[] Items=>items;
    public float Presence{get;private set;}
    public bool Ready=>Presence>=1&&Open;
    Vector3 figureScale;
    int departedRound=-1,observedRound=-1;

    bool Open=>room.Campaign.MerchantOpen&&departedRound!=room.Campaign.round;

    void Awake()
    {
        figureScale=figure.localScale;
        foreach(var item in items)item.merchant=this;
        Show();
    }

    void Update()
    {
        float target=Open?1:0;
        if(Presence==target)return;
        Presence=Mathf.MoveTowards(Presence,target,Time.deltaTime/FadeSeconds);
        if(Presence>=1)Arrived();
        Show();
    }

    public ForgeMerchantOffer OfferAt(int index)
    {
        var offers=room.Campaign.merchantOffers;
        return index>=0&&index<offers.Length?offers[index]:null;
    }

    public IEnumerator Depart()
    {
        departedRound=room.Campaign.round;
        while(Presence>0)yield return null;
    }

    public void Sold(int index){items[index].Refresh();}

    public void InstantPurchaseFX(int index){StartCoroutine(items[index].Pulse());}

    // After a restored save: the merchant is simply there (or not), with the saved stock.
    public void RestoreTrading()
    {
        departedRound=-1;Presence=Open?1:0;
        if(Presence>=1)Arrived();
        Show();
    }

    public void ResetVisit()
    {
        StopAllCoroutines();departedRound=observedRound=-1;Presence=0;Show();
    }

    void Arrived()
    {
        if(observedRound==room.Campaign.round)return;
        observedRound=room.Campaign.round;
        ForgeCodex.ObserveMerchant(room.Campaign);
    }

    void Show()
    {
        figure.gameObject.SetActive(Presence>0);
        figure.localScale=figureScale*Mathf.Lerp(.6f,1,Presence);
        // Items are only out (and targetable) while the merchant is fully present.
        for(int i=0;i<items.Length;i++)
        {
            items[i].gameObject.SetActive(Presence>=1&&OfferAt(i)!=null);
            items[i].Refresh();
        }
    }
}
