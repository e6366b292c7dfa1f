/*
 * Turns each resolved strike into screen feedback: a flash, a player kick, proc notices on a HUD,
 * and a coroutine that reveals the strike's procs one at a time with growing intensity. Initialize
 * must run first, because it subscribes Strike to room.StrikeResolved and creates the HUD.
 * OnDestroy later unsubscribes. A new strike or a deferred proc stops any tally still running, so
 * only one reveal sequence is active at a time. Update decays the flash, and OnGUI draws it as a
 * full-screen tint.
 */
using System.Collections;
using UnityEngine;

// State-driven reward presentation. Visual/UI only; execution remains in ForgeEconomy.
public sealed class ForgeRewardPresentation : MonoBehaviour {
    /// <summary>
    /// tally holds the running Tally coroutine so a later event can cancel it. flash is the overlay
    /// alpha shared by Strike, Tally, Update and OnGUI.
    /// </summary>
    ForgeRoom room; Coroutine tally; ForgeRelicProcHUD hud; float flash;
    float shake;
    float feverAnnouncement;
    Color flashColor = new Color(1f,.72f,.29f);
    public int PresentedProcs {get;private set;}
    public void Initialize(ForgeRoom source){
        room=source;room.StrikeResolved+=Strike;
        hud=gameObject.AddComponent<ForgeRelicProcHUD>();hud.Initialize(room);
    }
    public void FeverStarted(){room.GetComponent<ForgeFeverPresentation>().Begin();}
    /// <summary>
    /// Pulses each non-null desk slot whose relic id equals the proc's item, or its secondaryItem
    /// when that is set.
    /// </summary>
    public void RelicNotice(ForgeProc proc){
        if(proc==null)return;if(hud)hud.Enqueue(proc);
        foreach(var slot in room.deskSlots)if(slot&&(room.Campaign.relics[slot.index]?.id==proc.item||(!string.IsNullOrEmpty(proc.secondaryItem)&&room.Campaign.relics[slot.index]?.id==proc.secondaryItem)))slot.Pulse();
    }
    public void DeferredProc(ForgeProc proc){
        // Stops a running strike tally before the deferred proc reaches the anvil display, so the
        // two sequences do not interleave.
        if(tally!=null){StopCoroutine(tally);tally=null;}
        if(hud)hud.Enqueue(proc);
        if(room.anvilDisplay)room.anvilDisplay.ShowDeferredProc(proc);
        foreach(var slot in room.deskSlots)if(slot&&room.Campaign.relics[slot.index]?.id==proc.item)slot.Pulse();
    }
    void Strike(ForgeStrikeResult result){
        if(tally!=null){StopCoroutine(tally);}tally=null;
        if(result.procs!=null)foreach(var p in result.procs)if(!string.IsNullOrEmpty(p.item))hud.Enqueue(p);
        // On the start screen a plain Success also counts as great.
        var great=result.outcome==ForgeOutcome.GreatSuccess||(room.StartScreenActive&&result.outcome==ForgeOutcome.Success);
        // Mathf.Max only ever raises flash, so a weak event never dims a brighter one. A great
        // strike gives 0.22, a destroyed one 0.065, and anything else 0. At a decay of 2.6 per
        // second, 0.22 fades out in about 0.085 seconds.
        flash=Mathf.Max(flash,great?.22f:result.destroyed?.065f:0f);
        flashColor=result.destroyed?new Color(.42f,.1f,.03f):new Color(1f,.78f,.36f);
        // Destroyed (0.9) takes priority over great (0.72), and anything else gets 0.12.
        room.player.RewardKick(result.destroyed?.9f:great?.72f:.12f);
        tally=StartCoroutine(Tally(result));
    }
    IEnumerator Tally(ForgeStrikeResult result){
        PresentedProcs=0;
        // Great successes pause slightly longer (0.13 s against 0.07 s) before the first proc is
        // revealed.
        yield return new WaitForSeconds(result.outcome==ForgeOutcome.GreatSuccess?.13f:.07f);
        if(result.procs!=null)foreach(var proc in result.procs){
            // Procs with no item or an item unknown to ForgeEconomy are skipped and do not count
            // toward PresentedProcs.
            if(string.IsNullOrEmpty(proc.item)||ForgeEconomy.Item(proc.item)==null)continue;
            room.GetComponent<ForgeImpactFeedback>().RelicBurst(proc.item);
            room.anvilDisplay.ShowProc(proc);
            foreach(var slot in room.deskSlots)if(slot&&room.Campaign.relics[slot.index]?.id==proc.item)slot.Pulse();
            // Intensity grows with each shown proc, capped after five. The third proc
            // (PresentedProcs 2) gets flash 0.074 and kick 0.32. From the sixth on, it is 0.11 and
            // 0.53.
            flash=Mathf.Max(flash,.05f+Mathf.Min(PresentedProcs,5)*.012f);
            room.player.RewardKick(.18f+Mathf.Min(PresentedProcs,5)*.07f);
            PresentedProcs++;
            yield return new WaitForSeconds(.12f);
        }
        room.anvilDisplay.CompleteTally(result);
        // Three or more presented procs end with a large flash and kick.
        if(PresentedProcs>=3){flash=Mathf.Max(flash,.16f);room.player.RewardKick(.9f);}
        yield return new WaitForSeconds(.35f);
        // tally stays non-null through the final 0.35 s pause.
        tally=null;
    }
    public static string EffectLabel(ForgeProc p)=>p.text;
    /// <summary>
    /// Flash fades on unscaled time, so it still clears while the game is paused. The fever banner
    /// timer counts down on scaled time.
    /// </summary>
    void Update(){flash=Mathf.MoveTowards(flash,0,Time.unscaledDeltaTime*2.6f);feverAnnouncement=Mathf.Max(0,feverAnnouncement-Time.deltaTime);}
    void OnGUI(){
        // Draws only on Repaint events, and nothing once the run is complete.
        if(Event.current.type!=EventType.Repaint||room==null||room.runComplete)return;
        int oldDepth=GUI.depth;GUI.depth=100;
        if(flash>0){GUI.color=new Color(flashColor.r,flashColor.g,flashColor.b,flash);GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),Texture2D.whiteTexture);GUI.color=Color.white;}
        // Banner alpha is three times the remaining time, capped at 1, so it fades over its final
        // third of a second. For example, 0.2 s left gives alpha 0.6.
        if(feverAnnouncement>0){var style=new GUIStyle(GUI.skin.label){font=room.interfaceFont,fontSize=36,alignment=TextAnchor.MiddleCenter};style.normal.textColor=new Color(1f,.81f,.34f,Mathf.Min(1,feverAnnouncement*3f));GUI.Label(new Rect(0,Screen.height*.38f,Screen.width,60),ForgeLocalization.T("fever.started"),style);}
        GUI.depth=oldDepth;
    }
    /// <summary>
    /// Cancels the tally and zeroes both timers. It also clears the HUD and the room's fever
    /// presentation.
    /// </summary>
    public void Clear(){if(tally!=null)StopCoroutine(tally);tally=null;if(hud)hud.Clear();flash=0;feverAnnouncement=0;if(room!=null)room.GetComponent<ForgeFeverPresentation>()?.Clear();}
    void OnDestroy(){if(room!=null)room.StrikeResolved-=Strike;if(hud)hud.Clear();}
}
