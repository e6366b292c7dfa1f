using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

// The dragon behind the tribute window: it comes to the window in the opening, takes the tribute when the bell
// rings, punishes a short tribute, hands over to the shop after the payout, and shows the day's and the
// contract's result. Its body moves; its own transform is the frame the tribute layout and the cameras use.
public sealed class ForgeDragonTribute : MonoBehaviour
{
    public ForgeRoom room;
    public Transform body,eye,eyeSurface;
    public ForgeDragonEye LivingEye;
    public AudioClip growlClip;
    public ForgeTributeGate gate;
    public ForgeDragonTailDeath tailDeath;
    public ForgeTributeGate Gate=>gate;
    public ForgeDragonTailDeath TailDeath=>tailDeath;
    public bool ResultVisible{get;private set;}

    // Camera shots in the dragon's frame: the tribute tray and the dialogue face-to-face.
    static readonly Vector3 TributeShot=new Vector3(0,1.9f,-1.65f),DialogueShot=new Vector3(0,1.68f,-2f),DialogueTarget=new Vector3(0,1.92f,1.65f);
    static readonly float[] DamageCenters={-.45f,.4f,0f};
    // The body waits this far back in the dark until the opening brings it to the window.
    static readonly Vector3 Away=new Vector3(0,0,2.2f);
    Vector3 home;bool homeKnown;
    bool viewing,playerWasEnabled;Vector3 homePosition;Quaternion homeRotation;float homeFov;
    AudioSource voice;
    GUIStyle titleStyle,textStyle,buttonStyle;Font styledFont;

    Vector3 Home{get{if(!homeKnown){home=body.localPosition;homeKnown=true;}return home;}}

    public IEnumerator ApproachWindow()
    {
        body.localPosition=Home+Away;
        yield return MoveBody(Home,1.6f);
    }

    public IEnumerator Collect(List<ForgeSword> offered)
    {
        yield return View(TributeShot,room.tributeMouth.position,57,.45f);
        var swords=offered.FindAll(s=>s);
        var from=swords.ConvertAll(s=>s.transform.position);
        yield return MoveBody(Home+Vector3.back*.3f,.25f);
        // Each blade slides into the mouth and on to the end of the tribute chute; PrepareRound destroys them.
        for(float t=0;t<.8f;t+=Time.deltaTime)
        {
            float u=Mathf.SmoothStep(0,1,t/.8f);
            for(int i=0;i<swords.Count;i++)
                swords[i].transform.position=u<.5f?Vector3.Lerp(from[i],room.tributeMouth.position,u*2):Vector3.Lerp(room.tributeMouth.position,room.tributeEnd.position,u*2-1);
            yield return null;
        }
        foreach(var sword in swords)sword.gameObject.SetActive(false);
        yield return MoveBody(Home,.35f);
    }

    // severity: the missed tributes so far (1 or 2), or 3 when the contract is lost.
    public IEnumerator Punish(int severity)
    {
        severity=Mathf.Clamp(severity,1,3);
        yield return View(DialogueShot,transform.TransformPoint(DialogueTarget),60,.4f);
        if(LivingEye)LivingEye.Express(severity>=3?ForgeDragonMurmur.Mood.Roar:ForgeDragonMurmur.Mood.Threat);
        if(growlClip)
        {
            if(!voice){voice=gameObject.AddComponent<AudioSource>();voice.playOnAwake=false;voice.spatialBlend=1;}
            voice.clip=growlClip;voice.pitch=.7f;voice.Play();
        }
        // The dragon lunges at the window and bends the gate's bars.
        yield return MoveBody(Home+Vector3.back*(.35f+.15f*severity),.16f);
        if(gate)gate.Break(DamageCenters[severity-1]);
        yield return new WaitForSeconds(.35f);
        yield return MoveBody(Home,.5f);
        yield return new WaitForSeconds(.4f);
    }

    // The payout runs to its end before prepareRound: NextRound refuses while a payout is pending, and an
    // exception from prepareRound ends the transition.
    public IEnumerator ShowShop(Action prepareRound,IEnumerator payout)
    {
        while(payout.MoveNext())yield return payout.Current;
        prepareRound();
        if(viewing&&room.vending&&room.Campaign.shopping)
        {
            // A glance at the vending machine, where the new relic offers appear.
            Vector3 target=room.vending.transform.position+Vector3.up*1.2f;
            yield return Turn(homePosition,Quaternion.LookRotation(target-homePosition),homeFov,.6f);
            yield return new WaitForSeconds(.7f);
        }
    }

    public void ReleaseView(bool contractFinished)
    {
        if(!viewing)return;viewing=false;
        room.player.AdoptViewPose(homePosition,homeRotation);room.view.fieldOfView=homeFov;
        // A finished contract keeps the player still for the result; a lost one frees them after the tail.
        if(!contractFinished)room.player.enabled=playerWasEnabled;
        else room.player.ReleaseCursor();
    }

    public void ShowResult()
    {
        ResultVisible=true;
        if(!room.Campaign.won&&tailDeath)tailDeath.StartCoroutine(tailDeath.Sweep(room));
    }

    public void ResetPresentation()
    {
        ResultVisible=false;
        body.localPosition=Home;
        eye.gameObject.SetActive(true);
        if(LivingEye){LivingEye.SetReveal(1);LivingEye.Express(ForgeDragonMurmur.Mood.Low);}
    }

    public void ResetRunPresentation()
    {
        ResetPresentation();
        if(gate)gate.Repair();
        if(tailDeath)tailDeath.ResetTail();
    }

    IEnumerator View(Vector3 localPosition,Vector3 target,float fov,float seconds)
    {
        if(!viewing)
        {
            viewing=true;playerWasEnabled=room.player.enabled;room.player.enabled=false;
            homePosition=room.view.transform.position;homeRotation=room.view.transform.rotation;homeFov=room.view.fieldOfView;
        }
        Vector3 position=transform.TransformPoint(localPosition);
        yield return Turn(position,Quaternion.LookRotation(target-position),fov,seconds);
    }

    IEnumerator Turn(Vector3 position,Quaternion rotation,float fov,float seconds)
    {
        Transform view=room.view.transform;
        Vector3 from=view.position;Quaternion fromRotation=view.rotation;float fromFov=room.view.fieldOfView;
        for(float t=0;t<seconds;t+=Time.deltaTime)
        {
            float u=Mathf.SmoothStep(0,1,t/seconds);
            view.SetPositionAndRotation(Vector3.Lerp(from,position,u),Quaternion.Slerp(fromRotation,rotation,u));
            room.view.fieldOfView=Mathf.Lerp(fromFov,fov,u);
            yield return null;
        }
        view.SetPositionAndRotation(position,rotation);room.view.fieldOfView=fov;
    }

    IEnumerator MoveBody(Vector3 to,float seconds)
    {
        Vector3 from=body.localPosition;
        for(float t=0;t<seconds;t+=Time.deltaTime){body.localPosition=Vector3.Lerp(from,to,Mathf.SmoothStep(0,1,t/seconds));yield return null;}
        body.localPosition=to;
    }

    // Drawn last in the room's OnGUI: the day's verdict during the tribute view, and the contract's result.
    public void DrawOverlay()
    {
        float s=Mathf.Min(Screen.width/1920f,Screen.height/1080f);
        PrepareStyles(s);
        ForgeCampaign run=room.Campaign;
        if(ResultVisible){DrawResult(run,s);return;}
        if(!viewing||!run.settled)return;
        var box=new Rect(Screen.width*.5f-430*s,Screen.height*.14f,860*s,104*s);
        Backdrop(box);
        GUI.Label(new Rect(box.x,box.y+10*s,box.width,44*s),Text("dragon.day_result","Day {0}: {1} G offered of {2} G",run.round,ForgeEnhancementBalance.Money(room.delivered),ForgeEnhancementBalance.Money(room.quota)),titleStyle);
        GUI.Label(new Rect(box.x,box.y+56*s,box.width,38*s),run.tributeSucceeded?Text("dragon.tribute_accepted","The dragon accepts the tribute."):Text("dragon.tribute_short","The tribute falls short. Warning {0} of 3.",Mathf.Min(run.missedTributes,3)),textStyle);
    }

    void DrawResult(ForgeCampaign run,float s)
    {
        bool cleared=run.finished&&run.won&&run.contractCleared;
        var box=new Rect(Screen.width*.5f-380*s,Screen.height*.5f-230*s,760*s,cleared?460*s:380*s);
        Backdrop(box);
        float y=box.y+24*s;
        GUI.Label(new Rect(box.x,y,box.width,56*s),run.won?Text("dragon.contract_cleared","Contract cleared"):Text("dragon.contract_lost","Contract lost"),titleStyle);y+=76*s;
        string[] lines=
        {
            Text("dragon.result_days","Days served: {0}",run.round),
            Text("dragon.result_best","Best sword: {0}",run.Record.BestSword),
            Text("dragon.result_time","Time: {0}",run.Record.Duration),
            Text("dragon.result_gold","Gold earned: {0} G",ForgeEnhancementBalance.Money(run.Record.goldEarned)),
        };
        foreach(string line in lines){GUI.Label(new Rect(box.x+40*s,y,box.width-80*s,40*s),line,textStyle);y+=44*s;}
        y+=20*s;
        if(cleared)
        {
            if(GUI.Button(new Rect(box.x+40*s,y,330*s,64*s),Text("dragon.continue","Continue (endless days)"),buttonStyle))room.ContinueAfterClear();
            if(GUI.Button(new Rect(box.xMax-370*s,y,330*s,64*s),Text("dragon.finish","Finish the contract"),buttonStyle))room.FinishContract();
        }
        else if(tailDeath&&tailDeath.FreeMovement)
            GUI.Label(new Rect(box.x,y,box.width,40*s),Text("dragon.lost_hint","Press Esc for the menu to start again."),textStyle);
    }

    void Backdrop(Rect box)
    {
        Color color=GUI.color;GUI.color=new Color(.04f,.03f,.02f,.92f);
        GUI.DrawTexture(box,Texture2D.whiteTexture);GUI.color=color;
    }

    void PrepareStyles(float s)
    {
        int size=Mathf.RoundToInt(28*s);
        if(titleStyle!=null&&styledFont==room.interfaceFont&&textStyle.fontSize==size)return;
        styledFont=room.interfaceFont;
        titleStyle=new GUIStyle(GUI.skin.label){font=styledFont,fontSize=Mathf.RoundToInt(40*s),alignment=TextAnchor.MiddleCenter};
        titleStyle.normal.textColor=new Color(.96f,.86f,.62f);
        textStyle=new GUIStyle(titleStyle){fontSize=size};
        textStyle.normal.textColor=new Color(.92f,.88f,.78f);
        buttonStyle=new GUIStyle(GUI.skin.button){font=styledFont,fontSize=size};
    }

    static string Text(string key,string fallback,params object[] args)=>string.Format(CultureInfo.InvariantCulture,ForgeLocalization.T(key,fallback),args);
}
