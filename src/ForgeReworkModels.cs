/*
 * Holds the game's shared data rules and its save layer. ForgeReworkRules maps fever timing to a
 * visual timeline and converts elements to ids and tints. ElementProc raises a sword's grade when
 * its element's trigger fires. ForgeRoundCalendar shows the date of the current round and rebuilds
 * its 31 day cells only when the round or the localization version changes. ForgeSavedSword,
 * ForgeSavedMemory and ForgeSavedRun are serializable snapshots. ForgeSaveStore writes them in a
 * checksummed envelope through a temp file that replaces the primary and keeps a .previous copy,
 * and Read falls back to that copy. A damaged or newer document becomes protected from writes
 * until AllowExplicitReset is called. ForgeSaveSlots maps slot numbers to document names.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

[System.Serializable] public sealed class ForgeProc {
    /// <summary>
    /// before and after hold the sword's value around the proc. secondaryItem is an optional second
    /// relic id that RelicNotice also pulses.
    /// </summary>
    public string item;public string text;public string secondaryItem;public double before;public double after;
    public ForgeProc(string id,string message,double before,double after){item=id;text=message;this.before=before;this.after=after;}
}

public static class ForgeReworkRules {
    public const float FeverDuration=4.0f,FeverVisualDuration=3.8f,FeverGrace=.2f;
    /// <summary>
    /// Maps real elapsed fever time onto a timeline of FeverVisualDuration that ends exactly when
    /// the grace period starts. With duration 4: 2 s left gives age (4-2)*3.8/3.8 = 2. 0.2 s left
    /// gives 3.8, where FeverEnvelope returns 0.
    /// </summary>
    public static float FeverAge(ForgeSwordEffects e,float now){float duration=Mathf.Max(FeverDuration,e.feverDuration);return Mathf.Max(0,duration-(e.feverUntil-now))*FeverVisualDuration/Mathf.Max(.01f,duration-FeverGrace);}
    public static bool FeverVisible(ForgeSwordEffects e,float now)=>e.feverUntil-now>FeverGrace;
    /// <summary>
    /// Full strength until age 2.8. Over the last second it flickers: the phase speeds up, the
    /// on-fraction shrinks from 0.72 to 0.16, and brightness drops toward 0.45. For example, tail
    /// 0.5 gives phase 0.25, which is below 0.44, so it is on at 0.725.
    /// </summary>
    public static float FeverEnvelope(float age){
        if(age<0||age>=FeverVisualDuration)return 0;
        if(age<2.8f)return 1;
        float tail=age-2.8f;
        if(!(Mathf.Repeat(tail*7f+tail*tail*3f,1f)<Mathf.Lerp(.72f,.16f,tail)))return 0;
        return 1-tail*.55f;
    }
    /// <summary>
    /// Hue completes a cycle every 1/0.72, about 1.39 units of age. offset shifts the hue, for
    /// example between layers.
    /// </summary>
    public static Color FeverColor(float age,float offset=0f)=>Color.HSVToRGB(Mathf.Repeat(age*.72f+offset,1f),.88f,1f);
    public static bool Fever(ForgeSwordEffects e,float now)=>e.feverUntil>now;
    /// <summary>
    /// Resets only a fever that was set (feverUntil &gt; 0) and has now passed. It also zeroes
    /// bellowsHits.
    /// </summary>
    public static void Expire(ForgeSwordEffects e,float now){if(e.feverUntil>0&&now>=e.feverUntil){e.feverUntil=0;e.bellowsHits=0;}}
    public static bool Advance(ForgeSwordEffects e,ForgeOutcome outcome,bool acceptedInFever,float now)=>false;
    /// <summary>
    /// Outside fever, loop ranks add 0.2 each. In fever they are ignored and bellows ranks add 0.3
    /// each instead. For example, speed 2 and loop 1 with no fever gives 1.5.
    /// </summary>
    public static float Speed(ForgeCampaign run,bool fever)=>1f+.15f*run.Rank("speed")+(!fever?.2f*run.Rank("loop"):0f)+(fever?.3f*run.Rank("bellows"):0f);
    public static float Speed(ForgeCampaign run,bool fever,ForgeSwordEffects effects)=>Speed(run,fever);
    /// <summary>
    /// ElementId and Element are inverses for these five elements. Any other element, and any
    /// unmatched id, ends up as Iron.
    /// </summary>
    public static string ElementId(ForgeElement e){
        switch(e){
            case ForgeElement.Lightning:return "volt";
            case ForgeElement.Earth:return "stone";
            case ForgeElement.Growth:return "root";
            case ForgeElement.Water:return "tide";
            case ForgeElement.Fire:return "ember";
        }
        return "";
    }
    public static ForgeElement Element(string id){
        switch(id){
            case "ember":return ForgeElement.Fire;
            case "tide":return ForgeElement.Water;
            case "root":return ForgeElement.Growth;
            case "stone":return ForgeElement.Earth;
            case "volt":return ForgeElement.Lightning;
            default:return ForgeElement.Iron;
        }
    }
    /// <summary>
    /// Elements not listed here, such as Iron, get the orange fallback tint.
    /// </summary>
    public static Color Tint(ForgeElement e){
        switch(e){
            case ForgeElement.Lightning:return new Color(.62f,.4f,1f);
            case ForgeElement.Earth:return new Color(.92f,.61f,.21f);
            case ForgeElement.Growth:return new Color(.4f,.85f,.16f);
            case ForgeElement.Water:return new Color(.13f,.7f,1f);
            case ForgeElement.Fire:return new Color(1f,.24f,.035f);
        }
        return new Color(1f,.58f,.2f);
    }
    public static string Description(ForgeItemDefinition i,int rank=0)=>i.LocalizedDescription;
    public static void ElementProc(ForgeSword s,ForgeOutcome o,ForgeCampaign run,ForgeEnhancementBalance b,List<string> names){
        // The rank for the sword's element is read under its element id, and rank 0 disables the
        // proc entirely.
        var effects=s.effects;string id=ElementId(s.element);int rank=run.Rank(id);
        if(rank==0)return;
        // Fire fires on a success when successes is a multiple of 3. Growth increments growthHolds
        // only on a Hold, because of short-circuiting, and fires on every second hold. Lightning
        // fires on every GreatSuccess.
        bool fires=(s.element==ForgeElement.Fire&&(o==ForgeOutcome.Success||o==ForgeOutcome.GreatSuccess)&&effects.successes%3==0)
            ||(s.element==ForgeElement.Growth&&o==ForgeOutcome.Hold&&++effects.growthHolds%2==0)
            ||(s.element==ForgeElement.Lightning&&o==ForgeOutcome.GreatSuccess);
        // Procs are limited to rank uses per sword, so rank 2 allows at most two grade bumps. The
        // value is read before the grade changes, so the proc records the gain.
        if(fires&&effects.elementUses<rank){
            double before=ForgeEconomy.Value(s,b);
            effects.elementUses++;
            // Grade never exceeds the balance's maxGrade.
            s.grade=Mathf.Min(b.maxGrade,s.grade+1);
            names.Add(ForgeEconomy.Item(id).LocalizedName);
            effects.procs.Add(new ForgeProc(id,ForgeLocalization.T(""),before,ForgeEconomy.Value(s,b)));
        }
    }
}
public sealed partial class ForgeRoundCalendar : MonoBehaviour {
    /// <summary>
    /// All four 31-element arrays are indexed by day of month minus one.
    /// </summary>
    public ForgeRoom room;public TextMesh[] dates=new TextMesh[31];public GameObject[] cells=new GameObject[31],crosses=new GameObject[31],merchantMarks=new GameObject[31];public TextMesh monthLabel;
    public int displayedRound=1;int previousRound=-1,previousMonth=-1,previousLanguage=-1;public Transform todayRing;public Transform page;float turnUntil;
    float[] dateSizes;Color[] dateColors;Quaternion[] dateRotations;
    public static readonly System.DateTime FirstDay=new System.DateTime(2026,4,15);
    /// <summary>
    /// Rounds count from FirstDay as day 1. Every third round from round 3 is a merchant date, so
    /// FirstDay plus 2 days gives r = 3. Dates before FirstDay never qualify.
    /// </summary>
    public static bool IsMerchantDate(System.DateTime date){int r=(date.Date-FirstDay).Days+1;return r>=3&&r%3==0;}
    void Start(){Refresh(room!=null?room.Campaign.round:1);}
    void Update(){
        if(room!=null)Refresh(room.Campaign.round,true);
        if(page&&turnUntil>0){
            // The page turn lasts 0.4 s. t runs from 0 to 1, and the page tilts up to 11 degrees
            // and back.
            float t=1-Mathf.Clamp01((turnUntil-Time.unscaledTime)/.4f);
            Quaternion rot=Quaternion.Euler(Mathf.Sin(t*Mathf.PI)*11,0,0);
            Vector3 pivot=new Vector3(0,.383f,0);
            // Offsetting the position by pivot minus the rotated pivot makes the page rotate about
            // its top edge point rather than its origin.
            page.localRotation=rot;page.localPosition=pivot-(rot*pivot);
            if(t>=1){page.localRotation=Quaternion.identity;page.localPosition=Vector3.zero;turnUntil=0;}
        }
    }
    public void Refresh(int round,bool animate=false){
        // Avoid rebuilding 31 text cells every Update frame while unchanged.
        round=Mathf.Max(1,round);
        // Update calls this every frame, so it returns early unless the round or the language
        // version changed.
        if(previousRound==round&&previousLanguage==ForgeLocalization.Version)return;
        previousLanguage=ForgeLocalization.Version;
        // year*12+month separates the same month in different years. The page turn runs only when
        // animating, after a first render, and when the month actually changes.
        var date=DateForRound(round);int month=date.Year*12+date.Month;
        if(animate&&previousMonth!=-1&&previousMonth!=month)turnUntil=Time.unscaledTime+.4f;
        displayedRound=previousRound=round;previousMonth=month;
        monthLabel.text=ForgeLocalization.T("calendar.month."+date.Month);
        int days=System.DateTime.DaysInMonth(date.Year,date.Month);
        // Cache the authored style once; every subsequent layout pass only
        // repositions/toggles with no text mesh array churn.
        if(dateSizes==null){dateSizes=new float[31];dateColors=new Color[31];dateRotations=new Quaternion[31];for(int k=0;k<31;k++){dateSizes[k]=dates[k].characterSize;dateColors[k]=dates[k].color;dateRotations[k]=dates[k].transform.localRotation;}}
        for(int i=0;i<31;i++){
            // Cells past the month's length are hidden along with their cross and merchant marks.
            bool active=i<days;cells[i].SetActive(active);
            if(!active){crosses[i].SetActive(false);merchantMarks[i].SetActive(false);continue;}
            var day=new System.DateTime(date.Year,date.Month,i+1);
            // Without a room, the deadline comes from the config's contract round.
            bool deadline=day==DateForRound(room?room.Campaign.ContractDeadline:ForgeEconomy.Data.config.contractRound);
            bool firstDay=day==FirstDay;
            bool hasLabel=firstDay||deadline;
            dates[i].text=firstDay?"START":deadline?"CLEAR":(i+1).ToString();
            dates[i].characterSize=dateSizes[i]*(hasLabel?.53f:1);
            dates[i].color=hasLabel?new Color(.45f,.065f,.035f):dateColors[i];
            dates[i].transform.localRotation=dateRotations[i]*Quaternion.Euler(0,0,hasLabel?-8:0);
            // Days before the current date get a cross, except the labelled START and CLEAR days,
            // which show neither cross nor merchant mark.
            crosses[i].SetActive(day<date.Date&&!hasLabel);
            merchantMarks[i].SetActive(IsMerchantDate(day)&&!hasLabel);
        }
        // Places the ring over the current day's cell, nudged slightly up and toward the viewer.
        todayRing.localPosition=cells[date.Day-1].transform.localPosition+new Vector3(0,.012f,-.003f);
    }
}
#region SaveSchema
// Versioned serializable snapshots owned by the scene-scoped Forge room.
[System.Serializable] public sealed class ForgeRunRecord {
    public float seconds;public int highestGrade=-1,bestAppearance=1;public string bestName="";public double goldEarned;public int swordCreditsEarned;
    /// <summary>
    /// Hours appear only from one hour upward. For example, 125 s gives 02:05 and 3725 s gives
    /// 01:02:05.
    /// </summary>
    public string Duration { get { int s=Mathf.FloorToInt(seconds); return s<3600?string.Format("{0:00}:{1:00}",s/60,s%60):string.Format("{0:00}:{1:00}:{2:00}",s/3600,(s/60)%60,s%60); } }
    public string BestSword => highestGrade>=0?ForgeLocalization.T("sword."+bestAppearance+".name",bestName)+"  +"+highestGrade:"—";
    /// <summary>
    /// Only an unbroken sword with a strictly higher grade replaces the record. Special families
    /// get their base id plus half the shown grade, clamped to 0..10. For example, seafood with
    /// highestVisualGrade 9 gives 204.
    /// </summary>
    public void Observe(ForgeSword sword){ if(!sword||sword.broken||sword.grade<=highestGrade)return;highestGrade=sword.grade;int shown=Mathf.Max(sword.highestVisualGrade,sword.grade);bestAppearance=sword.funerary?3000+Mathf.Clamp(shown/2,0,10):sword.seafood?200+Mathf.Clamp(shown/2,0,10):sword.worldTree?100+Mathf.Clamp(shown/2,0,10):ForgeSwordEvolution.ResolveId(shown,sword.visualParent,sword.visualBranch);bestName=(sword.worldTree||sword.seafood||sword.funerary)?sword.DisplayName:ForgeSwordNames.ForId(bestAppearance); }
}
[System.Serializable] public sealed class ForgeSavedSword {
    public int serial,grade,strikes,resultStreak,visualParent,visualBranch,highestVisualGrade,rack=-1,tribute=-1;public double value;public bool worldTree,seafood,funerary,heated,broken,active,debugSpawned;public ForgeOutcome lastOutcome;public ForgeElement element;public ForgeSword.Place place;public Vector3 position,velocity,angularVelocity;public Quaternion rotation;public ForgeSwordEffects effects;public float feverRemaining;
    /// <summary>
    /// Effects are deep-copied through a JSON round trip. Fever is stored as seconds remaining,
    /// because Time.time differs after loading. Velocities are captured only for non-kinematic
    /// bodies and stay zero otherwise.
    /// </summary>
    public static ForgeSavedSword Capture(ForgeSword s){var d=new ForgeSavedSword{serial=s.serial,grade=s.grade,strikes=s.strikes,resultStreak=s.resultStreak,visualParent=s.visualParent,visualBranch=s.visualBranch,highestVisualGrade=s.highestVisualGrade,value=s.value,worldTree=s.worldTree,seafood=s.seafood,funerary=s.funerary,heated=s.heated,broken=s.broken,active=s.gameObject.activeSelf,lastOutcome=s.lastOutcome,element=s.element,place=s.place,position=s.transform.position,rotation=s.transform.rotation,effects=JsonUtility.FromJson<ForgeSwordEffects>(JsonUtility.ToJson(s.effects)),feverRemaining=Mathf.Max(0,s.effects.feverUntil-Time.time),debugSpawned=s.debugSpawned};if(!s.body.isKinematic){d.velocity=s.body.linearVelocity;d.angularVelocity=s.body.angularVelocity;}return d;}
    /// <summary>
    /// Rebases fever onto the current Time.time and starts with an empty procs list. Place,
    /// transform, velocities and active state are not applied here.
    /// </summary>
    public void Apply(ForgeSword s){s.serial=serial;s.grade=grade;s.strikes=strikes;s.resultStreak=resultStreak;s.visualParent=visualParent;s.visualBranch=visualBranch;s.highestVisualGrade=highestVisualGrade;s.value=value;s.worldTree=worldTree;s.seafood=seafood;s.funerary=funerary;s.heated=heated;s.broken=broken;s.lastOutcome=lastOutcome;s.element=element;s.debugSpawned=debugSpawned;s.effects=JsonUtility.FromJson<ForgeSwordEffects>(JsonUtility.ToJson(effects));s.effects.procs=new List<ForgeProc>();s.effects.feverUntil=feverRemaining>0?Time.time+feverRemaining:0;}
}
[System.Serializable] public sealed class ForgeSavedMemory {public int swordIndex;public ForgeSavedSword before;public bool insured;public int grudge;public double delivered;public int orders;}
[System.Serializable] public sealed class ForgeSavedRun {
    /// <summary>
    /// Read rejects runs whose schema is above CurrentSchema instead of loading them.
    /// </summary>
    public const int CurrentSchema=2;public int schema=CurrentSchema;public bool active;public ForgeCampaign campaign;public int openingCheckpoint;public List<ForgeSavedSword> swords=new List<ForgeSavedSword>();public int pendingPurchase=-1;
    public Vector3 playerEye;public Quaternion playerRotation;public bool working;public float fov,cooldown,gateCenter;public bool gateBroken;public double delivered;public int ordersLeft;public ForgeSavedMemory memory;public Random.State random;
}
// Save-slot topology is separate from the versioned document envelope. New
// slots therefore leave the legacy Run.json envelope and checksum untouched.
public static class ForgeSaveSlots {
    public const int Count=3;
    const string Preference="ForgeTax.ActiveSaveSlot";
    static readonly Dictionary<string,int> testSelections=new Dictionary<string,int>();
    /// <summary>
    /// Outside tests the slot comes from PlayerPrefs, clamped to 1..3. Under a test root each root
    /// keeps its own selection. Both default to 1.
    /// </summary>
    public static int Selected => string.IsNullOrEmpty(ForgeSaveStore.TestRoot)
        ? Mathf.Clamp(PlayerPrefs.GetInt(Preference,1),1,Count)
        : (testSelections.TryGetValue(ForgeSaveStore.TestRoot,out int value)?value:1);
    /// <summary>
    /// Slot 1 keeps the name "run" and slots 2 and 3 get a numeric suffix. Any other slot throws.
    /// </summary>
    public static string Document(int slot){if(slot<1||slot>Count)throw new System.ArgumentOutOfRangeException("slot");return slot==1?"run":"run"+slot;}
    /// <summary>
    /// Calling Document validates the slot. The flush makes any pending deferred write finish
    /// before the selection changes.
    /// </summary>
    public static void Select(int slot){Document(slot);ForgeSaveStore.FlushDeferred();if(string.IsNullOrEmpty(ForgeSaveStore.TestRoot)){PlayerPrefs.SetInt(Preference,slot);PlayerPrefs.Save();}else testSelections[ForgeSaveStore.TestRoot]=slot;}
}
public static class ForgeSaveStore {
    [System.Serializable] sealed class Envelope {public string payload,checksum;public int version=1;}
    static readonly Dictionary<string,string> errors=new Dictionary<string,string>();
    public static string TestRoot;
    /// <summary>
    /// Returns the first error in dictionary enumeration order, or an empty string when there are
    /// none.
    /// </summary>
    public static string LastError { get { foreach(var pair in errors)return pair.Key+": "+pair.Value;return ""; } }
    public static bool Recovered { get; private set; }
    static readonly System.Collections.Generic.HashSet<string> protectedDocuments=new System.Collections.Generic.HashSet<string>();
    public static bool IsProtected(string name)=>protectedDocuments.Contains(name);
    static System.Threading.Tasks.Task<string> pending;
    static string pendingName;
    static System.Action<bool> pendingCompleted;
    public static bool DeferredBusy=>pending!=null&&!pending.IsCompleted;
    /// <summary>
    /// Blocks until the pending write ends. State is cleared before the callback runs, so the
    /// callback can start another deferred write.
    /// </summary>
    public static void FlushDeferred(){if(pending==null)return;var error=pending.GetAwaiter().GetResult();pending=null;if(error==null)errors.Remove(pendingName);else{errors[pendingName]=error;UnityEngine.Debug.LogWarning("ForgeTax deferred save: "+pendingName+": "+error);}var completed=pendingCompleted;pendingCompleted=null;completed?.Invoke(error==null);}
    public static bool WriteDeferred<T>(string name,T value,System.Action<bool> completed=null){
        if(!ForgeSaveValidation.ValidDocumentName(name))return false;
        // Only one deferred write may be in flight. Protected documents are refused.
        if(DeferredBusy||protectedDocuments.Contains(name))return false;FlushDeferred();
        // Serialization and hashing run on the caller's thread, and only the file I/O moves to a
        // worker task.
        try{string path=Path.Combine(Root,name+".json");string inner=JsonUtility.ToJson(value);var bytes=System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(new Envelope{payload=inner,checksum=Hash(inner)},true));pendingName=name;pendingCompleted=completed;pending=System.Threading.Tasks.Task.Run(()=>WriteBytes(path,bytes));return true;}catch(System.Exception exception){errors[name]=exception.Message;return false;}
    }
    static string WriteBytes(string path,byte[] bytes){
        // Data is flushed to disk in a .tmp file before File.Replace swaps it in and keeps the old
        // file as .previous. The first save uses Move. The method returns null on success,
        // otherwise the error message.
        try{Directory.CreateDirectory(Path.GetDirectoryName(path));string temporary=path+".tmp";using(var file=new FileStream(temporary,FileMode.Create,FileAccess.Write,FileShare.None)){file.Write(bytes,0,bytes.Length);file.Flush(true);}if(File.Exists(path))File.Replace(temporary,path,path+".previous");else File.Move(temporary,path);return null;}catch(System.Exception exception){return exception.Message;}
    }
    public static string Root => string.IsNullOrEmpty(TestRoot)?Path.Combine(Application.persistentDataPath,"Save"):TestRoot;
    static string Hash(string text){using(var sha=System.Security.Cryptography.SHA256.Create())return System.Convert.ToBase64String(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text)));}
    public static void AllowExplicitReset(string name){protectedDocuments.Remove(name);errors.Remove(name);}
    public static T Read<T>(string name) where T:class {
        if(!ForgeSaveValidation.ValidDocumentName(name))return null;
        FlushDeferred();
        bool damaged=false;
        // Tries the primary file first, then the .previous copy left by the last replacement.
        foreach(string suffix in new[]{"",".previous"}){
            var path=Path.Combine(Root,name+".json"+suffix);
            if(!File.Exists(path))continue;
            try{
                // Files larger than 16,000,000 bytes are treated as damaged before parsing.
                if(new FileInfo(path).Length>16000000L)throw new InvalidDataException("Oversized save");
                var envelope=JsonUtility.FromJson<Envelope>(File.ReadAllText(path));
                // A newer envelope stops the read without trying the backup and protects the
                // document from being overwritten.
                if(envelope!=null&&envelope.version>1){errors[name]="Save belongs to a newer version";protectedDocuments.Add(name);return null;}
                if(envelope==null||envelope.version!=1||string.IsNullOrEmpty(envelope.payload)||Hash(envelope.payload)!=envelope.checksum)throw new InvalidDataException("Invalid save envelope");
                var value=JsonUtility.FromJson<T>(envelope.payload);
                if(value==null)throw new InvalidDataException("Empty save");
                if(value is ForgeSavedRun savedRun){
                    if(savedRun.schema>ForgeSavedRun.CurrentSchema){errors[name]="Save belongs to a newer version";protectedDocuments.Add(name);return null;}
                    if(!ForgeSaveValidation.ValidRun(savedRun))throw new InvalidDataException("Invalid run structure or numeric data");
                }
                // Loading from .previous sets Recovered. A successful read clears both the error
                // and the protection.
                if(suffix.Length>0)Recovered=true;errors.Remove(name);protectedDocuments.Remove(name);return value;
            }catch(System.Exception exception){damaged=true;errors[name]=exception.Message;
                UnityEngine.Debug.LogWarning("ForgeTax save read: "+name+": "+exception.Message);
                // A damaged primary must not prevent use of an equally validated
                // immediate predecessor produced by atomic replacement.
            }
        }
        // Keep a valid confirmed predecessor from being overwritten until the
        // player makes an explicit choice in this session.
        if(damaged)protectedDocuments.Add(name);
        // Also returns null when neither file exists; in that case the document is not protected.
        return null;
    }
    public static bool Write<T>(string name,T value){
        // Flushing first keeps an earlier deferred write from landing after this synchronous one
        // and overwriting it.
        if(!ForgeSaveValidation.ValidDocumentName(name))return false;FlushDeferred();if(protectedDocuments.Contains(name))return false;try{
            string path=Path.Combine(Root,name+".json");string inner=JsonUtility.ToJson(value);var envelope=new Envelope{payload=inner,checksum=Hash(inner)};
            string written=WriteBytes(path,System.Text.Encoding.UTF8.GetBytes(JsonUtility.ToJson(envelope,true)));
            if(written!=null)throw new IOException(written);
            errors.Remove(name);return true;
        }catch(System.Exception exception){errors[name]=exception.Message;
            UnityEngine.Debug.LogWarning("ForgeTax save write: "+name+": "+exception.Message);
            return false;
        }
    }
}
#endregion
