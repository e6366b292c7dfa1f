using System;
using System.Collections;
using System.Globalization;
using UnityEngine;

// The wallet in the corner: gold and sword credits. A settlement's payout counts up into the wallet through
// ForgeCampaign.CreditSettlement, with the gold and the sword credits it brought.
public sealed class ForgeWalletHUD : MonoBehaviour
{
    const float CountSeconds=.8f,GainSeconds=2.5f;
    ForgeRoom room;
    double shown,paid;
    int creditGain;
    bool paying;
    float gainUntil;
    GUIStyle walletStyle,creditStyle,gainStyle;Font styledFont;

    public void Initialize(ForgeRoom owner){room=owner;ResetDisplay();}

    public void ResetDisplay()
    {
        shown=room.Campaign.wallet;paid=0;creditGain=0;gainUntil=0;
    }

    void Update()
    {
        // Outside a payout the wallet follows purchases at once.
        if(!paying&&room)shown=room.Campaign.wallet;
    }

    public IEnumerator PaySettlement(ForgeCampaign campaign,int swordCreditGain)
    {
        paying=true;paid=0;creditGain=swordCreditGain;shown=campaign.wallet;
        double total=campaign.pendingTribute+campaign.pendingInterest;
        // The tribute is counted in first, then the interest, over about 0.8 s.
        while(campaign.PayoutPending)
        {
            double step=Math.Max(1,Math.Ceiling(total*Mathf.Max(Time.unscaledDeltaTime,1/60f)/CountSeconds));
            paid+=campaign.CreditSettlement(step,campaign.pendingTribute<=0);
            shown=campaign.wallet;
            yield return null;
        }
        paying=false;gainUntil=Time.unscaledTime+GainSeconds;
        yield return new WaitForSeconds(.3f);
    }

    public void Draw()
    {
        float s=Mathf.Min(Screen.width/1920f,Screen.height/1080f);
        if(walletStyle==null||styledFont!=room.interfaceFont||walletStyle.fontSize!=Mathf.RoundToInt(30*s))
        {
            styledFont=room.interfaceFont;
            walletStyle=new GUIStyle(GUI.skin.label){font=styledFont,fontSize=Mathf.RoundToInt(30*s),alignment=TextAnchor.MiddleRight};
            walletStyle.normal.textColor=new Color(.96f,.86f,.58f);
            creditStyle=new GUIStyle(walletStyle){fontSize=Mathf.RoundToInt(24*s)};
            creditStyle.normal.textColor=new Color(.9f,.86f,.76f);
            gainStyle=new GUIStyle(creditStyle);
            gainStyle.normal.textColor=new Color(.62f,.92f,.55f);
        }
        // While the opening shows its Skip badge, the wallet sits below it.
        var box=new Rect(Screen.width-384*s,(room.TutorialActive&&room.OpeningTutorial.CanSkip?140:22)*s,360*s,92*s);
        Color color=GUI.color;GUI.color=new Color(.04f,.03f,.02f,.78f);GUI.DrawTexture(box,Texture2D.whiteTexture);GUI.color=color;
        GUI.Label(new Rect(box.x,box.y+6*s,box.width-18*s,40*s),ForgeEnhancementBalance.Money(shown)+" G",walletStyle);
        GUI.Label(new Rect(box.x,box.y+48*s,box.width-18*s,36*s),string.Format(CultureInfo.InvariantCulture,ForgeLocalization.T("wallet.credits","Sword credits: {0}"),room.Campaign.swordCredits),creditStyle);
        if(!paying&&Time.unscaledTime>=gainUntil)return;
        GUI.Label(new Rect(box.x,box.yMax+4*s,box.width-18*s,34*s),"+"+ForgeEnhancementBalance.Money(paid)+" G",gainStyle);
        if(creditGain>0)GUI.Label(new Rect(box.x,box.yMax+40*s,box.width-18*s,34*s),ForgeLocalization.F("ui.sword_credit_gain",creditGain),gainStyle);
    }
}
