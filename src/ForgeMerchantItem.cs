using System.Collections;
using System.Globalization;
using UnityEngine;

// One item on the merchant's stall: the offer at `index` of the campaign's merchant offers, its model (what the
// room outlines) and a label with the name, price and stock.
public sealed class ForgeMerchantItem : MonoBehaviour
{
    public int index;
    public Transform model;
    public TextMesh label;
    [System.NonSerialized] public ForgeGhostMerchant merchant;
    public ForgeMerchantOffer Offer=>merchant?merchant.OfferAt(index):null;

    public void Refresh()
    {
        ForgeMerchantOffer offer=Offer;
        if(offer==null)return;
        model.gameObject.SetActive(!offer.sold);
        label.text=offer.sold?ForgeLocalization.T("merchant.sold_out","Sold out")
            :offer.Name+"\n"+ForgeEnhancementBalance.Money(offer.price)+" G  ·  "+string.Format(CultureInfo.InvariantCulture,ForgeLocalization.T("merchant.left","{0} left"),offer.Remaining);
    }

    // The flash of an instant purchase (delivery, oblivion): a sphere swells over the item and vanishes in 0.35 s.
    public IEnumerator Pulse()
    {
        var flash=GameObject.CreatePrimitive(PrimitiveType.Sphere);
        flash.name="Merchant purchase flash";Destroy(flash.GetComponent<Collider>());
        flash.transform.position=model.position;
        for(float t=0;t<.35f;t+=Time.deltaTime){flash.transform.localScale=Vector3.one*(.6f*Mathf.Sin(t/.35f*Mathf.PI));yield return null;}
        Destroy(flash);
    }
}
