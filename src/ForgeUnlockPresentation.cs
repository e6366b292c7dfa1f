using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// Short notices at the top of the screen: relic bonuses and earned achievements (Bonus), the day's sword
// supply (Supply) and new swords in the codex (ForgeCodex.Discovered). Up to three show at once, 3.5 s each.
public sealed class ForgeUnlockPresentation : MonoBehaviour
{
    sealed class Notice { public string text; public float until=-1; }
    const float Seconds=3.5f;
    const int Visible=3;
    ForgeRoom room;
    readonly List<Notice> notices=new List<Notice>();
    GUIStyle style;Font styledFont;

    public void Initialize(ForgeRoom owner)
    {
        room=owner;
        ForgeCodex.Discovered+=Discovered;
    }

    void OnDestroy(){ForgeCodex.Discovered-=Discovered;}

    public void Bonus(string id,string key,params object[] args)
    {
        string text=args.Length>0?ForgeLocalization.F(key,args):ForgeLocalization.T(key);
        // An item id puts the item's name before the notice.
        ForgeItemDefinition item=ForgeEconomy.Item(id);
        Add(item!=null?item.LocalizedName+" · "+text:text);
    }

    public void Supply(ForgeCampaign campaign)
    {
        string text=Format("supply.today","Today's supply: {0} swords",campaign.SwordSupply);
        if(campaign.supplyBonus>0)text+="  ·  "+Format("supply.bonus","{0} of them extra",campaign.supplyBonus);
        // supplyAllGrade raises every sword; supplyGrade only the first, when it is higher.
        if(campaign.supplyAllGrade>0)text+="  ·  "+Format("supply.all_grade","all arrive at +{0}",campaign.supplyAllGrade);
        if(campaign.supplyGrade>campaign.supplyAllGrade)text+="  ·  "+Format("supply.grade","the first arrives at +{0}",campaign.supplyGrade);
        Add(text);
    }

    public void Clear(){notices.Clear();}

    void Discovered(ForgeCodexEntry entry)
    {
        Add(Format("codex.new_sword","New in the codex: {0}",ForgeLocalization.T("sword."+entry.id+".name",entry.name)));
    }

    void Add(string text){notices.Add(new Notice{text=text});}

    void OnGUI()
    {
        if(Event.current.type!=EventType.Repaint||!room||ForgeLanguageMenu.IsOpen||room.StartScreenActive||room.TutorialActive)return;
        notices.RemoveAll(n=>n.until>=0&&Time.unscaledTime>=n.until);
        float s=Mathf.Min(Screen.width/1920f,Screen.height/1080f);
        if(style==null||styledFont!=room.interfaceFont||style.fontSize!=Mathf.RoundToInt(26*s))
        {
            styledFont=room.interfaceFont;
            style=new GUIStyle(GUI.skin.label){font=styledFont,fontSize=Mathf.RoundToInt(26*s),alignment=TextAnchor.MiddleCenter};
            style.normal.textColor=new Color(.96f,.9f,.72f);
        }
        // Below the room's own notice line (12% down); a notice's time starts when it first shows.
        for(int i=0;i<notices.Count&&i<Visible;i++)
        {
            if(notices[i].until<0)notices[i].until=Time.unscaledTime+Seconds;
            var box=new Rect(Screen.width*.5f-460*s,Screen.height*.19f+i*54*s,920*s,48*s);
            Color color=GUI.color;GUI.color=new Color(.05f,.04f,.03f,.85f);GUI.DrawTexture(box,Texture2D.whiteTexture);GUI.color=color;
            GUI.Label(box,notices[i].text,style);
        }
    }

    static string Format(string key,string fallback,object arg)=>string.Format(CultureInfo.InvariantCulture,ForgeLocalization.T(key,fallback),arg);
}
