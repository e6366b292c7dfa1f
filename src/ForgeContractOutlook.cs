/*
 * Initialize hands the room to the ticket paper and the calendar and, only when a calendar exists,
 * adds a small TextMesh on its page. Update rewrites that text only when the round, the deadline,
 * the endless flag or the language version differ from what was last written.
 */
using System.Globalization;
using UnityEngine;

// The contract's outlook: hands the room to the calendar and the ticket paper, and writes under the calendar
// how many days the contract has left and when the merchant comes next.
public sealed class ForgeContractOutlook : MonoBehaviour
{
    ForgeRoom room;
    TextMesh line;
    /// <summary>
    /// These start at -1 so the first Update always writes.
    /// </summary>
    int shownRound=-1,shownDeadline=-1,shownLanguage=-1;bool shownEndless;

    public void Initialize(ForgeRoom owner)
    {
        room=owner;
        var tickets=FindFirstObjectByType<ForgeTicketPaper>();
        if(tickets)tickets.room=room;
        var calendar=FindFirstObjectByType<ForgeRoundCalendar>();
        if(!calendar)return;
        calendar.room=room;
        line=new GameObject("Contract outlook").AddComponent<TextMesh>();
        line.transform.SetParent(calendar.page?calendar.page:calendar.transform,false);
        line.transform.localPosition=new Vector3(0,-.32f,-.01f);
        line.anchor=TextAnchor.MiddleCenter;line.characterSize=.012f;line.fontSize=64;line.color=new Color(.25f,.16f,.1f);
    }

    void Update()
    {
        if(!line)return;
        ForgeCampaign run=room.Campaign;
        if(run.round==shownRound&&run.ContractDeadline==shownDeadline&&run.endless==shownEndless&&ForgeLocalization.Version==shownLanguage)return;
        shownRound=run.round;shownDeadline=run.ContractDeadline;shownEndless=run.endless;shownLanguage=ForgeLocalization.Version;
        line.text=Describe(run);
    }

    static string Describe(ForgeCampaign run)
    {
        // Deadline 10 on round 7 gives 3 days left; zero or less shows the last-day text.
        int left=run.ContractDeadline-run.round;
        string days=run.endless?Text("outlook.endless","Endless contract · day {0}",run.round)
            :left>0?Text("outlook.days_left","{0} days left in the contract",left)
            :Text("outlook.last_day","The contract's last day",0);
        // Scans forward from today to the first merchant round, so IsMerchantRound must hold for
        // some later round or this loop never ends.
        int next=run.round;while(!ForgeCampaign.IsMerchantRound(next))next++;
        string merchant=next==run.round?Text("outlook.merchant_today","The merchant visits today",0)
            :Text("outlook.merchant_in","The merchant comes in {0} days",next-run.round);
        return days+"\n"+merchant;
    }

    /// <summary>
    /// Texts without {0} ignore the argument, which is why the last-day text passes 0.
    /// </summary>
    static string Text(string key,string fallback,int arg)=>string.Format(CultureInfo.InvariantCulture,ForgeLocalization.T(key,fallback),arg);
}
