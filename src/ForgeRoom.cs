/*
 * Runs the room-level loop of a forging run. A start screen takes one strike on a preheated sword
 * to begin play. Each round, issued swords are picked up, heated, struck on the anvil for random
 * outcomes, racked, deposited into the vending intake or offered as tribute, and a bell settles
 * the round and opens the relic shop. Most actions run as coroutines bracketed by Lock(true) and
 * Lock(false); the busy flag this sets gates nearly every public entry point. The campaign object
 * holds the economy, while this class tracks each sword's location in Held, OnAnvil, the rack
 * slots and the offered list, and keeps these in step with the sword's own place. Checkpoints are
 * requested freely and written from LateUpdate as deferred saves, a captured run can be rebuilt
 * into the same structures, and spatial recovery pulls the player and loose swords back inside the
 * room's foundation bounds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
public sealed class ForgeRoom : MonoBehaviour
{
    /// <summary>
    /// Set only when GuardStartTransition catches an exception; after that Update does nothing and
    /// OnGUI draws only the recovery panel until the scene is reloaded or the game quits.
    /// </summary>
    private bool startRecoveryRequired;
    /// <summary>
    /// Added to this object the first time starter relics are presented and reused afterwards;
    /// EndStarterRelicPresentation clears it but does not remove it.
    /// </summary>
    private ForgeStarterRelicLight starterLight;
    /// <summary>
    /// The demonstration sword and its temporary alignment transform exist only while
    /// DemonstrateSwordDeposit runs; ClearTutorialDeposit destroys whichever of them is still
    /// present.
    /// </summary>
    private ForgeSword tutorialDepositSword;
    private Transform tutorialDepositDock;
    /// <summary>
    /// View pose recorded by SaveOpeningCheckpoint, so that CheckpointStarterPurchase can rewrite
    /// the phase 2 checkpoint with the same pose after a starter relic is bought.
    /// </summary>
    private Vector3 starterReturnEye;
    private Quaternion starterReturnRotation;
    private float starterReturnFov;
    /// <summary>
    /// These GUI styles are built on first use inside OnGUI drawing and rebuilt whenever
    /// interfaceFont no longer matches the font they were built with.
    /// </summary>
    private GUIStyle exitHint,exitKey;
    private GUIStyle useLabel,useDetail,useHint,useName,useStatus;
    /// <summary>
    /// True once this round's shop slots have been revealed; Buy and RerollShop refuse before that,
    /// and PrepareRound and BellMotion clear it.
    /// </summary>
    private bool shopPresentationReady;
    public ForgeGhostMerchant merchant;
    private ForgeMerchantItem targetMerchant;
    /// <summary>
    /// These flags feed CanSaveRun: saveReady means a run exists worth saving, restoringSave blocks
    /// writes while RestoreSavedRun rebuilds the room, checkpointRequested asks LateUpdate for a
    /// write, and suspendSaving holds off all saving after a discard or a failed start until a new
    /// run or a continued contract clears it.
    /// </summary>
    private bool saveReady,restoringSave,checkpointRequested,suspendSaving;
    /// <summary>
    /// Unscaled time at which LateUpdate writes a periodic checkpoint even with no request; every
    /// successful write moves it two seconds ahead.
    /// </summary>
    private float nextCheckpoint;
    /// <summary>
    /// Snapshot of the anvil sword taken just before the last strike, used by rewind;
    /// memoryDelivered and memoryOrders hold delivered and ordersLeft from that same moment so
    /// RewindMotion can put them back.
    /// </summary>
    private ForgeStrikeMemory strikeMemory;
    private double memoryDelivered;
    private int memoryOrders;
    public Camera view;
    public ForgeFirstPerson player;
    public ForgeAudio sound;
    public Light furnaceLight;
    public Renderer blade;
    public Transform hammer,strikeContact,workStand,shutter;
    public TextMesh valueText,qualityText,riskText,ledgerText,windowText,walletText,deskText;
    public GameObject visitor,deliveredWeapon;
    public ParticleSystem strikeSparks;
    public ForgeItemSlot[] shopSlots;
    public ForgeItemSlot[] deskSlots;
    /// <summary>
    /// Running total handed to Campaign.Settle at the bell. Tribute and breaks on the anvil add the
    /// sword's value, picking an offered sword back up subtracts it (floored at zero), and
    /// PrepareRound resets it to zero.
    /// </summary>
    public double delivered;
    public int strikes;
    public ForgeEnhancementBalance enhancementBalance;
    public ForgeProbabilityModifiers probabilityModifiers;
    [Min(0f)] public float gradeMultiplierBonus;
    public ForgeAnvilDisplay anvilDisplay;
    public ForgeDragonTribute dragon;
    public ForgeRelicVending vending;
    public Transform[] tributeRestSlots;
    private ForgeImpactFeedback impactFeedback;
    /// <summary>
    /// Scales every leg of HeatMotion and the start-screen exit pause and fade. For example the
    /// furnace soak lasts 1.6 × 0.65 = 1.04 seconds.
    /// </summary>
    public const float HeatingTimeScale=0.65f;
    public bool broken,runComplete,won;
    [HideInInspector] public bool protectedStrike;
    [HideInInspector] public bool doubleStrike;
    /// <summary>
    /// Stations, racks, shelf items and merchant items count as targets only within Reach, while
    /// sword picking searches out to SwordPickupReach, so a sword can be focused from farther away
    /// than a station.
    /// </summary>
    public const float Reach=2.05f;
    public const float SwordPickupReach=3f;
    public const float SwordPickupRadius=0.45f;
    public ForgeSword swordPrefab;
    public Transform carrySocket,anvilSocket,furnaceMouth,furnaceInside,issuePoint,tributeMouth,tributeEnd,hammerReady,hammerPark,bellButton;
    public Font interfaceFont;
    public ForgeWeaponRackSlot[] rackSlots;
    private ForgeInteractable target;
    private ForgeSword targetSword;
    private ForgeWeaponRackSlot targetRack;
    private ForgeItemSlot targetItem;
    /// <summary>
    /// busy blocks input and most actions; tributeShopTransition is true while the bell hands over
    /// to the shop and keeps IssueSwords from clearing busy; issuingSwords is true while a supply
    /// is being thrown in.
    /// </summary>
    private bool busy,tributeShopTransition,issuingSwords;
    /// <summary>
    /// flash decays toward zero in Update at nine units per second; strikes and rewinds raise it.
    /// </summary>
    private float messageUntil,nextStrike,flash;
    private ForgeInteractionOutline selection;
    private ForgeRewardPresentation rewards;
    private GUIStyle promptStyle,noteStyle;
    /// <summary>
    /// startScreenSucceeded is set by the first Success outcome on the start screen;
    /// startScreenTransition makes sure only one exit transition is started; startScreenFade is the
    /// alpha of the black overlay, from 0 to 1.
    /// </summary>
    private bool startScreenSucceeded,startScreenTransition;
    private float startScreenFade;
    /// <summary>
    /// True until RevealStartScreen has faded the start screen in; Strike and UpdateStartScreen
    /// ignore input meanwhile.
    /// </summary>
    private bool bootRevealing;
    /// <summary>
    /// Player and camera pose from before BeginStartScreen moved the player to the work stand;
    /// EnterGameFromStartScreen puts them back.
    /// </summary>
    private Vector3 startPlayerPosition;
    private Quaternion startPlayerRotation;
    private float startCameraFov;
    /// <summary>
    /// Buffer reused by ConsumableState each frame instead of building a new list.
    /// </summary>
    private readonly List<string> armedUseNames=new List<string>(3);
    /// <summary>
    /// Serialized so it can be inspected; the Campaign property recreates it when null, and
    /// ResetRun, BeginStartScreen and RestoreSavedRun each replace it wholesale.
    /// </summary>
    [SerializeField] private ForgeCampaign campaign=new ForgeCampaign();
    /// <summary>
    /// -1 means no pending purchase; most round, shop and relic changes reset it, and the X key
    /// cancels it with a checkpoint.
    /// </summary>
    private int pendingPurchase=-1;
    public float furnaceIntensity=24f;
    public double quota=2500d;
    public double value=320d;
    public int ordersLeft=3;
    /// <summary>
    /// Swords resting on tribute rests this round, in the order they were placed; CaptureRun stores
    /// each sword's index here as its tribute slot.
    /// </summary>
    private readonly List<ForgeSword> offered=new List<ForgeSword>();
    /// <summary>
    /// Rests created beyond the authored tributeRestSlots; PrepareRound destroys them and empties
    /// the list.
    /// </summary>
    private readonly List<Transform> extraTributeRests=new List<Transform>();
    [HideInInspector] public int[] inventory=new int[8];
    [HideInInspector] public int[] stock=new int[6];
    /// <summary>
    /// Shared by RefreshInteractionTarget and PickupPointVisible; when a cast fills it, both fall
    /// back to RaycastAll so no hit is missed.
    /// </summary>
    private readonly RaycastHit[] pickupHits=new RaycastHit[64];
    /// <summary>
    /// Every live sword the room tracks; NextSwordSerial, saving, fever checks and spatial recovery
    /// all walk this list.
    /// </summary>
    private readonly List<ForgeSword> swords=new List<ForgeSword>();
    /// <summary>
    /// Appearance draws come from this generator, so they never advance UnityEngine.Random, whose
    /// state CaptureRun saves and RestoreSavedRun restores.
    /// </summary>
    private readonly System.Random appearanceRandom=new System.Random();
    private string message="";
    /// <summary>
    /// Parallel to useLabels: the key at position i selects the i-th owned consumable, and the
    /// label at position i is drawn on that row of the selection bar.
    /// </summary>
    private static readonly Key[] useKeys={Key.Digit1,Key.Digit2,Key.Digit3,Key.Digit4,Key.Digit5,Key.Digit6,Key.Digit7,Key.Digit8,Key.Digit9,Key.Digit0,Key.Minus,Key.Equals};
    private static readonly string[] useLabels={"1","2","3","4","5","6","7","8","9","0","−","="};
    public static readonly string[] Names={"RESERVED 01","RESERVED 02","RESERVED 03","RESERVED 04","RESERVED 05","RESERVED 06"};
    public static readonly int[] Prices=new int[6];
    public static readonly string[] Descriptions={"","","","","",""};

    public bool StartRecoveryRequired=>startRecoveryRequired;

    /// <summary>
    /// Runs a start-transition coroutine by hand on an explicit stack so that an exception thrown
    /// from any nested IEnumerator is caught here. Nested IEnumerators are pushed and run inside
    /// this guard; every other yielded value goes out to Unity. On failure the whole stack is
    /// disposed, saving is suspended, the player and cursor are freed from the game, and the
    /// recovery panel takes over.
    /// </summary>
    internal IEnumerator GuardStartTransition(IEnumerator transition)
    {
        var stack=new Stack<IEnumerator>();
        stack.Push(transition);
        while(stack.Count>0)
        {
            object current=null;
            bool next=false;
            System.Exception error=null;
            // C# does not allow yield return inside a try block that has a catch clause, so only
            // MoveNext and Current are read inside the try, and the yield happens below it.
            try{next=stack.Peek().MoveNext();if(next)current=stack.Peek().Current;}
            catch(System.Exception exception){error=exception;}
            if(error!=null)
            {
                // Disposing a suspended iterator runs its pending finally blocks; exceptions from
                // Dispose are swallowed so every frame on the stack still gets disposed.
                while(stack.Count>0)
                {
                    try{(stack.Pop() as System.IDisposable)?.Dispose();}catch{}
                }
                // With suspendSaving set and saveReady cleared, CanSaveRun stays false, so the run
                // already on disk is not overwritten by this half-built state.
                suspendSaving=true;saveReady=false;restoringSave=false;startScreenFade=0;
                startRecoveryRequired=true;
                busy=true;player.actionLocked=true;player.enabled=false;
                Cursor.lockState=CursorLockMode.None;Cursor.visible=true;
                Debug.LogError("ForgeTax start transition failed: "+error.GetType().Name+"; saved run retained.");
                yield break;
            }
            // A finished frame is popped and disposed, and the loop resumes its parent on the next
            // pass without waiting a frame.
            if(!next){(stack.Pop() as System.IDisposable)?.Dispose();continue;}
            // Pushing the nested iterator instead of yielding it keeps its exceptions inside this
            // guard; plain values such as null or WaitForSeconds still go to Unity to wait on.
            if(current is IEnumerator nested)stack.Push(nested);else yield return current;
        }
    }

    /// <summary>
    /// Covers the screen in black with a failure message and two buttons: Retry reloads the active
    /// scene by build index, Quit closes the application.
    /// </summary>
    private void DrawStartRecovery()
    {
        if(!startRecoveryRequired)return;
        // GUI.depth and GUI.color are saved here and restored at the end so later OnGUI drawing is
        // not affected.
        int savedDepth=GUI.depth;Color savedColor=GUI.color;GUI.depth=-9990;
        GUI.color=Color.black;GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),Texture2D.whiteTexture);
        GUI.color=Color.white;
        // Layout is scaled from a 900 by 600 reference; at 1920 by 1080 the scale is min(2.13,
        // 1.8) = 1.8, giving a 1368 by 432 centred panel.
        float scale=Mathf.Min(Screen.width/900f,Screen.height/600f);
        float panelWidth=760f*scale,panelHeight=240f*scale;
        Rect panel=new Rect((Screen.width-panelWidth)/2,(Screen.height-panelHeight)/2,panelWidth,panelHeight);
        var label=new GUIStyle(GUI.skin.label){font=ForgeLocalization.CurrentFont,fontSize=Mathf.RoundToInt(24*scale),wordWrap=true,alignment=TextAnchor.MiddleCenter};
        GUI.Label(new Rect(panel.x,panel.y,panelWidth,140*scale),ForgeLocalization.T("startup.restore_failed"),label);
        var button=new GUIStyle(GUI.skin.button){font=ForgeLocalization.CurrentFont,fontSize=Mathf.RoundToInt(22*scale)};
        if(GUI.Button(new Rect(panel.x+60*scale,panel.y+170*scale,280*scale,60*scale),ForgeLocalization.T("startup.retry"),button))
            UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        if(GUI.Button(new Rect(panel.x+420*scale,panel.y+170*scale,280*scale,60*scale),ForgeLocalization.T("menu2.quit"),button))Application.Quit();
        GUI.depth=savedDepth;GUI.color=savedColor;
    }

    public bool StarterChoiceActive=>TutorialActive&&OpeningTutorial.SelectingRelic;
    public int TutorialDeposits{get;private set;}

    /// <summary>
    /// Spawns a throwaway serial 0, grade 0 sword just in front of and below the camera and runs
    /// the normal deposit motion in tutorial mode. TutorialDeposits counts only completed runs, and
    /// the finally block clears the demonstration objects and locks the player again whether the
    /// motion completes, throws or is disposed.
    /// </summary>
    public IEnumerator DemonstrateSwordDeposit()
    {
        // Does nothing without a vending machine or while a demonstration sword already exists, so
        // only one demonstration runs at a time.
        if(!vending||tutorialDepositSword)yield break;
        tutorialDepositSword=Instantiate(swordPrefab,view.transform.position+view.transform.forward*0.9f-view.transform.up*0.25f,carrySocket.rotation);
        tutorialDepositSword.name="Tutorial / demonstration sword";
        tutorialDepositSword.Initialize(0,sound,enhancementBalance,0,0);
        try{yield return DepositSwordMotion(tutorialDepositSword,true);TutorialDeposits++;}
        finally{ClearTutorialDeposit();player.enabled=false;player.actionLocked=true;}
    }

    /// <summary>
    /// Deactivates before Destroy because Destroy only takes effect later in the frame, so the
    /// sword disappears at once. Lock(false) runs only when a demonstration sword existed,
    /// releasing the lock its deposit motion took.
    /// </summary>
    public void ClearTutorialDeposit()
    {
        if(tutorialDepositSword)
        {
            tutorialDepositSword.gameObject.SetActive(false);Destroy(tutorialDepositSword.gameObject);Lock(false);
        }
        if(tutorialDepositDock)Destroy(tutorialDepositDock.gameObject);
        tutorialDepositSword=null;tutorialDepositDock=null;
    }

    /// <summary>
    /// Asks the campaign to open starter offers and stops when none are pending. Otherwise it marks
    /// the shop as presented, refreshes displays, reveals the slots staggered by index (slot 2
    /// after 0.24 seconds), and starts the starter light.
    /// </summary>
    public void PresentStarterRelics()
    {
        Campaign.OpenStarterRelics(()=>UnityEngine.Random.value);
        if(!Campaign.StarterRelicPending)return;
        shopPresentationReady=true;RefreshDisplays();
        foreach(var slot in shopSlots)if(slot)slot.Reveal(0.12f*slot.index);
        if(!starterLight)starterLight=gameObject.AddComponent<ForgeStarterRelicLight>();
        starterLight.Begin(this);
    }

    // The average position of the shop slots that are present; zero when there are none.
    public Vector3 ShopSlotsCentre{get{Vector3 centre=Vector3.zero;int count=0;foreach(var slot in shopSlots)if(slot){centre+=slot.transform.position;count++;}return centre/Mathf.Max(1,count);}}

    /// <summary>
    /// Ends the starter presentation by clearing the light, the current focus and the outline, then
    /// refreshes displays.
    /// </summary>
    public void EndStarterRelicPresentation()
    {
        if(starterLight)starterLight.Clear();
        ClearTarget();if(selection)selection.Select(null);RefreshDisplays();
    }

    /// <summary>
    /// During the tutorial's relic choice only shop slots may stay focused; pressing E on one buys
    /// it, and Buy itself still requires the shop presentation to be ready.
    /// </summary>
    private void UpdateStarterChoice()
    {
        UpdateTarget();
        if(targetItem==null||!targetItem.shop)ClearTarget();
        if(selection)selection.Select(OutlineTarget());
        if(!busy&&player.Captured&&Keyboard.current!=null&&Keyboard.current.eKey.wasPressedThisFrame&&targetItem!=null)
        {
            Buy(targetItem.index);
        }
    }
    /// <summary>
    /// Writes a checkpoint immediately rather than deferred, carrying the tutorial phase and the
    /// given view pose with working forced off. The pose is also kept for
    /// CheckpointStarterPurchase. Returns whether the write succeeded and shows a retry notice when
    /// it did not.
    /// </summary>
    public bool SaveOpeningCheckpoint(int phase,Vector3 eye,Quaternion rotation,float fov)
    {
        starterReturnEye=eye;starterReturnRotation=rotation;starterReturnFov=fov;
        var save=CaptureRun();save.openingCheckpoint=phase;save.playerEye=eye;save.playerRotation=rotation;save.fov=fov;save.working=false;
        bool written=ForgeSaveStore.Write(RunDocument,save);
        if(!written)Notify(ForgeLocalization.T("starter.save_retry"),3);
        return written;
    }
    /// <summary>
    /// After a starter purchase, rewrites the opening checkpoint as phase 2 with the stored pose,
    /// but only while the starter choice is active and starterRelicState is 2.
    /// </summary>
    private void CheckpointStarterPurchase()
    {
        if(StarterChoiceActive&&Campaign.starterRelicState==2)
            SaveOpeningCheckpoint(2,starterReturnEye,starterReturnRotation,starterReturnFov);
    }
    public bool CanDropHeldSword=>Held&&player&&player.enabled&&!player.working&&!player.actionLocked
        &&!busy&&!issuingSwords&&!runComplete&&!Campaign.finished&&!TutorialActive&&!StartScreenActive
        &&!ForgeLanguageMenu.IsOpen&&!ForgeDebugConsole.BlocksInput;

    /// <summary>
    /// Releases the carried sword onto the floor at the first clear pose TrySafeSwordRelease finds;
    /// if none is clear the sword stays in hand and nothing else changes.
    /// </summary>
    public bool DropHeldSword()
    {
        if(!CanDropHeldSword)return false;
        if(!TrySafeSwordRelease(Held,true))return false;
        Held=null;ClearTarget();RefreshDisplays();RequestCheckpoint();return true;
    }

    /// <summary>
    /// Draws the bottom-right hint card: one row for dropping a carried sword, or two rows for
    /// leaving the anvil empty-handed (mouse) or with the sword (E). Drawing uses GUI.matrix scaled
    /// from a 1920 by 1080 reference, so every coordinate is in reference units and Screen.width
    /// divided by the scale gives the virtual width.
    /// </summary>
    private void DrawAnvilExitHints()
    {
        bool carriedSwordExit=CanDropHeldSword;
        if((!player.working&&!carriedSwordExit)||!player.Captured||TutorialActive||StartScreenActive
            ||ForgeLanguageMenu.IsOpen||runComplete)return;
        // Styles are rebuilt only when missing or when interfaceFont has changed since they were
        // built.
        if(exitHint==null||exitHint.font!=interfaceFont)
        {
            exitHint=new GUIStyle(GUI.skin.label){font=interfaceFont,fontSize=18,alignment=TextAnchor.MiddleLeft,wordWrap=true};
            exitHint.normal.textColor=new Color(0.9f,0.85f,0.73f);
            exitKey=new GUIStyle(exitHint){fontSize=21,alignment=TextAnchor.MiddleCenter,fontStyle=FontStyle.Bold};
        }
        const float width=1920f,height=1080f;float readableScale=Mathf.Min(Screen.width/width,Screen.height/height);
        Color savedColor=GUI.color;
        Matrix4x4 savedMatrix=GUI.matrix;GUI.matrix=Matrix4x4.Scale(Vector3.one*readableScale);
        float gameHeight=Screen.height/readableScale;
        // At 1280 by 720 the scale is 0.667, so gameHeight is 1080 and the card top sits 38 or 76
        // reference units above the bottom, depending on the number of rows.
        float top=gameHeight-(carriedSwordExit?38:76);
        float right=Screen.width/readableScale-324;
        GUI.color=new Color(0.035f,0.029f,0.02f,.8f);
        GUI.DrawTexture(new Rect(right-9,top-8,314,carriedSwordExit?40:78),Texture2D.whiteTexture);
        GUI.color=new Color(0.9f,0.85f,0.73f);
        // A texture rectangle starting at u = 1 with width -1 draws the mouse icon mirrored
        // horizontally.
        GUI.DrawTextureWithTexCoords(new Rect(right,top-1,21,30),MousePromptTexture,new Rect(1,0,-1,1));
        GUI.color=Color.white;GUI.Label(new Rect(right+32,top-2,264,34),ForgeLocalization.T(carriedSwordExit?"carry.drop":"anvil.leave_empty"),exitHint);
        // The one-row case returns early, so the matrix and colour are restored here as well as at
        // the end.
        if(carriedSwordExit){GUI.matrix=savedMatrix;GUI.color=savedColor;return;}
        var key=new Rect(right-1,top+39,25,25);
        GUI.color=new Color(.9f,.85f,.73f);GUI.DrawTexture(key,Texture2D.whiteTexture);
        GUI.color=new Color(.08f,.065f,.04f);GUI.DrawTexture(new Rect(key.x+2,key.y+2,key.width-4,key.height-4),Texture2D.whiteTexture);
        GUI.color=Color.white;GUI.Label(key,"E",exitKey);
        GUI.Label(new Rect(right+32,top+34,264,34),ForgeLocalization.T("anvil.leave_held"),exitHint);
        GUI.matrix=savedMatrix;GUI.color=savedColor;
    }

    /// <summary>
    /// Id of the highlighted consumable; callers reset it to the first owned one whenever it is no
    /// longer owned.
    /// </summary>
    private string selectedUse="ward";
    private readonly Dictionary<string,Texture2D> usePictures=new Dictionary<string,Texture2D>();
    private readonly List<string> ownedUses=new List<string>(12);
    /// <summary>
    /// Rebuilds a shared list of owned forge-use items in the order of ForgeEconomy.Data.items;
    /// each call overwrites the previous result, so callers must not keep it across calls.
    /// </summary>
    private List<string> OwnedUses()
    {
        ownedUses.Clear();
        foreach(var item in ForgeEconomy.Data.items)
            if(ForgeCampaign.IsForgeUse(item.id)&&Campaign.Uses(item.id)>0)ownedUses.Add(item.id);
        return ownedUses;
    }

    public bool ConsumablesVisible=>player&&player.working&&!StartScreenActive&&!TutorialActive&&!runComplete&&!ForgeLanguageMenu.IsOpen;
    public string SelectedConsumable=>selectedUse;

    /// <summary>
    /// Selection succeeds only while the consumable bar is visible and the id is an owned forge
    /// use.
    /// </summary>
    public bool SelectConsumable(string id)
    {
        if(!ConsumablesVisible||Campaign.Uses(id)<=0||!ForgeCampaign.IsForgeUse(id))return false;
        selectedUse=id;return true;
    }

    /// <summary>
    /// Moves the selection by step through the owned list with wraparound. Adding Count keeps the
    /// modulo non-negative: with three owned items and the selection not among them, IndexOf gives
    /// -1, Max makes it 0, and step -1 yields (0 - 1 + 3) % 3 = 2, the last item.
    /// </summary>
    private void CycleUse(int step)
    {
        var owned=OwnedUses();if(owned.Count==0)return;
        int current=owned.IndexOf(selectedUse);
        selectedUse=owned[(Math.Max(0,current)+step+owned.Count)%owned.Count];
    }

    /// <summary>
    /// Number keys map to positions in the owned list, brackets cycle, and Q uses the selection;
    /// keys past the owned count do nothing.
    /// </summary>
    private void UpdateConsumableInput()
    {
        var keyboard=Keyboard.current;
        if(keyboard==null||!ConsumablesVisible||!player.Captured)return;
        var owned=OwnedUses();
        for(int index=0;index<owned.Count&&index<useKeys.Length;index++)
            if(keyboard[useKeys[index]].wasPressedThisFrame)selectedUse=owned[index];
        if(keyboard.leftBracketKey.wasPressedThisFrame)CycleUse(-1);
        if(keyboard.rightBracketKey.wasPressedThisFrame)CycleUse(1);
        if(keyboard.qKey.wasPressedThisFrame)UseSelectedConsumable();
    }

    /// <summary>
    /// Applies the selected consumable to the anvil sword. Rewind and ward go to their own
    /// handlers; everything else goes through Campaign.UseConsumable, which returns an error text
    /// or null. Success plays a matching cue, records telemetry, clears rewind memory, resyncs the
    /// sword's look and requests a checkpoint.
    /// </summary>
    public bool UseSelectedConsumable()
    {
        if(busy||!ConsumablesVisible)return false;
        var owned=OwnedUses();if(owned.Count==0)return false;
        if(!owned.Contains(selectedUse))selectedUse=owned[0];
        if(selectedUse=="rewind")return RewindStrike();
        if(selectedUse=="ward")return ArmWard();
        var anvilSword=OnAnvil;
        // The fever flag is passed only when a sword is on the anvil, since InFever reads that
        // sword.
        string error=Campaign.UseConsumable(selectedUse,anvilSword,enhancementBalance,anvilSword!=null&&InFever);
        if(error!=null)
        {
            Notify(error,3.2f);
            if(sound)sound.PlayCue(ForgeAudio.Cue.ActionDenied,view.transform.position);
            return false;
        }
        if(sound)sound.PlayCue(selectedUse=="chalk"?ForgeAudio.Cue.ChalkUse:selectedUse=="powder"
            ?ForgeAudio.Cue.PowderUse:ForgeAudio.Cue.ToolUse,anvilSocket.position);
        GetComponent<ForgeBalanceTelemetry>()?.Used();
        // Clearing the strike memory here means a rewind can only return to the state just before
        // a strike with nothing used since.
        ForgetStrike();if(anvilSword)anvilSword.Evolution.SyncAppearance();RefreshDisplays();RequestCheckpoint();return true;
    }

    /// <summary>
    /// Lists the localized names of the effects armed on the anvil sword, joined by a dot
    /// separator; empty when nothing is armed or the anvil is empty.
    /// </summary>
    private string ConsumableState()
    {
        var e=OnAnvil?OnAnvil.effects:null;
        var parts=armedUseNames;parts.Clear();
        if(e!=null)
        {
            if(e.wardArmed)parts.Add(ForgeEconomy.Item("ward").LocalizedName);
            if(e.chalkArmed)parts.Add(ForgeEconomy.Item("chalk").LocalizedName);
            if(e.powderArmed)parts.Add(ForgeEconomy.Item("powder").LocalizedName);
        }
        return string.Join("   ·   ",parts);
    }

    /// <summary>
    /// Draws the consumable bar in 1920 by 1080 reference units: a detail card for the selection, a
    /// hint line, a row of cells and the armed-effects line. Each cell takes 174 units with 168
    /// drawn, so three owned items give a 522 unit row starting at (1920 - 522) / 2 = 699.
    /// </summary>
    private void DrawConsumableSelection()
    {
        if(!ConsumablesVisible)return;
        var owned=OwnedUses();string state=ConsumableState();
        if(owned.Count==0&&state.Length==0)return;
        const float width=1920f,height=1080f;
        float readableScale=Mathf.Min(Screen.width/width,Screen.height/height);
        var savedMatrix=GUI.matrix;var savedColor=GUI.color;
        GUI.matrix=Matrix4x4.Scale(Vector3.one*readableScale);
        float gameWidth=Screen.width/readableScale,gameHeight=Screen.height/readableScale;
        // Max(1, …) keeps the row width positive when nothing is owned but an armed-effects line
        // is still drawn.
        float rowWidth=Math.Max(1,owned.Count)*174,bottom=gameHeight-130;
        if(useLabel==null||useLabel.font!=interfaceFont)
        {
            useLabel=new GUIStyle(GUI.skin.label){font=interfaceFont,fontSize=19,wordWrap=true,alignment=TextAnchor.MiddleLeft,padding=new RectOffset()};
            useLabel.normal.textColor=new Color(.91f,.88f,.79f);
            useDetail=new GUIStyle(useLabel){alignment=TextAnchor.MiddleCenter,fontSize=22,richText=true};
            useHint=new GUIStyle(useLabel){fontSize=19,alignment=TextAnchor.MiddleCenter};
            useHint.normal.textColor=new Color(.82f,.76f,.6f);
            useName=new GUIStyle(useLabel){fontSize=17,alignment=TextAnchor.MiddleCenter};
            useStatus=new GUIStyle(useLabel){fontSize=18,alignment=TextAnchor.MiddleCenter};
            useStatus.normal.textColor=new Color(.55f,.86f,.8f);
        }
        if(owned.Count>0)
        {
            if(!owned.Contains(selectedUse))selectedUse=owned[0];
            var definition=ForgeEconomy.Item(selectedUse);float detailWidth=960;
            float detailX=(gameWidth-detailWidth)/2;
            string detailText="<color=#91D9CF>"+ForgeLocalization.T("use.kind_active")+"</color>   "+definition.LocalizedName
                +"   ·   "+definition.LocalizedDescription;
            // The card height is the wrapped text height at the inner width (card width minus 32
            // of side padding) plus 22 units of vertical padding.
            float detailHeight=useDetail.CalcHeight(new GUIContent(detailText),detailWidth-32)+22;
            GUI.color=new Color(.018f,.017f,.014f,.95f);
            GUI.DrawTexture(new Rect(detailX,bottom-detailHeight-37,detailWidth,detailHeight),Texture2D.whiteTexture);
            GUI.color=Color.white;
            GUI.Label(new Rect(detailX+16,bottom-detailHeight-26,detailWidth-32,detailHeight-22),detailText,useDetail);
            GUI.Label(new Rect(detailX,bottom-34,detailWidth,28),ForgeLocalization.T("use.number_hint"),useHint);
            for(int row=0;row<owned.Count;row++)
            {
                string id=owned[row];bool active=id==selectedUse;
                var rect=new Rect((gameWidth-rowWidth)/2+row*174,bottom,168,92);
                GUI.color=active?new Color(.14f,.125f,.082f,.98f):new Color(.026f,.024f,.021f,.94f);
                GUI.DrawTexture(rect,Texture2D.whiteTexture);
                if(active){GUI.color=new Color(.82f,.66f,.34f);GUI.DrawTexture(new Rect(rect.x,rect.y,rect.width,3),Texture2D.whiteTexture);}
                GUI.color=Color.white;
                // Portrait lookups are cached per id, including a null result, so a missing
                // texture is looked up only once.
                if(!usePictures.TryGetValue(id,out Texture2D picture))
                {
                    picture=Resources.Load<Texture2D>("Forge/RelicPortraits/"+id);
                    usePictures[id]=picture;
                }
                if(picture)GUI.DrawTexture(new Rect(rect.x+43,rect.y+3,58,52),picture,ScaleMode.ScaleToFit,true);
                GUI.Label(new Rect(rect.x+8,rect.y+6,25,26),useLabels[row],useLabel);
                GUI.Label(new Rect(rect.x+115,rect.y+15,50,28),"×"+Campaign.Uses(id),useLabel);
                GUI.Label(new Rect(rect.x+5,rect.y+54,158,35),ForgeEconomy.Item(id).LocalizedName,useName);
            }
        }
        if(state.Length>0)
        {
            GUI.color=Color.white;
            GUI.Label(new Rect((gameWidth-1100)/2,gameHeight-31,1100,28),state,useStatus);
        }
        GUI.matrix=savedMatrix;GUI.color=savedColor;
    }

    /// <summary>
    /// Records a cleared contract into the separate contracts document at most once: clearRecorded
    /// is set only after a successful write, so a failed write is tried again on the next call.
    /// </summary>
    public void RecordContractClear()
    {
        if(!Campaign.contractCleared||Campaign.clearRecorded)return;
        var history=ForgeSaveStore.Read<ForgeContractHistory>("contracts")??new ForgeContractHistory();
        history.clears++;history.bestRound=Math.Max(history.bestRound,Campaign.round);history.bestValue=Math.Max(history.bestValue,delivered);
        if(ForgeSaveStore.Write("contracts",history))Campaign.clearRecorded=true;
    }

    /// <summary>
    /// Continues play after a cleared contract: records the clear, asks the campaign to continue,
    /// turns saving back on, resets the dragon and player, and prepares the next round keeping
    /// stored swords.
    /// </summary>
    public void ContinueAfterClear()
    {
        if(busy||!Campaign.finished||!Campaign.contractCleared)return;
        RecordContractClear();
        if(!Campaign.ContinueContract())return;
        suspendSaving=false;saveReady=true;
        if(dragon)dragon.ResetPresentation();runComplete=false;won=false;
        player.enabled=true;player.Capture();pendingPurchase=-1;
        PrepareRound(true);RequestCheckpoint();
    }

    /// <summary>
    /// Records the clear, wipes the saved run and reloads the current scene by path.
    /// </summary>
    public void FinishContract()
    {
        if(!Campaign.contractCleared)return;
        RecordContractClear();DiscardSavedRun();
        UnityEngine.SceneManagement.SceneManager.LoadScene(
            UnityEngine.SceneManagement.SceneManager.GetActiveScene().path);
    }

    /// <summary>
    /// Called after each strike. When the struck sword asked for a duplicate and is intact, a copy
    /// is spawned behind the player, given a fresh serial and the same visuals, stripped of charge,
    /// fever, armed effects and undo links, and linked to the source through a new GUID so
    /// UndoSwordDuplicate can find it.
    /// </summary>
    private void ResolveSwordDuplicate(ForgeSword source)
    {
        if(!source.effects.duplicateRequested||source.broken||StartScreenActive)return;
        source.effects.duplicateRequested=false;
        var saved=ForgeSavedSword.Capture(source);
        // Points behind the camera, flattened onto the horizontal plane.
        Vector3 direction=Vector3.ProjectOnPlane(-view.transform.forward,Vector3.up).normalized;
        Vector3 origin=player.transform.position+Vector3.up*.55f;
        float distance=.85f;
        // The spawn distance is cut back to leave 0.22 of clearance from whatever the sphere cast
        // hits, but never below 0.15: a hit at 0.5 gives 0.28, a hit at 0.3 gives 0.15.
        if(Physics.SphereCast(origin,.2f,direction,out RaycastHit hit,distance,~0,QueryTriggerInteraction.Ignore))
            distance=Mathf.Max(.15f,hit.distance-.22f);
        var copy=Instantiate(swordPrefab,origin+direction*distance,
            Quaternion.Euler(0,view.transform.eulerAngles.y,80));
        // The captured state still holds the source's serial; replacing it before Apply keeps the
        // copy from taking the source's serial.
        saved.serial=NextSwordSerial();
        copy.Initialize(saved.serial,sound,enhancementBalance,source.visualParent,source.visualBranch,source.worldTree,source.seafood,source.funerary);
        saved.Apply(copy);copy.name="Twin seal duplicate";
        copy.effects.charge=0;copy.effects.feverUntil=0;copy.effects.feverStarted=0;
        copy.effects.bellowsHits=0;copy.effects.wardArmed=copy.effects.candleArmed=copy.effects.chalkArmed
            =copy.effects.powderArmed=copy.effects.dustArmed=false;copy.effects.oilHits=0;
        copy.effects.sharedUndo=null;copy.effects.lastCloneStrike=null;copy.effects.duplicateRequested=false;
        // Source and copy share this id: the source's lastCloneStrike and the copy's
        // cloneParentStrike, which is how an undo finds copies made by the last strike.
        string splitStrike=System.Guid.NewGuid().ToString("N");
        source.effects.lastCloneStrike=splitStrike;copy.effects.cloneParentStrike=splitStrike;
        copy.Evolution.RebuildAfterUndo();
        PlaceDuplicateOnFloor(copy);
        swords.Add(copy);
        // Collisions between every pickup collider of the copy and every player collider are
        // turned off.
        foreach(var copyCollider in copy.PickupColliders)
            foreach(var playerCollider in player.GetComponentsInChildren<Collider>())
                Physics.IgnoreCollision(copyCollider,playerCollider);
    }

    /// <summary>
    /// Places the copy on the floor and, when the room bounds are known and its pose overlaps
    /// something, moves it to a clear pose found by TrySafeSwordRelease.
    /// </summary>
    private void PlaceDuplicateOnFloor(ForgeSword copy)
    {
        copy.SetPlace(ForgeSword.Place.Floor,null);
        if(spatialSafetyReady&&!IsSwordPoseClear(copy))TrySafeSwordRelease(copy,false);
    }

    /// <summary>
    /// Destroys every copy whose cloneParentStrike matches the source's last duplicate id, then
    /// clears that id. Walking backwards keeps RemoveAt from skipping entries.
    /// </summary>
    private void UndoSwordDuplicate(ForgeSword source)
    {
        string parent=source.effects.lastCloneStrike;if(string.IsNullOrEmpty(parent))return;
        for(int index=swords.Count-1;index>=0;index--)
        {
            var copy=swords[index];
            if(copy&&copy!=source&&copy.effects.cloneParentStrike==parent)
            {
                swords.RemoveAt(index);UnityEngine.Object.Destroy(copy.gameObject);
            }
        }
        source.effects.lastCloneStrike=null;
    }

    public ForgeCampaign Campaign=>campaign??(campaign=new ForgeCampaign());
    public bool ShopPresentationReady=>shopPresentationReady;

    /// <summary>
    /// Waits 1.1 seconds, then presents the shop only if the same round is still in its shopping
    /// phase and the campaign has not finished.
    /// </summary>
    private IEnumerator RevealShop(int round)
    {
        yield return new WaitForSeconds(1.1f);
        if(Campaign.round!=round||!Campaign.shopping||Campaign.finished)yield break;
        PresentShop();
    }

    /// <summary>
    /// Reveals the shop once per round; the ready flag makes repeated calls harmless. Slots are
    /// revealed staggered by 0.12 seconds per index.
    /// </summary>
    private void PresentShop()
    {
        if(shopPresentationReady||!Campaign.shopping||Campaign.finished)return;
        shopPresentationReady=true;RefreshEconomyDisplays();
        if(sound!=null&&shopSlots.Length>0)sound.ShopOpen(shopSlots[0].transform.position);
        foreach(var slot in shopSlots)if(slot!=null)slot.Reveal(0.12f*slot.index);
    }

    /// <summary>
    /// Uses the enhancement balance table for the sword's grade unless no balance is assigned or it
    /// uses the relic deck, in which case the economy computes chances from the campaign with the
    /// sword's fever state. A null sword counts as grade 0 and not in fever.
    /// </summary>
    public ForgeChances ChancesFor(ForgeSword sword)
    {
        return enhancementBalance!=null&&!enhancementBalance.useRelicDeck
            ?enhancementBalance.GetChances(sword!=null?sword.grade:0,probabilityModifiers)
            :ForgeEconomy.Chances(sword,Campaign,sword!=null&&ForgeReworkRules.Fever(sword.effects,Time.time));
    }
    /// <summary>
    /// Advances the campaign round when not busy or issuing, then prepares the round keeping stored
    /// swords.
    /// </summary>
    public bool NextRound()
    {
        if(busy||issuingSwords||!Campaign.NextRound())return false;
        pendingPurchase=-1;PrepareRound(true);return true;
    }

    /// <summary>
    /// Buys shop offer i; the same index selects the offer and the shop slot used for sound. On an
    /// error it shows the message and a denied cue; on success it discovers the relic, clears
    /// rewind memory and pending purchase, refreshes and checkpoints.
    /// </summary>
    public bool Buy(int i)
    {
        if(busy||!shopPresentationReady)return false;
        string error=Campaign.Purchase(i);
        if(error!=null)
        {
            Notify(error,3.2f);
            if(sound)sound.PlayCue(ForgeAudio.Cue.ActionDenied,view.transform.position);
            return false;
        }
        if(StarterChoiceActive)CheckpointStarterPurchase();
        ForgeCodex.DiscoverRelic(Campaign.offers[i].id);ForgetStrike();
        pendingPurchase=-1;RefreshDisplays();GetComponent<ForgeBalanceTelemetry>()?.Purchase(false);
        if(sound!=null)sound.PlayCue(ForgeAudio.Cue.RelicAcquire,shopSlots[i].transform.position);
        RequestCheckpoint();return true;
    }

    public bool UseItem(int index)
    {
        return false;
    }

    /// <summary>
    /// Discards a shelf relic by desk index when the player is free and not at the anvil. The
    /// discard cue plays at the desk slot when one exists for that index, otherwise at the player.
    /// </summary>
    public bool RemoveShelfRelic(int index)
    {
        if(busy||issuingSwords||runComplete||StartScreenActive||TutorialActive||player.working)return false;
        if(!Campaign.RemoveRelic(index))return false;
        if(sound)sound.PlayCue(ForgeAudio.Cue.RelicDiscard,
            index>=0&&index<deskSlots.Length&&deskSlots[index]?deskSlots[index].transform.position:player.transform.position);
        ForgetStrike();pendingPurchase=-1;ClearLocalizedNotice();RefreshDisplays();
        RequestCheckpoint();return true;
    }

    private string ItemPrompt(ForgeItemSlot slot)
    {
        return "";
    }

    /// <summary>
    /// Revalues unoffered swords, then syncs the shop slots (first three indices only) and the desk
    /// slots with campaign offers and relics, including captions, visuals and codex discovery.
    /// </summary>
    private void RefreshEconomyDisplays()
    {
        // Revalue only swords that have not been offered.
        if(!StartScreenActive)
        {
            // Offered swords keep the value that TributeMotion added to delivered, which is the
            // amount Pickup later subtracts.
            foreach(var candidate in swords)
            {
                if(candidate&&!offered.Contains(candidate))ForgeEconomy.RefreshValue(candidate,Campaign,enhancementBalance);
            }
        }
        if(walletText!=null)walletText.text="";
        if(deskText!=null)deskText.text="";
        if(shopSlots!=null)
        {
            foreach(var slot in shopSlots)
            {
                // Only shop slots 0 to 2 are tied to campaign offers; other shop slots are left
                // untouched.
                if(slot==null||slot.index>=3)continue;
                ForgeOffer offer=Campaign.offers[slot.index];
                // A slot shows its offer only while shopping, after the reveal, and for an unsold
                // offer whose id is a known item.
                bool ready=Campaign.shopping&&shopPresentationReady&&offer!=null&&!offer.sold&&ForgeEconomy.Item(offer.id)!=null;
                if(slot.itemVisual!=null)slot.itemVisual.SetActive(ready);
                if(ready)
                {
                    // The price is recomputed on every refresh from the current campaign state, so
                    // it follows relics bought or removed since.
                    offer.price=Campaign.OfferPrice(ForgeEconomy.Item(offer.id));
                    ForgeCodex.DiscoverRelic(offer.id);
                }
                // While a starter relic is pending the caption reads as free instead of showing
                // the price.
                if(slot.caption!=null)slot.caption.text=ready
                    ?(Campaign.StarterRelicPending?ForgeLocalization.T("starter.free"):
                        ForgeEnhancementBalance.Money(offer.price))
                    :"";
                slot.SetRelic(ready?ForgeEconomy.Item(offer.id):null);
            }
        }
        // Discoveries made in this pass are saved through one deferred write.
        ForgeCodex.SaveDiscoveryDeferred();
        if(deskSlots!=null)
        {
            foreach(var slot in deskSlots)
            {
                // Desk slots with index 64 or higher are skipped.
                if(slot==null||slot.index>=64)continue;
                ForgeRelic relic=Campaign.relics[slot.index];
                bool filled=relic!=null&&!string.IsNullOrEmpty(relic.id);
                if(slot.itemVisual!=null)slot.itemVisual.SetActive(filled);
                if(slot.caption!=null)slot.caption.text=filled?"":"";
                slot.SetRelic(filled?ForgeEconomy.Item(relic.id):null);
            }
        }
    }

    /// <summary>
    /// Shows a plain victory card when the run was won without a dragon. While busy or locked it
    /// draws only the consumable bar, and only at the anvil. Otherwise it draws a detail panel for
    /// the focused merchant item or relic slot, or falls back to the consumable bar.
    /// </summary>
    private void DrawEconomyDetails()
    {
        if(Campaign.finished&&Campaign.won&&dragon==null)
        {
            var summary=new Rect(Screen.width*.2f,Screen.height*.25f,Screen.width*.6f,150);
            GUI.color=new Color(.04f,.03f,.02f,.95f);GUI.DrawTexture(summary,Texture2D.whiteTexture);
            GUI.color=Color.white;
            GUI.Label(summary,ForgeLocalization.F("template.victory",Campaign.highestOfferedGrade),
                new GUIStyle(promptStyle){fontSize=22});
        }
        if(busy||!player.enabled||player.actionLocked||runComplete)
        {
            if(player.working&&player.enabled&&!runComplete)DrawConsumableSelection();
            return;
        }
        string title="",detail="",prompt="";
        Color? titleColor=null;
        // Merchant items take precedence over relic slots, and only while the merchant is ready.
        if(targetMerchant!=null&&merchant!=null&&merchant.Ready)
        {
            ForgeMerchantOffer offer=targetMerchant.Offer;
            if(offer!=null&&!offer.sold)
            {
                title=offer.Name+(offer.quantity>1?"  ×"+offer.quantity:"");
                detail=offer.Detail;
                if(!offer.IsSword)title+="  <color=#91D9CF>"
                    +ForgeLocalization.T(ForgeCampaign.IsForgeUse(offer.id)?"use.kind_active":"use.kind_instant")
                    +"</color>";
                title+="    "+offer.Remaining+" / "+offer.Capacity;
                prompt=ForgeEnhancementBalance.Money(offer.price)+" G    ·    "
                    +ForgeLocalization.T("ui.hint_buy");
                // After earlier purchases of this offer the title turns red and the price
                // multiplier is appended.
                if(offer.purchases>0)
                {
                    titleColor=new Color(1f,.38f,.3f);
                    // Invariant culture with up to two decimals, so 1.5 is shown as 1.5 in every
                    // locale.
                    prompt+="    ×"+offer.PriceMultiplier.ToString("0.##",System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }
        else if(targetItem!=null)
        {
            ForgeItemDefinition definition=null;
            if(targetItem.shop)
            {
                ForgeOffer offer=Campaign.offers[targetItem.index];
                if(Campaign.shopping&&shopPresentationReady&&offer!=null&&!offer.sold)
                {
                    definition=ForgeEconomy.Item(offer.id);
                    if(definition!=null)prompt=Campaign.StarterRelicPending?ForgeLocalization.T("starter.choose")
                        :ForgeLocalization.F("ui.relic_sword_price",(int)Campaign.OfferPrice(definition))
                        +"    ·    "+ForgeLocalization.T("ui.hint_buy");
                }
            }
            else
            {
                ForgeRelic relic=Campaign.relics[targetItem.index];
                if(relic!=null)definition=ForgeEconomy.Item(relic.id);
                if(definition!=null)prompt=ForgeLocalization.T("ui.hint_discard");
            }
            if(definition!=null)
            {
                title=definition.LocalizedName;detail=ForgeReworkRules.Description(definition);
                // The dragonpardon relic gets an extra kind prefix in front of its description.
                if(definition.id=="dragonpardon")detail=ForgeLocalization.T("use.kind_vanishing")+" · "+detail;
            }
        }
        if(title.Length>0)
        {
            const float width=780;
            float readableScale=ForgeReadableUI.Scale;
            // The panel is at most 88 percent of the screen width and sits 120 scaled units above
            // the bottom edge.
            float scaledWidth=Mathf.Min(width*readableScale,Screen.width*.88f);
            float scaledHeight=ForgeReadableUI.PanelHeight(scaledWidth,title,detail,prompt);
            ForgeReadableUI.Panel(new Rect((Screen.width-scaledWidth)/2,Screen.height-120*readableScale-scaledHeight,scaledWidth,scaledHeight),title,detail,prompt,titleColor);
        }
        else DrawConsumableSelection();
    }
    /// <summary>
    /// Rerolls shop offers through the campaign, which returns an error text or null. On success it
    /// refreshes, presses the vending button, plays the reroll cue at the red button (or the first
    /// slot), and reveals slots faster than a normal reveal, 0.08 seconds per index.
    /// </summary>
    public bool RerollShop()
    {
        if(busy||!shopPresentationReady||runComplete)return false;
        string error=Campaign.Reroll(()=>UnityEngine.Random.value);
        if(error!=null)
        {
            Notify(error,2);
            if(sound)sound.PlayCue(ForgeAudio.Cue.ActionDenied,view.transform.position);
            return false;
        }
        pendingPurchase=-1;RefreshDisplays();
        if(vending!=null)vending.PressReroll();
        sound.PlayCue(ForgeAudio.Cue.ShopReroll,vending!=null&&vending.redButton!=null?vending.redButton.position:shopSlots[0].transform.position);
        foreach(var slot in shopSlots)slot.Reveal(.08f*slot.index);return true;
    }

    /// <summary>
    /// Arms a ward on the anvil sword; only possible while working at the anvil with a sword there
    /// and no tutorial or start screen active.
    /// </summary>
    public bool ArmWard()
    {
        if(busy||runComplete||StartScreenActive||TutorialActive||!player.working||OnAnvil==null)return false;
        string error=Campaign.UseConsumable("ward",OnAnvil,enhancementBalance,InFever);
        if(error!=null){Notify(error,3.2f);if(sound)sound.PlayCue(ForgeAudio.Cue.ActionDenied,view.transform.position);return false;}
        GetComponent<ForgeBalanceTelemetry>()?.Used();
        ForgetStrike();
        if(sound!=null)sound.PlayCue(ForgeAudio.Cue.WardArm,OnAnvil.transform.position);
        RefreshDisplays();RequestCheckpoint();return true;
    }

    /// <summary>
    /// R tries a rewind on any frame the cursor is captured, independent of which consumable is
    /// selected.
    /// </summary>
    private void UpdateEconomyInput()
    {
        if(Keyboard.current!=null&&player.Captured&&Keyboard.current.rKey.wasPressedThisFrame)RewindStrike();
        UpdateConsumableInput();
    }

    /// <summary>
    /// Returns one bit per kind of focused interaction, checked in the same priority order
    /// ActivateFocusedInteraction uses; shelf relics and unlisted station kinds give 0, so they
    /// never show the first-use hint.
    /// </summary>
    private int FocusedInteractionBit()
    {
        if(targetSword)return 1<<0;
        if(targetRack)return 1<<1;
        if(targetMerchant)return 1<<2;
        if(targetItem)return targetItem.shop?1<<3:0;
        if(!target)return 0;
        switch(target.kind)
        {
            case ForgeInteractable.Kind.Furnace:return 1<<5;
            case ForgeInteractable.Kind.Anvil:return 1<<6;
            case ForgeInteractable.Kind.Window:return 1<<7;
            case ForgeInteractable.Kind.Bell:return 1<<8;
            case ForgeInteractable.Kind.Reroll:return 1<<9;
            case ForgeInteractable.Kind.SwordDeposit:return 1<<10;
            default:return 0;
        }
    }

    /// <summary>
    /// The first-use hint shows in round 1 for a focused, interactable target whose bit is not yet
    /// in the campaign's firstInteractionMask.
    /// </summary>
    public bool FirstInteractionHintVisible=>
        Campaign.round==1&&!StartScreenActive&&!TutorialActive&&!busy&&!issuingSwords&&!runComplete
        &&player.enabled&&!player.actionLocked&&player.Captured&&!player.working
        &&OutlineTarget()!=null&&FocusedInteractionBit()!=0
        &&(Campaign.firstInteractionMask&FocusedInteractionBit())==0;

    /// <summary>
    /// Runs the action for whatever is focused, in priority order merchant item, rack, sword, shelf
    /// item, then station kind, and reports whether it was accepted. In round 1 an accepted action
    /// records its bit so the hint for that kind stops showing.
    /// </summary>
    public bool ActivateFocusedInteraction()
    {
        if(busy||runComplete||StartScreenActive||TutorialActive||player.working)return false;
        int bit=FocusedInteractionBit();
        bool accepted=false;
        if(targetMerchant)accepted=BuyMerchant(targetMerchant.index);
        else if(targetRack)accepted=Rack(targetRack);
        else if(targetSword)accepted=Pickup(targetSword);
        else if(targetItem)accepted=targetItem.shop?Buy(targetItem.index):UseItem(targetItem.index);
        else if(target)
        {
            switch(target.kind)
            {
                case ForgeInteractable.Kind.Anvil:accepted=EnterAnvil();break;
                case ForgeInteractable.Kind.Furnace:accepted=HeatHeld();break;
                // Deliver returns nothing; StartCoroutine runs TributeMotion up to its first
                // yield, which has already called Lock(true), so busy shows whether the delivery
                // started.
                case ForgeInteractable.Kind.Window:Deliver();accepted=busy;break;
                case ForgeInteractable.Kind.Bell:accepted=EndRound();break;
                case ForgeInteractable.Kind.Reroll:accepted=RerollShop();break;
                case ForgeInteractable.Kind.SwordDeposit:accepted=DepositHeldSword();break;
            }
        }
        // The mask is saved with the run through a checkpoint.
        if(accepted&&Campaign.round==1)
        {
            Campaign.firstInteractionMask|=bit;RequestCheckpoint();
        }
        return accepted;
    }

    /// <summary>
    /// Draws a bobbing outlined square with an E just below the screen centre; at 1080p it is 48
    /// pixels wide with a 2 pixel border.
    /// </summary>
    private void DrawFirstInteractionHint()
    {
        if(!FirstInteractionHintVisible)return;
        float scale=Mathf.Min(Screen.width/1920f,Screen.height/1080f);
        float size=48*scale;
        var box=new Rect((Screen.width-size)*.5f,Screen.height*.57f+Mathf.Sin(Time.time*2.5f)*6*scale,size,size);
        Color saved=GUI.color;GUI.color=new Color(.94f,.88f,.72f,.85f);
        float line=2*scale;
        GUI.DrawTexture(new Rect(box.x,box.y,box.width,line),Texture2D.whiteTexture);
        GUI.DrawTexture(new Rect(box.x,box.yMax-line,box.width,line),Texture2D.whiteTexture);
        GUI.DrawTexture(new Rect(box.x,box.y,line,box.height),Texture2D.whiteTexture);
        GUI.DrawTexture(new Rect(box.xMax-line,box.y,line,box.height),Texture2D.whiteTexture);
        GUI.Label(box,"E",new GUIStyle(promptStyle){fontSize=Mathf.RoundToInt(29*scale),alignment=TextAnchor.MiddleCenter,padding=new RectOffset()});
        GUI.color=saved;
    }

    /// <summary>
    /// Buys merchant offer index. The campaign first checks the purchase (empty hands passed as a
    /// flag); for sword offers the special prefab sets must hold 11 entries with the needed one
    /// present, then a sword is spawned at the merchant item with the offered grade. The purchase
    /// is then committed, and a spawned sword is destroyed if the commit fails. Sword purchases go
    /// straight into the player's hands.
    /// </summary>
    public bool BuyMerchant(int index)
    {
        if(busy||runComplete||merchant==null||!merchant.Ready)return false;
        string error=Campaign.MerchantPurchaseError(index,Held==null);
        if(error!=null){Notify(error,3.2f);if(sound)sound.PlayCue(ForgeAudio.Cue.ActionDenied,view.transform.position);return false;}
        var offer=Campaign.merchantOffers[index];ForgeSword purchased=null;
        if(offer.IsSword)
        {
            var catalog=Resources.Load<ForgeSwordEvolutionSet>("Forge/SwordEvolution");
            if(offer.id=="worldtree"&&(catalog.worldTreePrefabs==null||catalog.worldTreePrefabs.Length!=11
                ||!catalog.worldTreePrefabs[0]))
                {Notify(ForgeLocalization.T("debug.729505d441"),3.2f);return false;}
            // The funerary prefab entry is grade / 2 clamped to 0 to 10: grade 7 checks entry 3,
            // grade 25 checks entry 10.
            if(offer.id=="funerary"&&(catalog.funeraryPrefabs==null||catalog.funeraryPrefabs.Length!=11
                ||!catalog.funeraryPrefabs[Mathf.Clamp(offer.grade/2,0,10)]))
                {Notify(ForgeLocalization.T("debug.729505d441"),3.2f);return false;}
            purchased=Instantiate(swordPrefab,merchant.Items[index].transform.position,Quaternion.identity);
            purchased.name="Merchant purchase / "+offer.id;
            purchased.Initialize(NextSwordSerial(),sound,enhancementBalance,appearanceRandom.Next(3),appearanceRandom.Next(2),
                offer.id=="worldtree",offer.id=="seafood",offer.id=="funerary");
            purchased.grade=offer.grade;ForgeEconomy.RefreshValue(purchased,Campaign,enhancementBalance);
            purchased.Evolution.SyncAppearance();purchased.SetPlace(ForgeSword.Place.Floor,null);
        }
        // The earlier call only checks; this one commits.
        error=Campaign.PurchaseMerchant(index,Held==null);
        if(error!=null)
        {
            if(purchased)Destroy(purchased.gameObject);
            Notify(error,3.2f);return false;
        }
        ForgetStrike();if(!offer.IsSword)ForgeCodex.DiscoverRelic(offer.id);
        if(ForgeCampaign.IsInstantPurchase(offer.id))merchant.InstantPurchaseFX(index);
        if(offer.id=="oblivion")
            GetComponent<ForgeUnlockPresentation>()?.Bonus("oblivion","notice.anger");
        merchant.Sold(index);GetComponent<ForgeBalanceTelemetry>()?.Purchase(true);
        // A bought sword is tracked, discovered and lifted into the hands through Pickup; other
        // purchases play a cue chosen by offer id.
        if(purchased)
        {
            swords.Add(purchased);ForgeCodex.Discover(purchased);Pickup(purchased);
        }
        else if(sound)sound.PlayCue(offer.id=="oblivion"?ForgeAudio.Cue.OblivionSmash
            :offer.id=="delivery"?ForgeAudio.Cue.DispatchSwoosh:ForgeAudio.Cue.RelicAcquire,
            merchant.Items[index].transform.position);
        RefreshDisplays();RequestCheckpoint();return true;
    }

    /// <summary>
    /// The document name for the run comes from the selected slot, which starts as 1 and is
    /// replaced in Start by the stored selection.
    /// </summary>
    public string RunDocument=>ForgeSaveSlots.Document(SaveSlot);
    public int SaveSlot{get;private set;}=1;
    public bool SelectSaveSlot(int slot)
    {
        // Slot changes are allowed only on the start screen before the first strike succeeded, for
        // a slot from 1 to ForgeSaveSlots.Count that is not protected.
        if(!StartScreenActive||busy||startScreenSucceeded||slot<1||slot>ForgeSaveSlots.Count)return false;
        ForgeSaveStore.Read<ForgeSavedRun>(ForgeSaveSlots.Document(slot));
        if(ForgeSaveStore.IsProtected(ForgeSaveSlots.Document(slot)))return false;
        ForgeSaveSlots.Select(slot);SaveSlot=slot;return true;
    }
    /// <summary>
    /// Saving requires a live run that is not restoring, suspended, locked, issuing, on the start
    /// screen, in the tutorial, or finished.
    /// </summary>
    public bool CanSaveRun=>!suspendSaving&&saveReady&&!restoringSave&&!StartScreenActive&&!TutorialActive&&!busy&&!issuingSwords&&!runComplete&&!Campaign.finished;
    public bool HasSavedRun=>ValidSave(ForgeSaveStore.Read<ForgeSavedRun>(RunDocument));

    /// <summary>
    /// A run is restorable only when the document is present, active, passes
    /// ForgeSaveValidation.ValidRun and its campaign has not finished.
    /// </summary>
    private static bool ValidSave(ForgeSavedRun data)
    {
        return data!=null&&data.active&&ForgeSaveValidation.ValidRun(data)&&!data.campaign.finished;
    }

    /// <summary>
    /// Only raises a flag; the next LateUpdate writes when saving is allowed.
    /// </summary>
    public void RequestCheckpoint(){checkpointRequested=true;}

    /// <summary>
    /// Called from Lock(true) before busy is set, because CanSaveRun requires busy to be false; if
    /// the write cannot start, the request stays raised for LateUpdate.
    /// </summary>
    private void QueueRunSave()
    {
        checkpointRequested=true;
        if(CanSaveRun&&!ForgeSaveStore.DeferredBusy
            &&ForgeSaveStore.WriteDeferred(RunDocument,CaptureRun()))
        {
            checkpointRequested=false;nextCheckpoint=Time.unscaledTime+2;
        }
    }

    /// <summary>
    /// Order matters here: positions are recovered before anything is captured, a new run becomes
    /// saveable once its first swords exist, pending deferred writes are flushed, and then at most
    /// one new deferred write is started, on request or every two seconds.
    /// </summary>
    private void LateUpdate()
    {
        RecoverSpatialState();
        // A fresh contract becomes checkpointable once its first swords exist.
        if(!suspendSaving&&!saveReady&&!StartScreenActive&&!TutorialActive&&!issuingSwords&&!busy
            &&swords.Count>0)saveReady=true;
        // Flushing is skipped while a deferred write is still in progress.
        if(!ForgeSaveStore.DeferredBusy)ForgeSaveStore.FlushDeferred();
        ForgeCodex.SaveDiscoveryDeferred();
        if(!CanSaveRun||ForgeSaveStore.DeferredBusy)return;
        if(checkpointRequested||Time.unscaledTime>=nextCheckpoint)
        {
            if(ForgeSaveStore.WriteDeferred(RunDocument,CaptureRun()))
            {
                checkpointRequested=false;nextCheckpoint=Time.unscaledTime+2;
            }
        }
    }

    /// <summary>
    /// Writes the run immediately. It returns true when saving is not allowed, so the pause and
    /// quit handlers treat "nothing to save" as success; false means the write itself failed.
    /// </summary>
    public bool SaveRunNow()
    {
        if(!CanSaveRun)return true;
        if(ForgeSaveStore.Write(RunDocument,CaptureRun()))
        {
            checkpointRequested=false;nextCheckpoint=Time.unscaledTime+2;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds a save snapshot of the run. The campaign goes through a JsonUtility round trip, which
    /// yields a separate object, so later play does not change the snapshot. The strike cooldown is
    /// stored as remaining seconds, and each sword records its rack slot, its tribute index and
    /// whether it holds the strike memory.
    /// </summary>
    public ForgeSavedRun CaptureRun()
    {
        RecoverSpatialState();
        ForgeCodex.ObserveRelics(Campaign);
        var run=new ForgeSavedRun
        {
            active=true,
            campaign=JsonUtility.FromJson<ForgeCampaign>(JsonUtility.ToJson(Campaign)),
            playerEye=view.transform.position,playerRotation=view.transform.rotation,
            working=player.working,fov=view.fieldOfView,
            cooldown=Mathf.Max(0,nextStrike-Time.time),
            delivered=delivered,ordersLeft=ordersLeft,pendingPurchase=pendingPurchase,
            random=UnityEngine.Random.state,
            gateBroken=dragon&&dragon.Gate&&dragon.Gate.Broken,
            gateCenter=dragon&&dragon.Gate?dragon.Gate.SavedCenter:0
        };
        // Destroyed entries are skipped, so positions in run.swords can differ from positions in
        // swords; the memory index below uses the run.swords position, which is also the order
        // RestoreSavedRun rebuilds.
        foreach(var sword in swords)
        {
            if(!sword)continue;
            ForgeCodex.Discover(sword,false);
            var item=ForgeSavedSword.Capture(sword);
            for(int slot=0;slot<rackSlots.Length;slot++)
                if(rackSlots[slot].sword==sword)item.rack=slot;
            // IndexOf returns -1 for swords not offered; RestoreSavedRun treats only values of 0
            // or more as tribute slots.
            item.tribute=offered.IndexOf(sword);
            run.swords.Add(item);
            if(strikeMemory!=null&&strikeMemory.sword==sword)
            {
                run.memory=new ForgeSavedMemory{swordIndex=run.swords.Count-1,before=strikeMemory.ExportBefore(),
                    insured=strikeMemory.Insured,grudge=strikeMemory.Grudge,
                    delivered=memoryDelivered,orders=memoryOrders};
            }
        }
        return run;
    }

    /// <summary>
    /// Overwrites the run document with an empty run after allowing an explicit reset. When that
    /// write succeeds saving is suspended, so autosave does not write the run back.
    /// </summary>
    public bool DiscardSavedRun()
    {
        ForgeSaveStore.AllowExplicitReset(RunDocument);
        bool cleared=ForgeSaveStore.Write(RunDocument,new ForgeSavedRun());
        if(cleared){suspendSaving=true;saveReady=false;}
        return cleared;
    }

    /// <summary>
    /// Rebuilds a saved run in place while the player is locked: adopts and migrates the campaign,
    /// destroys current swords, renumbers duplicate serials, respawns swords into their places,
    /// restores the player, cooldown and strike memory, waits for the dragon gate if it was broken,
    /// then restores the random state and unlocks.
    /// </summary>
    public IEnumerator RestoreSavedRun(ForgeSavedRun data)
    {
        if(!ValidSave(data))yield break;
        restoringSave=true;saveReady=false;suspendSaving=false;busy=true;
        player.enabled=false;player.actionLocked=true;
        campaign=data.campaign;campaign.Record=campaign.Record??new ForgeRunRecord();
        campaign.MigrateContract();campaign.MigrateRelics();campaign.MigrateConsumables();
        campaign.RefreshMerchantPrices();
        ForgeCodex.ObserveRelics(campaign);
        delivered=data.delivered;ordersLeft=data.ordersLeft;pendingPurchase=-1;
        quota=Campaign.Quota;runComplete=false;won=false;

        foreach(var old in swords)if(old){old.gameObject.SetActive(false);Destroy(old.gameObject);}
        swords.Clear();offered.Clear();Held=null;OnAnvil=null;
        foreach(var rack in rackSlots)rack.sword=null;ForgetStrike();
        // The first sword with a serial keeps it; later duplicates get the lowest number from 1 up
        // not yet taken. Serials 1, 1, 3 become 1, 2, 3, and 1, 1, 2 become 1, 2, 3 because the
        // third sword's 2 is already taken.
        var usedSerials=new HashSet<int>();
        int nextMigratedSerial=1;
        for(int index=0;index<data.swords.Count;index++)
        {
            var old=data.swords[index];
            if(usedSerials.Add(old.serial))continue;
            while(usedSerials.Contains(nextMigratedSerial))nextMigratedSerial++;
            old.serial=nextMigratedSerial;usedSerials.Add(nextMigratedSerial);
            // The strike memory's snapshot follows its sword's new serial so it still matches
            // after renumbering.
            if(data.memory!=null&&data.memory.swordIndex==index&&data.memory.before!=null)
                data.memory.before.serial=old.serial;
        }
        foreach(var saved in data.swords)
        {
            var sword=Instantiate(swordPrefab,saved.position,saved.rotation);
            sword.name="Restored sword "+saved.serial;
            sword.Initialize(saved.serial,sound,enhancementBalance,saved.visualParent,saved.visualBranch,saved.worldTree,saved.seafood,saved.funerary);
            saved.Apply(sword);swords.Add(sword);
            if(!sword.broken)sword.Evolution.SyncAppearance();
            Transform socket=null;
            // Held and anvil swords take their socket; a valid rack index overrides this with the
            // rack's socket.
            if(saved.place==ForgeSword.Place.Held){Held=sword;socket=carrySocket;}
            if(saved.place==ForgeSword.Place.Anvil){OnAnvil=sword;socket=anvilSocket;}
            if(saved.rack>=0&&saved.rack<rackSlots.Length){rackSlots[saved.rack].sword=sword;socket=rackSlots[saved.rack].socket;}
            if(saved.tribute>=0){
                // Tribute rests are requested in index order up to the saved one, so extra rests are
                // created in order, and moved to the saved pose rather than re-fitted.
                for(int rest=0;rest<saved.tribute;rest++)TributeRest(rest);
                socket=TributeRest(saved.tribute);
                socket.SetPositionAndRotation(saved.position,saved.rotation);offered.Add(sword);
            }
            // The saved world pose is applied after SetPlace; held and anvil swords then snap to
            // their socket's origin.
            sword.SetPlace(saved.place,socket);
            sword.transform.SetPositionAndRotation(saved.position,saved.rotation);
            if(socket&&(saved.place==ForgeSword.Place.Held||saved.place==ForgeSword.Place.Anvil))
            {sword.transform.localPosition=Vector3.zero;sword.transform.localRotation=Quaternion.identity;}
            // Broken swords on tribute rests get their scrap pieces rebuilt.
            if(saved.broken&&saved.tribute>=0)sword.GetComponent<ForgeScrapVisual>().Build(sword);
            sword.gameObject.SetActive(saved.active);
            // Saved velocities are only given back to bodies that are not kinematic.
            if(!sword.body.isKinematic)
            {
                sword.body.linearVelocity=saved.velocity;
                sword.body.angularVelocity=saved.angularVelocity;
            }
            // Collisions between each restored sword's colliders and the player's collider are
            // turned off.
            foreach(var collider in sword.GetComponentsInChildren<Collider>())Physics.IgnoreCollision(collider,player.GetComponent<Collider>());
        }

        // A run saved at the anvil puts the player back at the work stand with the hammer raised;
        // otherwise the hammer is parked.
        player.AdoptViewPose(data.playerEye,data.playerRotation);view.fieldOfView=data.fov;
        if(data.working)
        {
            player.Place(workStand.position,workStand.eulerAngles.y);
            player.BeginWork(workStand);hammer.SetPositionAndRotation(hammerReady.position,hammerReady.rotation);
        }
        else hammer.SetPositionAndRotation(hammerPark.position,hammerPark.rotation);
        // Passing true runs the player and sword checks even though busy is still set.
        RecoverSpatialState(true);
        // The remaining cooldown is measured from the current Time.time.
        nextStrike=Time.time+data.cooldown;
        if(data.memory!=null&&!ForgeSaveValidation.EmptyMemory(data.memory)
            &&data.memory.swordIndex>=0&&data.memory.swordIndex<swords.Count)
        {
            strikeMemory=ForgeStrikeMemory.Import(swords[data.memory.swordIndex],data.memory);
            memoryDelivered=data.memory.delivered;memoryOrders=data.memory.orders;
        }
        // Yields a frame at a time until the gate is ready, then reapplies its damage; the player
        // stays locked until then.
        if(dragon&&dragon.Gate&&data.gateBroken)
        {
            while(!dragon.Gate.Ready)yield return null;
            dragon.Gate.RestoreDamage(data.gateCenter);
        }
        if(merchant)merchant.RestoreTrading();
        shopPresentationReady=Campaign.shopping;
        foreach(var rack in rackSlots)rack.Refresh();
        WalletHUD.ResetDisplay();RefreshDisplays();
        // The random state is restored last, so any UnityEngine.Random draws made while rebuilding
        // do not shift the saved sequence.
        UnityEngine.Random.state=data.random;
        player.enabled=true;player.actionLocked=false;player.Capture();
        busy=false;restoringSave=false;saveReady=true;
        // The periodic timer restarts two seconds out with no pending request, so restoring does
        // not immediately save.
        checkpointRequested=false;nextCheckpoint=Time.unscaledTime+2;
    }

    /// <summary>
    /// Writes the run immediately when the application is paused.
    /// </summary>
    private void OnApplicationPause(bool pause){if(pause)SaveRunNow();}
    private void OnApplicationQuit()
    {
        SaveRunNow();ForgeSaveStore.FlushDeferred();ForgeCodex.Flush();ForgeUserSettings.Save();
    }

    /// <summary>
    /// A rewind needs a charge, a restorable memory, and either the remembered sword still on the
    /// anvil, or an empty anvil because that sword broke.
    /// </summary>
    public bool CanRewind=>!busy&&!runComplete&&player.working&&Campaign.rewindCharges>0
        &&strikeMemory!=null&&strikeMemory.sword!=null&&strikeMemory.CanRestore(Campaign)
        &&(OnAnvil==strikeMemory.sword||(OnAnvil==null&&strikeMemory.sword.broken));

    /// <summary>
    /// A snapshot is kept only while rewind charges remain; otherwise any old one is dropped. The
    /// delivered total and orders left are recorded either way.
    /// </summary>
    private void RememberStrike(ForgeSword sword)
    {
        strikeMemory=Campaign.rewindCharges>0?new ForgeStrikeMemory(sword,Campaign):null;
        memoryDelivered=delivered;memoryOrders=ordersLeft;
    }

    private void ForgetStrike(){strikeMemory=null;}

    /// <summary>
    /// Spends a charge and takes the memory before starting the motion, so the same memory cannot
    /// be rewound twice.
    /// </summary>
    public bool RewindStrike()
    {
        if(!CanRewind)
        {
            if(!busy&&sound)sound.PlayCue(ForgeAudio.Cue.ActionDenied,view.transform.position);
            return false;
        }
        // Copying the memory into a local before clearing the field lets the coroutine keep it
        // while the field no longer offers it.
        var memory=strikeMemory;strikeMemory=null;
        Campaign.rewindCharges--;GetComponent<ForgeBalanceTelemetry>()?.Used();
        StartCoroutine(RewindMotion(memory));return true;
    }

    /// <summary>
    /// Plays the rewind and restores the remembered sword onto the anvil: copies from the last
    /// strike are destroyed, the sword leaves the offered list, delivered and orders left return to
    /// their remembered values, scrap is removed, and for a broken sword nine steel pieces fly back
    /// onto the anvil over 0.55 seconds before the memory is applied.
    /// </summary>
    private IEnumerator RewindMotion(ForgeStrikeMemory memory)
    {
        Lock(true);rewards.Clear();sound.ResetFeedback();impactFeedback.Clear();anvilDisplay.ResetForRound();
        // brokenAway is read before the restore changes the sword, and decides whether returning
        // pieces are shown.
        var sword=memory.sword;bool brokenAway=sword.broken;
        UndoSwordDuplicate(sword);
        offered.Remove(sword);delivered=memoryDelivered;ordersLeft=memoryOrders;
        var scrap=sword.GetComponent<ForgeScrapVisual>();if(scrap)scrap.RemovePieces();
        sword.gameObject.SetActive(false);
        var clockPrefab=Resources.Load<GameObject>("Forge/Relics/rewind");
        GameObject clock=null;
        if(clockPrefab)
        {
            clock=Instantiate(clockPrefab,anvilSocket.position+Vector3.up*.3f,view.transform.rotation);
            clock.transform.localScale=Vector3.one*.6f;
        }
        sound.PlayCue(ForgeAudio.Cue.WardArm,anvilSocket.position);
        var returning=new GameObject[9];var starts=new Vector3[9];
        if(brokenAway)
        {
            for(int index=0;index<returning.Length;index++)
            {
                var piece=GameObject.CreatePrimitive(PrimitiveType.Cube);piece.name="Returning steel";
                Destroy(piece.GetComponent<Collider>());
                piece.transform.localScale=new Vector3(0.065f,0.012f,0.035f);
                piece.GetComponent<Renderer>().sharedMaterial=sword.steel.sharedMaterial;
                // Pieces start on a 3 by 3 grid below the anvil: index 5 sits at x = (5 % 3 - 1) ×
                // 0.4 = 0.4 and z = (5 / 3 - 1) × 0.22 = 0.
                starts[index]=anvilSocket.position+new Vector3((index%3-1)*.4f,-.35f,(index/3-1)*.22f);
                returning[index]=piece;
            }
        }
        for(float t=0;t<.55f;t+=Time.deltaTime)
        {
            float k=Mathf.SmoothStep(0,1,t/.55f);
            if(clock)clock.transform.Rotate(0,0,-Time.deltaTime*380,Space.World);
            for(int index=0;index<returning.Length;index++)if(returning[index])
            {
                // Each piece ends spread along x by 0.025 per index (index 0 at -0.1, index 8 at
                // +0.1) and arcs up to 0.12 at mid-flight.
                returning[index].transform.position=Vector3.Lerp(starts[index],anvilSocket.position
                    +Vector3.right*((index-4)*.025f),k)+Vector3.up*(Mathf.Sin(k*Mathf.PI)*.12f);
                returning[index].transform.rotation=Quaternion.Euler(index*27*(1-k),index*53*(1-k),0);
            }
            yield return null;
        }
        foreach(var piece in returning)if(piece)Destroy(piece);
        if(clock)Destroy(clock);
        // The memory is applied only after the animation, and the sword is reactivated on the
        // anvil with its evolution and visual components re-enabled.
        memory.Restore(Campaign,Time.time);OnAnvil=sword;
        sword.SetPlace(ForgeSword.Place.Anvil,anvilSocket);
        sword.transform.SetPositionAndRotation(anvilSocket.position,anvilSocket.rotation);
        sword.gameObject.SetActive(true);
        if(sword.Evolution){sword.Evolution.enabled=true;sword.Evolution.RebuildAfterUndo();}
        var visual=sword.GetComponent<ForgeSwordVisual>();if(visual)visual.enabled=true;
        // A 0.15 second cooldown follows the rewind before the next strike.
        nextStrike=Time.time+.15f;flash=.8f;player.RewardKick(.3f);Lock(false);RefreshDisplays();
        if(InFever)rewards.FeverStarted();
    }
    public double wallet{get{return Campaign.wallet;}set{Campaign.wallet=value;}}
    public System.Collections.Generic.IReadOnlyList<ForgeSword> Offered=>offered;
    /// <summary>
    /// The anvil sword is preferred; with an empty anvil the chances are shown for the held sword.
    /// </summary>
    public ForgeChances CurrentChances=>ChancesFor(OnAnvil!=null?OnAnvil:Held);
    public ForgeSword FocusedSword=>targetSword;
    public ForgeInteractable FocusedStation=>target;
    public ForgeSword Held{get;private set;}
    public ForgeSword OnAnvil{get;private set;}
    public event System.Action<ForgeStrikeResult> StrikeResolved;
    public IReadOnlyList<ForgeSword> Swords=>swords;
    public bool Busy=>busy;
    public bool StrikeReady=>!busy&&Time.time>=nextStrike;
    public float LastHammerContactError{get;private set;}
    /// <summary>
    /// Returns the smallest positive serial not used by any live sword: with serials 1, 2 and 4 it
    /// returns 3.
    /// </summary>
    private int NextSwordSerial()
    {
        var used=new HashSet<int>();
        foreach(var item in swords)if(item)used.Add(item.serial);
        int serial=1;
        while(used.Contains(serial))serial++;
        return serial;
    }
    public bool IssuingSwords=>issuingSwords;
    public ForgeWalletHUD WalletHUD{get;private set;}
    /// <summary>
    /// True only while the anvil sword's fever is running at the current time.
    /// </summary>
    public bool InFever=>OnAnvil!=null&&ForgeReworkRules.Fever(OnAnvil.effects,Time.time);
    public bool LastStrikeAcceptedInFever{get;private set;}

    /// <summary>
    /// Prepares the mod hooks, finds the room bounds, loads the selected save slot and adds every
    /// helper component, then opens the start screen only when a sword prefab and a balance are
    /// assigned; otherwise a 20 second setup notice is shown.
    /// </summary>
    private void Start()
    {
        ForgeSlotsMod.Prepare(this);
        InitializeSpatialSafety();
        SaveSlot=ForgeSaveSlots.Selected;
        gameObject.AddComponent<ForgeSettingsRuntime>();
        ForgeAchievements.Initialize();
        gameObject.AddComponent<ForgeUnlockPresentation>().Initialize(this);
        gameObject.AddComponent<ForgeSteamAchievements>();
        gameObject.AddComponent<ForgeLanguageMenu>().Initialize(this);
        gameObject.AddComponent<ForgeBalanceTelemetry>().Initialize(this);
        gameObject.AddComponent<ForgeContractOutlook>().Initialize(this);
        gameObject.AddComponent<ForgeSceneLocalization>().Initialize(this);
        selection=gameObject.AddComponent<ForgeInteractionOutline>();
        rewards=gameObject.AddComponent<ForgeRewardPresentation>();
        rewards.Initialize(this);impactFeedback=gameObject.AddComponent<ForgeImpactFeedback>();impactFeedback.Initialize(this);
        gameObject.AddComponent<ForgeFeverPresentation>().Initialize(this);
        gameObject.AddComponent<ForgeVisualAtmosphere>().Initialize(this);
        WalletHUD=gameObject.AddComponent<ForgeWalletHUD>();
        WalletHUD.Initialize(this);
        if(swordPrefab!=null&&enhancementBalance!=null)BeginStartScreen();
        else Notify("Tribute scene setup is required.",20);
    }

    /// <summary>
    /// Input is checked in order: recovery screen, debug console or language menu, start screen,
    /// tutorial. A live run then ticks the run timer, finishes expired fevers, handles consumable
    /// and station input, and updates furnace light, flash and anvil glow.
    /// </summary>
    private void Update()
    {
        if(startRecoveryRequired)return;
        if(ForgeDebugConsole.BlocksInput||ForgeLanguageMenu.IsOpen)
            return;
        if(StartScreenActive)
        {
            UpdateStartScreen();
            return;
        }
        if(TutorialActive)
        {
            if(StarterChoiceActive)UpdateStarterChoice();
            return;
        }
        ForgeAchievements.ObserveRun(Campaign);
        // Run time keeps counting after the campaign finishes only while the dragon's tail death
        // allows free movement.
        if(!Campaign.finished||dragon&&dragon.TailDeath&&dragon.TailDeath.FreeMovement)
            Campaign.Record.seconds+=Time.deltaTime;
        foreach(var sword in swords)
        {
            // While busy the anvil sword is left alone here; Strike calls FinishFever itself
            // before each blow.
            if(sword!=null&&!(sword==OnAnvil&&busy)&&!StartScreenActive&&!TutorialActive
                &&ForgeEconomy.FinishFever(sword,Campaign,enhancementBalance,Time.time))
            {
                Campaign.Record.Observe(sword);ForgeCodex.Discover(sword);
                if(sword.effects.feverEndBonus>0)
                {
                    if(sword.Evolution)sword.Evolution.SyncAppearance();
                    // The reward presentation is given the last proc in the sword's list; the end
                    // bonus is then cleared so it is reported once.
                    if(sword==OnAnvil&&rewards)rewards.DeferredProc(sword.effects.procs[sword.effects.procs.Count-1]);
                    sword.effects.feverEndBonus=0;
                }
                RefreshDisplays();
            }
        }
        UpdateEconomyInput();
        var keyboard=Keyboard.current;
        var mouse=Mouse.current;
        // At the anvil, E leaves taking the sword, right mouse leaves without it, and left mouse
        // strikes. Away from it, right mouse drops a held sword, otherwise E uses the focused
        // target, and X discards a focused shelf relic or cancels a pending purchase.
        if(player.working)
        {
            ClearTarget();
            if(!busy&&keyboard!=null&&keyboard.eKey.wasPressedThisFrame) LeaveAnvil(true);
            else if(!busy&&mouse!=null&&mouse.rightButton.wasPressedThisFrame) LeaveAnvil(false);
            // The first mouse button that captured or relocked the cursor
            // must never be interpreted as a hammer blow.
            else if(!busy&&player.Captured&&!player.capturedThisFrame
                &&mouse!=null&&mouse.leftButton.wasPressedThisFrame) Strike();
        }
        else
        {
            UpdateTarget();
            if(!busy&&player.Captured&&mouse!=null&&mouse.rightButton.wasPressedThisFrame&&Held!=null) DropHeldSword();
            else if(!busy&&player.Captured&&keyboard!=null&&keyboard.eKey.wasPressedThisFrame)
                ActivateFocusedInteraction();
            if(!busy&&player.Captured&&keyboard!=null&&keyboard.xKey.wasPressedThisFrame)
            {
                if(targetItem!=null&&!targetItem.shop)RemoveShelfRelic(targetItem.index);
                else if(pendingPurchase>=0){pendingPurchase=-1;ClearLocalizedNotice();RequestCheckpoint();}
            }
        }
        // The furnace flickers between 94 and 106 percent and dims to half as the merchant's
        // presence reaches 1: at presence 1 the default 24 drops to about 12.
        if(furnaceLight!=null)furnaceLight.intensity=furnaceIntensity*(.94f+Mathf.PerlinNoise(Time.time*2,13)*.12f)*Mathf.Lerp(1,.5f,merchant?merchant.Presence:0);
        flash=Mathf.MoveTowards(flash,0,Time.deltaTime*9);
        if(OnAnvil!=null)
        {
            OnAnvil.SetGlow(OnAnvil.ForgeHeat);
            if(anvilDisplay!=null)anvilDisplay.ShowRuntimeState(OnAnvil,InFever);
        }
        if(selection!=null)selection.Select(OutlineTarget());
    }

    /// <summary>
    /// Aims from the screen centre, and only while the cursor is captured.
    /// </summary>
    private void UpdateTarget()
    {
        if(!player.Captured){ClearTarget();return;}
        RefreshInteractionTarget(view.ViewportPointToRay(new Vector3(.5f,.5f,0)));
    }

    /// <summary>
    /// Returns the transform to outline only when using it would do something now: for example the
    /// furnace only with an unheated held sword when heating is still needed, and the anvil only
    /// when it holds a sword or the held sword is ready for it.
    /// </summary>
    private Transform OutlineTarget()
    {
        if(busy||runComplete||!player.Captured)return null;
        if(targetSword!=null)return targetSword.transform;
        if(targetMerchant!=null)
        {
            if(merchant==null||!merchant.Ready||targetMerchant.Offer.sold)return null;
            return targetMerchant.model;
        }
        if(targetItem!=null)
        {
            bool available=targetItem.shop
                ?shopPresentationReady&&Campaign.offers[targetItem.index]!=null
                    &&!Campaign.offers[targetItem.index].sold
                    &&!string.IsNullOrEmpty(Campaign.offers[targetItem.index].id)
                :!string.IsNullOrEmpty(Campaign.relics[targetItem.index]?.id);
            return available?targetItem.transform:null;
        }
        if(targetRack!=null)return Held!=null||targetRack.sword!=null?targetRack.transform:null;
        if(target==null)return null;
        if(target.kind==ForgeInteractable.Kind.Ledger
            ||target.kind==ForgeInteractable.Kind.Vent
            ||target.kind==ForgeInteractable.Kind.Relic)return null;
        if(target.kind==ForgeInteractable.Kind.Furnace
            &&(Held==null||Held.heated||Campaign.NoHeatingRequired))return null;
        if(target.kind==ForgeInteractable.Kind.Window&&Held==null)return null;
        if(target.kind==ForgeInteractable.Kind.SwordDeposit&&Held==null)return null;
        if(target.kind==ForgeInteractable.Kind.Anvil&&OnAnvil==null
            &&(Held==null||(!Held.heated&&!Campaign.NoHeatingRequired)))return null;
        return target.transform;
    }

    /// <summary>
    /// Casts from the view and takes the nearest collider that is neither a sword nor part of the
    /// player. Within Reach it fills the rack, item, station and merchant targets. Swords are then
    /// tested against the distance of that nearest blocker; a hit sword wins and clears every other
    /// target.
    /// </summary>
    public void RefreshInteractionTarget(Ray ray)
    {
        ClearTarget();if(ray.direction.sqrMagnitude<0.001f)return;ray.direction=ray.direction.normalized;
        float distance=SwordPickupReach;Collider nearest=null;
        int count=Physics.RaycastNonAlloc(ray,pickupHits,SwordPickupReach,~0,QueryTriggerInteraction.Collide);
        // RaycastNonAlloc reports at most the buffer length, so a full buffer may have dropped
        // hits and the complete set is fetched with RaycastAll.
        var hits=count==pickupHits.Length?Physics.RaycastAll(ray,SwordPickupReach,~0,QueryTriggerInteraction.Collide):pickupHits;
        if(hits!=pickupHits)count=hits.Length;
        for(int index=0;index<count;index++)
        {
            var hit=hits[index];
            if(hit.collider.GetComponentInParent<ForgeSword>()) continue;
            // distance starts at SwordPickupReach and shrinks with each closer hit, so only the
            // nearest collider is kept.
            if(hit.collider.transform.IsChildOf(player.transform)||hit.distance>=distance)continue;
            distance=hit.distance;
            nearest=hit.collider;
        }
        if(nearest!=null&&distance<=Reach)
        {
            targetRack=nearest.GetComponentInParent<ForgeWeaponRackSlot>();
            targetItem=nearest.GetComponentInParent<ForgeItemSlot>();
            target=nearest.GetComponentInParent<ForgeInteractable>();
            targetMerchant=nearest.GetComponentInParent<ForgeMerchantItem>();
        }
        bool blockingTarget=targetRack||targetItem||target||targetMerchant;
        // Direct shape rays are authoritative about obstructions. A bounds-only
        // fallback may project laterally from an adjacent shelf item and make a
        // blocking cabinet appear pickupable without exposing the sword itself.
        targetSword=FindDirectSword(ray,distance);
        // The looser bounds search runs only when nothing blocking is focused, and may reach 0.025
        // past the nearest blocker.
        if(targetSword==null&&!blockingTarget)
            targetSword=FindPickupSword(ray,distance+0.025f,null);
        if(targetSword!=null)
        {
            targetRack=null;targetItem=null;target=null;targetMerchant=null;
        }
    }

    /// <summary>
    /// A sword can be picked up when active, unbroken, and on the floor or lying on a tribute rest
    /// as an offered sword.
    /// </summary>
    private bool CanPickSword(ForgeSword sword)
    {
        return sword && sword.isActiveAndEnabled && !sword.broken
            && (sword.place==ForgeSword.Place.Floor||(sword.place==ForgeSword.Place.Tribute&&offered.Contains(sword)));
    }

    /// <summary>
    /// Tests every pickable sword's pick shape against the ray, adding the shape component on
    /// demand; depth shrinks to each hit, so the nearest sword within reach and the blocker
    /// distance wins. Nothing is returned while a sword is held or the run is complete.
    /// </summary>
    private ForgeSword FindDirectSword(Ray ray,float maxDepth)
    {
        if(Held!=null||runComplete)return null;
        ForgeSword nearest=null;float depth=Mathf.Min(SwordPickupReach,maxDepth);
        foreach(var sword in swords)
        {
            if(!CanPickSword(sword))continue;
            var shape=sword.GetComponent<ForgeSwordPickShape>();
            if(!shape)shape=sword.gameObject.AddComponent<ForgeSwordPickShape>();
            if(shape.Raycast(ray,depth,out float hit)){nearest=sword;depth=hit;}
        }
        return nearest;
    }

    /// <summary>
    /// Public entry that also replaces every current focus target as a side effect of
    /// RefreshInteractionTarget.
    /// </summary>
    public ForgeSword FindPickupSword(Ray ray)
    {
        RefreshInteractionTarget(ray);
        return targetSword;
    }

    /// <summary>
    /// Looser aim test for floor swords only. For each pickup collider it samples ten points: the
    /// bounds centre, the collider point closest to the ray's nearest approach, and eight corners
    /// at 85 percent of the extents pulled onto the collider. A point counts when it lies in front,
    /// within maxDepth and reach, and inside a cone of radius 5.5 percent of its depth clamped to
    /// 0.055 to 0.14; the visible point with the lowest rank wins.
    /// </summary>
    private ForgeSword FindPickupSword(Ray ray,float maxDepth,ForgeSword previous)
    {
        if(Held!=null||runComplete||ray.direction.sqrMagnitude<.001f)return null;
        ray.direction=ray.direction.normalized;ForgeSword result=null;float best=float.PositiveInfinity;
        foreach(var sword in swords)
        {
            if(!CanPickSword(sword)||sword.place!=ForgeSword.Place.Floor)continue;
            foreach(var collider in sword.PickupColliders)
            {
                if(!collider||!collider.enabled||!collider.gameObject.activeInHierarchy)continue;
                Bounds bounds=collider.bounds;
                // A collider whose bounds are farther than reach from the ray origin is skipped
                // without sampling.
                if(bounds.SqrDistance(ray.origin)>SwordPickupReach*SwordPickupReach)continue;
                for(int sample=0;sample<10;sample++)
                {
                    // For samples 2 to 9, the three bits of sample - 2 choose the sign on x, y and
                    // z: sample 2 gives all negative, sample 9 all positive.
                    Vector3 point=sample==0?bounds.center:(sample==1
                        ?collider.ClosestPoint(ray.GetPoint(Mathf.Max(0,Vector3.Dot(bounds.center-ray.origin,ray.direction))))
                        :collider.ClosestPoint(bounds.center+Vector3.Scale(bounds.extents*.85f,
                            new Vector3((sample-2 & 1)==0?-1:1,(sample-2 & 2)==0?-1:1,(sample-2 & 4)==0?-1:1))));
                    Vector3 toward=point-ray.origin;float distance=toward.magnitude;
                    float along=Vector3.Dot(toward,ray.direction);if(along<=0||along>maxDepth||distance>SwordPickupReach)continue;
                    float radius=Mathf.Clamp(along*.055f,.055f,.14f);
                    float lateral=(toward-ray.direction*along).magnitude;if(lateral>radius)continue;
                    // Rank favours points near the ray axis, with a small distance term: a point 2
                    // along with 0.05 lateral has radius 0.11 and rank 0.05 / 0.11 + 2 × 0.04 ≈
                    // 0.53.
                    float rank=lateral/radius+distance*.04f;
                    // The line-of-sight cast runs only for points that would beat the current
                    // best.
                    if(rank>=best||!PickupPointVisible(ray.origin,point,sword))continue;
                    best=rank;result=sword;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Checks that nothing except the sword itself or the player lies between origin and point.
    /// Hits within 0.005 of the point do not count, so a surface touching the sword at that spot
    /// does not hide it.
    /// </summary>
    private bool PickupPointVisible(Vector3 origin,Vector3 point,ForgeSword sword)
    {
        Vector3 toward=point-origin;float distance=toward.magnitude;if(distance<.001f)return true;
        const int mask=~0;
        // Count is controlled separately from the buffer so falling back cannot
        // let leftover entries from the initial cast leak into this query.
        int count=Physics.RaycastNonAlloc(origin,toward/distance,pickupHits,distance,mask,QueryTriggerInteraction.Ignore);
        // As in RefreshInteractionTarget, a full buffer is replaced by a RaycastAll result.
        var hits=count==pickupHits.Length?Physics.RaycastAll(origin,toward/distance,distance,mask,QueryTriggerInteraction.Ignore):pickupHits;
        if(hits!=pickupHits)count=hits.Length;
        for(int index=0;index<count;index++)
        {
            var hit=hits[index];
            if(hit.collider.GetComponentInParent<ForgeSword>()==sword)continue;
            if(player!=null&&hit.collider.transform.IsChildOf(player.transform))continue;
            if(hit.distance<distance-.005f)return false;
        }
        return true;
    }

    private void ClearTarget(){target=null;targetSword=null;targetRack=null;targetItem=null;targetMerchant=null;}

    /// <summary>
    /// Runs a station action directly, like ActivateFocusedInteraction, but without returning
    /// acceptance or recording first-use bits.
    /// </summary>
    public void Interact(ForgeInteractable item)
    {
        if(busy||item==null)return;
        if(item.kind==ForgeInteractable.Kind.Ledger)return;
        if(runComplete)return;
        switch(item.kind)
        {
            case ForgeInteractable.Kind.Anvil:EnterAnvil();break;
            case ForgeInteractable.Kind.Furnace:HeatHeld();break;
            case ForgeInteractable.Kind.Window:Deliver();break;
            case ForgeInteractable.Kind.Bell:EndRound();break;
            case ForgeInteractable.Kind.Reroll:RerollShop();break;
            case ForgeInteractable.Kind.SwordDeposit:DepositHeldSword();break;
        }
    }

    /// <summary>
    /// Lifts a floor sword, or an offered sword back off its tribute rest, into the hands. Taking
    /// back an offered sword reverses the delivery: delivered drops by its value (not below zero),
    /// an order is returned, and the round's offered grade is recomputed from the remaining
    /// unbroken offered swords.
    /// </summary>
    public bool Pickup(ForgeSword sword)
    {
        if(busy||runComplete||sword==null||sword.broken
            ||(sword.place!=ForgeSword.Place.Floor&&(sword.place!=ForgeSword.Place.Tribute||!offered.Contains(sword))))return false;
        if(Held!=null){Notify(ForgeLocalization.T("ui.7e3acae0ed"),3.2f);return false;}
        if(offered.Remove(sword))
        {
            delivered=System.Math.Max(0,delivered-sword.value);
            ordersLeft++;Campaign.roundOfferedGrade=0;
            foreach(var remaining in offered)if(!remaining.broken)Campaign.roundOfferedGrade=Mathf.Max(Campaign.roundOfferedGrade,remaining.grade);
        }
        // Held is set before the lift animation so a second pickup in the same frame is refused.
        Held=sword;sword.SetPlace(ForgeSword.Place.Held,null);
        StartCoroutine(PickupMotion(sword));
        return true;
    }

    /// <summary>
    /// Moves the sword to the carry socket over 0.32 seconds with a 0.12 arc, then attaches it and
    /// unlocks.
    /// </summary>
    private IEnumerator PickupMotion(ForgeSword sword)
    {
        Lock(true);
        sound.PlayCue(ForgeAudio.Cue.SwordLift,sword.transform.position);
        yield return Move(sword.transform,carrySocket,.32f,.12f);
        AttachHeld(sword);Lock(false);RefreshDisplays();
    }

    /// <summary>
    /// Parents the sword to the carry socket and zeroes its local pose.
    /// </summary>
    private void AttachHeld(ForgeSword sword)
    {
        Held=sword;sword.SetPlace(ForgeSword.Place.Held,carrySocket);
        sword.transform.localPosition=Vector3.zero;sword.transform.localRotation=Quaternion.identity;
    }

    /// <summary>
    /// Starts heating the held sword; already heated swords, or runs that need no heating, are
    /// refused without a notice.
    /// </summary>
    public bool HeatHeld()
    {
        if(busy||runComplete)return false;
        if(Held==null){Notify(ForgeLocalization.T("ui.fefee65215"),3.2f);return false;}
        if(Held.heated||Campaign.NoHeatingRequired)return false;
        StartCoroutine(HeatMotion(Held));
        return true;
    }

    /// <summary>
    /// Carries the sword into the furnace, soaks it while its glow rises from 0 to 1, marks it
    /// heated and brings it back. Every leg is scaled by HeatingTimeScale: 0.273, 0.325, 1.04,
    /// 0.2925 and 0.273 seconds, about 2.2 seconds in all.
    /// </summary>
    private IEnumerator HeatMotion(ForgeSword sword)
    {
        // Held is cleared for the whole motion, and the sword's place is Heating, so it cannot be
        // focused or picked up.
        Lock(true);Held=null;sword.SetPlace(ForgeSword.Place.Heating,null);
        yield return Move(sword.transform,furnaceMouth,.42f*HeatingTimeScale,.1f);
        sound.Heat(HeatingTimeScale);
        yield return Move(sword.transform,furnaceInside,.5f*HeatingTimeScale,0);
        for(float soak=1.6f*HeatingTimeScale,t=0;t<soak;t+=Time.deltaTime)
        {
            sword.SetGlow(t/soak);yield return null;
        }
        // The sword counts as heated once the soak ends, before the trip back.
        sword.heated=true;
        yield return Move(sword.transform,furnaceMouth,.45f*HeatingTimeScale,0);
        yield return Move(sword.transform,carrySocket,.42f*HeatingTimeScale,.12f);
        AttachHeld(sword);Lock(false);RefreshDisplays();
    }

    /// <summary>
    /// Enters the work stand. With a sword already on the anvil the hands must be empty; with an
    /// empty anvil the held sword must be heated unless heating is not required.
    /// </summary>
    public bool EnterAnvil()
    {
        if(busy||runComplete)return false;
        if(OnAnvil!=null&&Held!=null){Notify(ForgeLocalization.T("ui.f5573fa606"),3.2f);return false;}
        if(OnAnvil==null&&(Held==null||(!Held.heated&&!Campaign.NoHeatingRequired)))
        {Notify(ForgeLocalization.T("ui.1bcc1dde0e"),3.2f);return false;}
        StartCoroutine(EnterMotion());
        return true;
    }

    /// <summary>
    /// Moves the player to the work stand, sets the held sword onto the anvil and primes it outside
    /// the start screen, raises the hammer, then unlocks and shows any relic notice from the
    /// priming.
    /// </summary>
    private IEnumerator EnterMotion()
    {
        Lock(true);
        player.BeginWork(workStand);
        ForgeProc inheritedEnhancement=null;
        if(Held!=null)
        {
            OnAnvil=Held;Held=null;
            OnAnvil.SetPlace(ForgeSword.Place.Anvil,null);
            if(!StartScreenActive)
            {
                inheritedEnhancement=ForgeEconomy.PrimeSword(OnAnvil,Campaign,enhancementBalance);
                OnAnvil.Evolution.SyncAppearance();
            }
            yield return Move(OnAnvil.transform,anvilSocket,.38f,.14f);
            // Move leaves the sword unparented, so it is parented to the anvil socket afterwards,
            // keeping its world pose.
            OnAnvil.transform.SetParent(anvilSocket,true);
            sound.PlayCue(ForgeAudio.Cue.SwordSet,anvilSocket.position);
        }
        yield return Move(hammer,hammerReady,.3f,.15f);
        Lock(false);RefreshDisplays();
        if(inheritedEnhancement!=null)rewards.RelicNotice(inheritedEnhancement);
    }

    /// <summary>
    /// Leaves the work stand, optionally taking the anvil sword. Leaving clears the strike memory,
    /// so E with an empty anvil while a rewind is still possible is refused and selects rewind
    /// instead.
    /// </summary>
    public bool LeaveAnvil(bool takeSword)
    {
        if(busy||!player.working)return false;
        if(takeSword&&OnAnvil==null&&CanRewind)
        {
            selectedUse="rewind";Notify(ForgeLocalization.T("rewind.empty_take_hint"),4);
            return false;
        }
        ForgetStrike();StartCoroutine(LeaveMotion(takeSword));
        return true;
    }

    private IEnumerator LeaveMotion(bool takeSword)
    {
        Lock(true);
        yield return Move(hammer,hammerPark,.3f,.09f);
        if(takeSword&&OnAnvil!=null)
        {
            var sword=OnAnvil;OnAnvil=null;
            sword.SetPlace(ForgeSword.Place.Held,null);
            sound.PlayCue(ForgeAudio.Cue.SwordLift,sword.transform.position);
            yield return Move(sword.transform,carrySocket,.35f,.14f);
            AttachHeld(sword);
        }
        player.EndWork();Lock(false);RefreshDisplays();
    }

    /// <summary>
    /// Either puts the held sword into an empty rack slot or takes a racked sword into empty hands;
    /// swapping is refused with a notice, as is using an empty slot with empty hands.
    /// </summary>
    public bool Rack(ForgeWeaponRackSlot slot)
    {
        if(busy||runComplete||player.working||slot==null)return false;
        if(Held!=null&&slot.sword!=null){Notify(ForgeLocalization.T("ui.14b3e57554"),3.2f);return false;}
        if(Held==null&&slot.sword==null){Notify(ForgeLocalization.T("ui.3a86f0dc9b"),3.2f);return false;}
        StartCoroutine(RackMotion(slot));return true;
    }

    private IEnumerator RackMotion(ForgeWeaponRackSlot slot)
    {
        Lock(true);
        if(Held!=null)
        {
            var sword=Held;Held=null;slot.sword=sword;
            sword.SetPlace(ForgeSword.Place.Rack,null);
            yield return Move(sword.transform,slot.socket,.38f,.12f);
            sword.transform.SetParent(slot.socket,true);
            sound.PlayCue(ForgeAudio.Cue.SwordSet,sword.transform.position);
        }
        else
        {
            var sword=slot.sword;slot.sword=null;sword.SetPlace(ForgeSword.Place.Held,null);
            sound.PlayCue(ForgeAudio.Cue.SwordLift,sword.transform.position);
            yield return Move(sword.transform,carrySocket,.38f,.12f);
            AttachHeld(sword);
        }
        slot.Refresh();Lock(false);RefreshDisplays();
    }

    /// <summary>
    /// Starts one hammer blow on the anvil sword after the guards: no input during the boot reveal
    /// or tutorial, free hands at the stand within 0.16 of it, an intact sword below the grade cap,
    /// and cooldown elapsed. Outside the start screen an expired fever is finished and the sword
    /// primed before the rewind snapshot is taken, and a new fever may start after it.
    /// </summary>
    public void Strike()
    {
        if(StartScreenActive&&bootRevealing)return;
        if(TutorialActive||StartScreenActive&&startScreenSucceeded)return;
        if(busy||runComplete||!player.working||OnAnvil==null||Time.time<nextStrike)return;
        // The player must stand within 0.16 of the work stand, which keeps blows from landing
        // before the enter motion has placed the player.
        if(Vector3.Distance(player.transform.position,workStand.position)>.16f)return;
        if(OnAnvil.broken)return;
        if(enhancementBalance==null)
        {Notify(ForgeLocalization.T("ui.5889077472"),3.2f);return;}
        if(OnAnvil.grade>=ForgeEconomy.GradeCap(enhancementBalance))
        {Notify(ForgeLocalization.T("ui.0427b1616c"),3.2f);return;}
        if(!StartScreenActive)
        {
            ForgeEconomy.FinishFever(OnAnvil,Campaign,enhancementBalance,Time.time);
            rewards.RelicNotice(ForgeEconomy.PrimeSword(OnAnvil,Campaign,enhancementBalance));
        }
        // The snapshot is taken after priming and before any fever starts, so a rewind returns to
        // this point.
        RememberStrike(OnAnvil);
        if(!StartScreenActive&&ForgeEconomy.StartFever(OnAnvil,Campaign,Time.time))rewards.FeverStarted();
        bool acceptedInFever=InFever;LastStrikeAcceptedInFever=acceptedInFever;
        float speed=ForgeSlotsMod.ApplyHammerSpeed(ForgeReworkRules.Speed(Campaign,acceptedInFever,OnAnvil.effects));
        // Cooldown is 0.64 seconds divided by speed: at speed 1.6 the next blow is allowed after
        // 0.4 seconds.
        nextStrike=Time.time+.64f/speed;
        StartCoroutine(HammerBlow(StartScreenActive?StartScreenChances:ChancesFor(OnAnvil),
            acceptedInFever,speed));
    }

    /// <summary>
    /// Eases the hammer's local pose to the target over seconds, then snaps to it. accelerate uses
    /// k², easing in only, for the downswing; otherwise smoothstep is used.
    /// </summary>
    private IEnumerator HammerPose(Vector3 p,Quaternion q,float seconds,bool accelerate=false)
    {
        Vector3 startPosition=hammer.localPosition;Quaternion startRotation=hammer.localRotation;
        for(float t=0;t<seconds;t+=Time.deltaTime)
        {
            float k=Mathf.Clamp01(t/seconds);
            k=accelerate?k*k:k*k*(3-2*k);
            hammer.localPosition=Vector3.Lerp(startPosition,p,k);
            hammer.localRotation=Quaternion.Slerp(startRotation,q,k);
            yield return null;
        }
        hammer.localPosition=p;hammer.localRotation=q;
    }

    /// <summary>
    /// Raises the hammer, swings it onto the strike contact, resolves the outcome at the moment of
    /// contact, then recoils and returns to rest, all timed by speed. Breaks are counted as
    /// delivered and, when the sword still has value, its scrap is laid on a free tribute rest;
    /// otherwise the sword is hidden.
    /// </summary>
    private IEnumerator HammerBlow(ForgeChances chances,bool fever,float speed)
    {
        Lock(true);
        var rest=hammer.parent.InverseTransformPoint(hammerReady.position);
        var restQ=Quaternion.Inverse(hammer.parent.rotation)*hammerReady.rotation;
        var contactQ=Quaternion.Euler(0,0,90);
        // Solve the hammer translation so its blade face lands on the strike contact.
        Vector3 bladeContact=new Vector3(-.18f,.28f,0);
        // With rotation contactQ, the hammer point bladeContact lands at position + contactQ ×
        // bladeContact in the parent's space, so the position is the contact point minus that
        // rotated offset.
        var contact=hammer.parent.InverseTransformPoint(strikeContact.position)
            -contactQ*bladeContact;
        yield return HammerPose(rest+new Vector3(-.12f,.33f,-.04f),Quaternion.Euler(0,0,-35),.16f/speed);
        yield return HammerPose(contact,contactQ,.095f/speed,true);
        // Records how far the hammer's blade point ended from the strike contact after the
        // downswing.
        LastHammerContactError=Vector3.Distance(hammer.TransformPoint(bladeContact),strikeContact.position);
        ForgeSword sword=OnAnvil;
        // Random.Range with integer bounds excludes the maximum, so the roll lies in 0 to 999.
        ForgeOutcome outcome=chances.Roll(UnityEngine.Random.Range(0,1000));
        int gradeBefore=sword.grade;
        double valueBefore=sword.value;
        string enhancement=ForgeEconomy.Apply(sword,outcome,Campaign,enhancementBalance,()=>UnityEngine.Random.value,fever);
        // Duplicates are resolved right after the outcome is applied and before break handling.
        ResolveSwordDuplicate(sword);
        if(!StartScreenActive){Campaign.Record.Observe(sword);ForgeCodex.Discover(sword);}
        // Start-screen blows leave no charge on the sword.
        if(StartScreenActive)sword.effects.charge=0;
        bool breakAway=sword.broken;
        var result=new ForgeStrikeResult(sword,outcome,gradeBefore,valueBefore,chances,enhancement);
        // A sword broken by the blow still adds its value to delivered and uses up an order, and
        // leaves the anvil at once.
        if (breakAway)
        {
            delivered += sword.value;ordersLeft=Mathf.Max(0,ordersLeft-1);
            sword.SetPlace(ForgeSword.Place.Destroyed, null);OnAnvil=null;
        }
        // On the start screen a plain success is shown and heard as a great success;
        // StrikeResolved still receives the real result.
        ForgeStrikeResult feedbackResult=StartScreenActive&&outcome==ForgeOutcome.Success
            ?new ForgeStrikeResult(sword,ForgeOutcome.GreatSuccess,gradeBefore,valueBefore,chances,enhancement)
            :result;
        if(impactFeedback!=null)impactFeedback.Burst(feedbackResult);
        sound.PlayStrike(feedbackResult);
        player.Punch(breakAway?1.3f:feedbackResult.outcome==ForgeOutcome.GreatSuccess?1.15f:outcome==ForgeOutcome.Success?.8f:.4f);
        flash=feedbackResult.outcome==ForgeOutcome.GreatSuccess?1.6f:1f;
        RefreshDisplays();StrikeResolved?.Invoke(result);
        // A successful first blow on the start screen releases the game.
        if(StartScreenActive&&outcome==ForgeOutcome.Success)startScreenSucceeded=true;
        if(breakAway)
        {
            if(anvilDisplay!=null)anvilDisplay.EmitFragments(sword,strikeContact.position);
            // Only scrap with a value above zero goes to a tribute rest and joins the offered
            // list.
            if (sword.value > 0)
            {
                var restSlot = FreeTributeRest();
                sword.GetComponent<ForgeScrapVisual>().Build(sword);
                FitTributeRest(sword,restSlot);
                sword.SetPlace(ForgeSword.Place.Tribute, restSlot);
                sword.transform.SetPositionAndRotation(restSlot.position,restSlot.rotation);
                offered.Add(sword);
            }
            else sword.gameObject.SetActive(false);
        }
        // The hammer stays at contact longer after a great success: 0.085 versus 0.028 seconds,
        // divided by speed.
        yield return new WaitForSeconds((outcome==ForgeOutcome.GreatSuccess?.085f:.028f)/speed);
        yield return HammerPose(contact+new Vector3(.025f,.1f,-.025f),
            Quaternion.Euler(0,0,62),.1f/speed);
        yield return HammerPose(rest,restQ,.21f/speed);
        Lock(false);
    }

    public void Deliver()
    {
        if(busy||runComplete)return;
        if(Held==null){Notify(ForgeLocalization.T("ui.9af090ab2e"),3.2f);return;}
        StartCoroutine(TributeMotion(Held));
    }

    /// <summary>
    /// Finds a free rest, fits it to the sword, moves the sword onto it, then records the offer:
    /// delivered grows by the sword's value, an order is used, the highest and round offered grades
    /// are raised, and a notice shows the count and total.
    /// </summary>
    private IEnumerator TributeMotion(ForgeSword sword)
    {
        Lock(true);Held=null;sword.SetPlace(ForgeSword.Place.Tribute,null);
        var rest=FreeTributeRest();FitTributeRest(sword,rest);
        yield return Move(sword.transform,rest,.42f,.1f);
        // Move leaves the sword unparented, so it is parented to the rest here, which is how
        // FreeTributeRest sees the rest as taken.
        sword.transform.SetParent(rest,true);offered.Add(sword);
        delivered+=sword.value;ordersLeft=Mathf.Max(0,ordersLeft-1);
        Campaign.highestOfferedGrade=Mathf.Max(Campaign.highestOfferedGrade,sword.grade);
        Campaign.roundOfferedGrade=Mathf.Max(Campaign.roundOfferedGrade,sword.grade);
        sound.PlayCue(ForgeAudio.Cue.SwordSet,rest.position);
        Lock(false);RefreshDisplays();
        Notify(ForgeLocalization.F("template.tribute_offer",offered.Count,ForgeEnhancementBalance.Money(delivered)),3);
    }

    // Places the rest so the sword does not overlap the swords already offered.
    private void FitTributeRest(ForgeSword sword,Transform rest)
    {
        // Without a dragon the rest keeps its authored pose.
        if(!dragon)return;
        float authoredYaw=dragon.transform.rotation.eulerAngles.y;
        // The rest lies flat, turned from the dragon's yaw, and the sword's bounds are measured at
        // that rotation in dragon-local space.
        rest.rotation=Quaternion.Euler(90,authoredYaw-90,0);
        var swordBounds=ForgeTributeGate.BoundsAt(sword,dragon.transform,rest.rotation,true);
        var occupied=new List<Bounds>();
        foreach(var other in offered)
            if(other&&other!=sword)
                occupied.Add(ForgeTributeGate.InWindow(other,dragon.transform,true));
        // The layout returns a centre in dragon-local space; subtracting the sword's bounds centre
        // before converting puts the sword's bounds, not its pivot, at that spot.
        var centre=ForgeTributeLayout.Place(swordBounds.size,occupied);
        rest.position=dragon.transform.TransformPoint(centre-swordBounds.center);
    }

    /// <summary>
    /// Returns authored rests first, then extra rests created on demand. An extra rest copies the
    /// authored rest at index modulo the authored count and is raised 0.045 per layer: with four
    /// authored rests, index 9 uses rest 1 raised 0.09. A new rest is appended, so it lands at the
    /// requested position only when every lower index has been requested before.
    /// </summary>
    private Transform TributeRest(int index)
    {
        if(index<tributeRestSlots.Length)return tributeRestSlots[index];
        int extra=index-tributeRestSlots.Length;
        if(extra<extraTributeRests.Count)return extraTributeRests[extra];
        var baseSlot=tributeRestSlots[index%tributeRestSlots.Length];
        var created=new GameObject("Stacked tribute rest").transform;
        created.SetParent(baseSlot.parent,false);
        created.SetPositionAndRotation(baseSlot.position+Vector3.up*.045f*(index/tributeRestSlots.Length),baseSlot.rotation);
        extraTributeRests.Add(created);
        return created;
    }

    /// <summary>
    /// Returns the first rest with no offered sword parented to it, creating rests as needed; the
    /// loop ends because a newly created rest has no sword on it.
    /// </summary>
    private Transform FreeTributeRest()
    {
        for(int i=0;;i++)
        {
            var rest=TributeRest(i);
            if(!offered.Exists(s=>s!=null&&s.transform.parent==rest))return rest;
        }
    }

    /// <summary>
    /// Rings the bell to end the round when not busy, issuing, finished or at the anvil.
    /// </summary>
    public bool EndRound()
    {
        if(busy||issuingSwords||runComplete||player.working)return false;
        StartCoroutine(BellMotion());return true;
    }

    /// <summary>
    /// Ends the round: the merchant leaves, the shop closes, the bell animates, the dragon collects
    /// the tribute and the campaign settles. Bonuses are announced, a lost run's save is discarded,
    /// and a failed tribute is punished. With a dragon and the run continuing, the shop transition
    /// advances the round and a new supply follows; otherwise the settlement is paid out and either
    /// the result is shown or the next round starts.
    /// </summary>
    private IEnumerator BellMotion()
    {
        Lock(true);
        if(merchant)merchant.StartCoroutine(merchant.Depart());
        shopPresentationReady=false;RefreshEconomyDisplays();
        // The bell is pressed down by 0.025 for 0.13 seconds and then returned to its resting
        // position.
        Vector3 restingBell=bellButton.localPosition;
        bellButton.localPosition=restingBell+Vector3.down*.025f;
        sound.Bell(bellButton.position);
        yield return new WaitForSeconds(.13f);
        bellButton.localPosition=restingBell;
        if(dragon!=null)yield return dragon.Collect(offered);
        // Credits and mourning tickets are read before Settle so the gains can be worked out
        // afterwards.
        int credits=Campaign.swordCredits;int mourningTickets=Campaign.mourningGreatTickets;
        Campaign.Settle(delivered,()=>UnityEngine.Random.value,true);
        if(Campaign.mourningGreatTickets>mourningTickets)
            GetComponent<ForgeUnlockPresentation>()?.Bonus("mourning","foundation.run_great",1);
        ForgeAchievements.ObserveRun(Campaign);
        if(Campaign.pardonTriggered)
            GetComponent<ForgeUnlockPresentation>()?.Bonus("dragonpardon","notice.pardon");
        if(Campaign.nextTributeCredit>0)
            GetComponent<ForgeUnlockPresentation>()?.Bonus("royalchange","notice.quota_credit",ForgeEnhancementBalance.Money(Campaign.nextTributeCredit));
        int creditGain=Campaign.swordCredits-credits;
        GetComponent<ForgeBalanceTelemetry>().RecordSettlement();
        // A finished, lost campaign removes its save so it cannot be continued.
        if(Campaign.finished&&!Campaign.won)DiscardSavedRun();
        runComplete=true;won=Campaign.won;
        RefreshDisplays();
        // A finished run is punished at level 3; otherwise the level is the campaign's count of
        // missed tributes.
        if(!won&&dragon!=null)
            yield return dragon.Punish(Campaign.finished?3:Campaign.missedTributes);
        if(!Campaign.finished&&dragon!=null)
        {
            tributeShopTransition=true;
            pendingPurchase=-1;
            bool roundPrepared=false;
            // The next round is prepared inside the shop transition once the payout has finished. If
            // NextRound refuses, settlement is out of order and the exception stops the
            // transition.
            yield return dragon.ShowShop(()=>{
                if(!Campaign.NextRound())throw new System.InvalidOperationException("Settlement payout must finish before next round");
                PrepareRound(true,true);PresentShop();roundPrepared=true;
            },WalletHUD.PaySettlement(Campaign,creditGain));
            // The view and player actions are released while busy stays set until the round has
            // been prepared.
            dragon.ReleaseView(false);player.actionLocked=false;
            while(!roundPrepared)yield return null;
            // The new supply is issued without touching busy, since Lock(false) has just released
            // it.
            tributeShopTransition=false;Lock(false);StartCoroutine(IssueSwords(false,.55f));RefreshDisplays();
            yield break;
        }
        else if(Campaign.finished&&!won){Campaign.CreditAllSettlement();}
        else yield return WalletHUD.PaySettlement(Campaign,creditGain);
        // Reached only without a dragon or when the campaign has finished; a finished, lost run
        // credits its settlement at once instead of animating it.
        if(dragon!=null)dragon.ReleaseView(Campaign.finished);
        Lock(false);RefreshDisplays();
        if(Campaign.finished){if(dragon!=null)dragon.ShowResult();}
        else NextRound();
    }

    /// <summary>
    /// Starts a fresh campaign and round, resetting the dragon, merchant, wallet display and unlock
    /// notices. Nothing happens on the start screen, in the tutorial, while locked or without a
    /// sword prefab. deferOpeningSupply skips issuing swords, which leaves the first supply to
    /// CompleteOpeningTutorial.
    /// </summary>
    public void ResetRun(bool deferOpeningSupply=false)
    {
        if(StartScreenActive||TutorialActive)return;
        if(busy||issuingSwords||swordPrefab==null)return;
        if(dragon!=null)dragon.ResetRunPresentation();
        if(merchant)merchant.ResetVisit();
        saveReady=false;suspendSaving=false;
        campaign=new ForgeCampaign();campaign.BeginRound();pendingPurchase=-1;
        if(WalletHUD!=null)WalletHUD.ResetDisplay();
        GetComponent<ForgeUnlockPresentation>()?.Clear();
        PrepareRound(false,false,deferOpeningSupply);
    }

    /// <summary>
    /// Clears round state and rebuilds the sword list. With preserveStored, unbroken held, anvil,
    /// racked and floor swords survive; every other sword, including offered tribute, is destroyed.
    /// Round counters come from the campaign, a new supply is issued unless the tribute view is
    /// kept or supply is deferred, and a shop round schedules its reveal.
    /// </summary>
    private void PrepareRound(bool preserveStored=false,bool keepTributeView=false,bool deferSupply=false)
    {
        ForgetStrike();tributeShopTransition=keepTributeView;shopPresentationReady=false;
        if(sound!=null)sound.ResetFeedback();
        if(impactFeedback!=null)impactFeedback.Clear();
        if(rewards!=null)rewards.Clear();
        offered.Clear();
        if(dragon!=null&&!keepTributeView)dragon.ResetPresentation();
        if(anvilDisplay!=null)anvilDisplay.ResetForRound();
        var carriedAfterReset=new System.Collections.Generic.List<ForgeSword>();
        // Broken swords are never carried into the next round.
        ForgeSword storedHeld=preserveStored&&Held!=null&&!Held.broken?Held:null;
        ForgeSword storedAnvil=preserveStored&&OnAnvil!=null&&!OnAnvil.broken?OnAnvil:null;
        if(storedHeld!=null)carriedAfterReset.Add(storedHeld);
        if(storedAnvil!=null)carriedAfterReset.Add(storedAnvil);
        foreach(var slot in rackSlots)if(preserveStored&&slot.sword!=null&&!slot.sword.broken)carriedAfterReset.Add(slot.sword);
        if(preserveStored)
            foreach(var sword in swords)
                if(sword&&!sword.broken&&sword.place==ForgeSword.Place.Floor&&!carriedAfterReset.Contains(sword))
                    carriedAfterReset.Add(sword);
        foreach(var sword in swords)
        {
            if(sword!=null&&!carriedAfterReset.Contains(sword))
            {sword.gameObject.SetActive(false);Destroy(sword.gameObject);}
        }
        swords.Clear();swords.AddRange(carriedAfterReset);
        Held=storedHeld;OnAnvil=storedAnvil;
        foreach(var slot in rackSlots)
        {
            if(!carriedAfterReset.Contains(slot.sword))slot.sword=null;
            slot.Refresh();
        }
        // Extra tribute rests are destroyed each round, so TributeRest rebuilds them in order as
        // needed.
        foreach(var rest in extraTributeRests)if(rest!=null)Destroy(rest.gameObject);
        extraTributeRests.Clear();
        // The new round's orders equal the campaign's sword supply, and IssueSwords throws in that
        // many swords.
        quota=Campaign.Quota;delivered=0;ordersLeft=Campaign.SwordSupply;runComplete=false;won=false;
        value=0;strikes=0;broken=false;
        if(!keepTributeView)
        {
            player.EndWork();player.actionLocked=false;
        }
        hammer.SetPositionAndRotation(hammerPark.position,hammerPark.rotation);
        RefreshDisplays();
        if(!keepTributeView && !deferSupply) StartCoroutine(IssueSwords(true,.55f));
        // The reveal belongs to the shop round; present it once the tribute
        // has been accepted, by whichever opener path this round uses.
        if(Campaign.shopping && !keepTributeView) StartCoroutine(RevealShop(Campaign.round));
    }

    /// <summary>
    /// Spawns one sword per order at the issue point in three lanes, slides each 1.2 along the
    /// issue direction, then throws it onto the floor. After a failed tribute the feed is quicker
    /// and quadratic, and throws are harder and spin faster. With lockInput the room stays busy for
    /// the whole supply.
    /// </summary>
    private IEnumerator IssueSwords(bool lockInput=true,float initialDelay=.55f)
    {
        issuingSwords=true;if(lockInput)busy=true;
        // The three appearance parents are shuffled (Fisher–Yates) and used by index modulo 3, so
        // each group of three swords has distinct parents in a random order.
        int[] appearanceParents={0,1,2};
        // Shuffle deliberately: each of the three offered swords has a
        // distinct parent appearance, but no fixed order.
        for(int item=2;item>0;item--)
        {
            int other=appearanceRandom.Next(item+1);
            int old=appearanceParents[item];appearanceParents[item]=appearanceParents[other];appearanceParents[other]=old;
        }
        // The count is read before the delay, so later changes to ordersLeft do not alter this
        // supply.
        int supply=ordersLeft;
        if(initialDelay>0)yield return new WaitForSeconds(initialDelay);
        bool angry=!Campaign.previousTributeSucceeded;
        if(supply>0)GetComponent<ForgeUnlockPresentation>()?.Supply(Campaign);
        for(int index=0;index<supply;index++)
        {
            int lane=index%3;
            var sword=Instantiate(swordPrefab,issuePoint.position+issuePoint.right*((lane-1)*.28f),
                issuePoint.rotation*Quaternion.Euler(90,0,90));
            sword.name="Round sword "+(index+1);
            sword.Initialize(NextSwordSerial(),sound,enhancementBalance,
                appearanceParents[index%3],appearanceRandom.Next(2));
            swords.Add(sword);
            // The first sword may get its own supply grade; the others use the supply grade for
            // all.
            int supplyGrade=index==0?Campaign.supplyGrade:Campaign.supplyAllGrade;
            if(supplyGrade>0)
            {
                sword.grade=supplyGrade;
                ForgeEconomy.RefreshValue(sword,Campaign,enhancementBalance);
                sword.Evolution.SyncAppearance();
            }
            Campaign.Record.Observe(sword);
            // Authored tutorial steel may be shown before the player has any
            // claim to a forged sword. Reveal the same page only after the
            // tutorial has actually ended and this semantic supply exists.
            if(!TutorialActive)ForgeCodex.Discover(sword);
            sword.SetPlace(ForgeSword.Place.Tribute,null);
            var from=sword.transform.position;
            float feedTime=angry?.085f:.23f;
            for(float t=0;t<feedTime;t+=Time.deltaTime)
            {
                float p=Mathf.Clamp01(t/feedTime);
                sword.transform.position=from+issuePoint.forward*((angry?p*p:p)*1.2f);
                yield return null;
            }
            sword.transform.position=from+issuePoint.forward*1.2f;
            // The body is moved to the slid-out pose and transforms are synced, so physics starts
            // from there when the sword is released onto the floor.
            sword.body.position=sword.transform.position;
            sword.body.rotation=sword.transform.rotation;
            Physics.SyncTransforms();
            sword.SetPlace(ForgeSword.Place.Floor,null);
            foreach(var collider in sword.GetComponentsInChildren<Collider>())
                Physics.IgnoreCollision(collider,player.GetComponent<CharacterController>());
            sword.body.collisionDetectionMode=CollisionDetectionMode.ContinuousDynamic;
            // A calm throw of the first sword in the middle lane gets 1.5 forward and -0.6 up;
            // each later sword adds 0.18 forward, and side lanes add ±0.55 sideways.
            sword.body.linearVelocity=issuePoint.forward*((angry?7.2f:1.5f)+index*.18f)
                +issuePoint.right*((lane-1)*(angry?.95f:.55f))
                +Vector3.up*(angry?.45f:-.6f);
            if(angry)
            {
                sword.body.maxAngularVelocity=20;
                sword.ArmAngryDeliveryImpact();
                sound.PlayCue(ForgeAudio.Cue.AngrySwordThrow,sword.transform.position);
            }
            sword.body.angularVelocity=issuePoint.right*((angry?15.5f:5.2f)+index*.8f)
                +Vector3.up*(lane-1)*(angry?5.5f:2.8f);
            yield return new WaitForSeconds(angry?.25f:.3f);
        }
        issuingSwords=false;
        // busy is left set during the bell-to-shop transition, which releases it itself.
        if(lockInput&&!tributeShopTransition)busy=false;
        RefreshDisplays();
    }

    /// <summary>
    /// Locking first queues a save, since CanSaveRun needs busy to be false; unlocking requests a
    /// checkpoint for the state after the motion.
    /// </summary>
    private void Lock(bool locked)
    {
        if(locked)QueueRunSave();
        busy=locked;player.actionLocked=locked;
        if(!locked)RequestCheckpoint();
    }

    /// <summary>
    /// Moves a transform to the destination's pose with smoothstep easing and an upward arc peaking
    /// at half way: arc 0.12 lifts it 0.12 at k = 0.5. The transform is unparented first, keeping
    /// its world pose, and ends exactly on the destination.
    /// </summary>
    private IEnumerator Move(Transform moving,Transform destination,float duration,float arc=0)
    {
        Vector3 start=moving.position;Quaternion rotation=moving.rotation;
        moving.SetParent(null,true);
        for(float t=0;t<duration;t+=Time.deltaTime)
        {
            float k=Mathf.Clamp01(t/duration);k=k*k*(3-2*k);
            moving.position=Vector3.Lerp(start,destination.position,k)+Vector3.up*(Mathf.Sin(k*Mathf.PI)*arc);
            moving.rotation=Quaternion.Slerp(rotation,destination.rotation,k);
            yield return null;
        }
        moving.SetPositionAndRotation(destination.position,destination.rotation);
        // The hammer is parented back under the park point's parent after every move; other
        // transforms stay unparented for the caller to attach.
        if(moving==hammer)moving.SetParent(hammerPark.parent,true);
    }

    /// <summary>
    /// Revalues unoffered swords, updates the quota and the anvil display (or the plain value text
    /// when there is no display or balance), fills the ledger and refreshes the shop and desk. Each
    /// call also requests a checkpoint.
    /// </summary>
    public void RefreshDisplays()
    {
        ForgeSlotsMod.Prepare(this);
        if(!StartScreenActive&&enhancementBalance!=null)
        {
            quota=Campaign.Quota;
            foreach(var sword in swords)
                if(sword&&!sword.broken&&!offered.Contains(sword))
                    ForgeEconomy.RefreshValue(sword,Campaign,enhancementBalance);
        }
        RequestCheckpoint();
        // The anvil sword is featured first, the held sword otherwise.
        var featured=OnAnvil!=null?OnAnvil:Held;
        value=featured!=null?featured.value:0;
        strikes=featured!=null?featured.strikes:0;
        broken=featured!=null&&featured.broken;
        if(anvilDisplay != null && enhancementBalance != null)
            anvilDisplay.Present(OnAnvil,CurrentChances,OnAnvil!=null&&OnAnvil.grade<ForgeEconomy.GradeCap(enhancementBalance)&&!runComplete);
        else if(valueText != null) valueText.text = featured != null ? ForgeEnhancementBalance.Money(value)+" G" : "—";
        if(qualityText != null) qualityText.text = "";
        if(riskText != null) riskText.text = "";
        if(ledgerText != null) ledgerText.text = ForgeLocalization.T("ui.b6ff06ddef")+ForgeEnhancementBalance.Money(quota)+ForgeLocalization.T("ui.8e592d17ee")+ForgeEnhancementBalance.Money(delivered)+" G";
        if(windowText != null) windowText.text = "";
        RefreshEconomyDisplays();
    }

    public void ClearLocalizedNotice(){message="";messageUntil=0;}

    /// <summary>
    /// Replaces any notice currently showing.
    /// </summary>
    private void Notify(string text,float duration=3.2f){message=text;messageUntil=Time.time+duration;}

    /// <summary>
    /// Draws the recovery screen alone when it is needed, skips non-repaint events unless the
    /// dragon's result is visible, and hands the start screen and its fade to DrawStartScreen.
    /// Otherwise it draws the crosshair dot, the focus prompt, notices, the held sword label, the
    /// recapture hint and the economy, hint, wallet and dragon overlays.
    /// </summary>
    private void OnGUI()
    {
        if(startRecoveryRequired){DrawStartRecovery();return;}
        // Outside repaint, only a visible dragon result still needs input events.
        if(Event.current.type!=EventType.Repaint&&(!dragon||!dragon.ResultVisible))return;
        if(ForgeLanguageMenu.IsOpen)return;
        if(TutorialActive&&!StarterChoiceActive)return;
        if(StartScreenActive||startScreenFade>0){DrawStartScreen();return;}
        if(promptStyle==null||promptStyle.font!=interfaceFont)
        {
            promptStyle=new GUIStyle(GUI.skin.label)
                {font=interfaceFont,fontSize=22,alignment=TextAnchor.MiddleCenter,wordWrap=true};
            promptStyle.normal.textColor=new Color(.94f,.88f,.72f);
            noteStyle=new GUIStyle(promptStyle){fontSize=18};
        }
        GUI.color=new Color(.9f,.85f,.72f,.8f);
        GUI.DrawTexture(new Rect(Screen.width*.5f-1,Screen.height*.5f-1,2,2),Texture2D.whiteTexture);
        GUI.color=Color.white;
        string prompt="";
        // Prompt priority: nothing while busy, the shelf item prompt, nothing when finished or at
        // the anvil, then a racked sword's label, then the focused sword's label.
        if(busy) prompt="";
        else if(targetItem!=null) prompt=ItemPrompt(targetItem);
        else if(runComplete) prompt="";
        else if(player.working) prompt="";
        else if(targetRack!=null&&targetRack.sword!=null)
            prompt=targetRack.sword.DisplayLabel;
        else if(targetSword!=null) prompt=targetSword.DisplayLabel;
        ForgeReadableUI.Prepare(interfaceFont);
        ForgeReadableUI.Caption(Screen.width*.5f,Screen.height*.68f,Screen.width*.7f,prompt);
        // Transient notices use the same scaled font as every other readable
        // card so short warnings do not become tiny reminders.
        if(Time.time<messageUntil)
            ForgeReadableUI.Caption(Screen.width*.5f,Screen.height*.12f,Screen.width*.74f,message);
        if(Held!=null)
            ForgeReadableUI.Caption(Screen.width*.5f,Screen.height-66*ForgeReadableUI.Scale,Screen.width*.65f,Held.DisplayLabel);
        if(!player.Captured&&!runComplete)
            ForgeReadableUI.Caption(Screen.width*.5f,Screen.height*.58f,Screen.width*.7f,ForgeLocalization.T("ui.826f8ad351"));
        DrawEconomyDetails();
        DrawFirstInteractionHint();
        DrawAnvilExitHints();
        if(WalletHUD!=null)WalletHUD.Draw();
        if(dragon!=null)dragon.DrawOverlay();
    }

    /// <summary>
    /// Bounds of the room's foundation box collider; every room check measures from its top surface
    /// and sides.
    /// </summary>
    private Bounds roomFloor;
    /// <summary>
    /// Last position found standing on static ground, kept 0.025 above it.
    /// </summary>
    private Vector3 safePlayerPosition;
    private bool spatialSafetyReady;
    /// <summary>
    /// The ground check runs at most every 0.25 seconds of unscaled time.
    /// </summary>
    private float nextGroundCheck;
    private readonly Collider[] spatialHits=new Collider[96];
    private readonly RaycastHit[] groundHits=new RaycastHit[24];

    /// <summary>
    /// Takes the first enabled, non-trigger box collider named Foundation that is wider than 4 on
    /// both x and z as the room floor. Without one, spatial recovery and pose checks are skipped
    /// and sword releases succeed where the sword is.
    /// </summary>
    private void InitializeSpatialSafety()
    {
        safePlayerPosition=player.transform.position;
        foreach(var box in FindObjectsByType<BoxCollider>(FindObjectsSortMode.None))
        {
            if(box.name=="Foundation"&&box.enabled&&!box.isTrigger&&box.bounds.size.x>4&&box.bounds.size.z>4)
            {
                roomFloor=box.bounds;spatialSafetyReady=true;break;
            }
        }
        if(!spatialSafetyReady)Debug.LogWarning("ForgeTax spatial safety: room foundation not found");
    }

    private static bool FinitePosition(Vector3 p)
    {
        return float.IsFinite(p.x)&&float.IsFinite(p.y)&&float.IsFinite(p.z);
    }

    /// <summary>
    /// True for a non-finite point or one outside the floor box widened by margin on x and z (a
    /// negative margin narrows it), lower than low below the floor top, or more than 7 above it.
    /// </summary>
    private bool OutsideRoom(Vector3 p,float margin,float low)
    {
        return !FinitePosition(p)||p.y<roomFloor.max.y-low||p.y>roomFloor.max.y+7
            ||p.x<roomFloor.min.x-margin||p.x>roomFloor.max.x+margin
            ||p.z<roomFloor.min.z-margin||p.z>roomFloor.max.z+margin;
    }

    /// <summary>
    /// A supported spot is inside the floor box narrowed by 0.23, no more than 0.6 above the floor
    /// top, with a static walkable surface (normal y above 0.7, slopes up to about 45 degrees)
    /// within 0.4 of a ray starting 0.15 above it, not part of the player.
    /// </summary>
    private bool SupportedPlayerPosition(Vector3 p)
    {
        if(OutsideRoom(p,-.23f,.15f)||p.y>roomFloor.max.y+.6f)return false;
        int count=Physics.RaycastNonAlloc(p+Vector3.up*.15f,Vector3.down,groundHits,.4f,~0,QueryTriggerInteraction.Ignore);
        for(int index=0;index<count;index++)
        {
            var hit=groundHits[index];
            if(hit.normal.y>.7f&&!hit.collider.attachedRigidbody&&!hit.collider.transform.IsChildOf(player.transform))
                return true;
        }
        return false;
    }

    /// <summary>
    /// The player part runs only while the player is free to move outside the anvil (or always when
    /// restoring): a player outside the room is moved back to the last safe spot, otherwise that
    /// spot is updated every 0.25 seconds. Then every floor sword outside the room is reactivated
    /// and released to a clear pose, or dropped above the safe spot when no pose is clear.
    /// </summary>
    private void RecoverSpatialState(bool restoring=false)
    {
        if(!spatialSafetyReady)return;
        if(restoring||(!StartScreenActive&&!runComplete&&!Campaign.finished&&!busy&&!issuingSwords
            &&player.enabled&&!player.actionLocked&&!player.working
            &&(!TutorialActive||StarterChoiceActive)))
        {
            var p=player.transform.position;
            // The player counts as outside when more than 0.05 past the sides or 0.45 below the
            // floor top.
            if(OutsideRoom(p,.05f,.45f))
            {
                player.AdoptViewPose(safePlayerPosition+Vector3.up*player.eyeHeight,view.transform.rotation);
                Debug.Log("ForgeTax spatial recovery: player");RequestCheckpoint();
            }
            else if(Time.unscaledTime>=nextGroundCheck)
            {
                nextGroundCheck=Time.unscaledTime+.25f;
                if(SupportedPlayerPosition(p))safePlayerPosition=p+Vector3.up*.025f;
            }
        }
        // Sword recovery is skipped on the start screen, and also while locked, issuing or
        // finished unless restoring.
        if(StartScreenActive||!restoring&&(busy||issuingSwords||runComplete||Campaign.finished))return;
        foreach(var sword in swords)
        {
            if(!sword||sword.place!=ForgeSword.Place.Floor||!OutsideRoom(sword.transform.position,.25f,1f))continue;
            sword.gameObject.SetActive(true);
            // When no clear pose is found, the sword is placed 1.2 above the safe player spot with
            // its motion stopped.
            if(!TrySafeSwordRelease(sword,false))
            {
                sword.SetPlace(ForgeSword.Place.Floor,null);
                sword.body.position=safePlayerPosition+Vector3.up*1.2f;
                sword.transform.position=sword.body.position;
                sword.body.linearVelocity=Vector3.zero;sword.body.angularVelocity=Vector3.zero;
            }
            Debug.Log("ForgeTax spatial recovery: sword");RequestCheckpoint();
        }
    }

    /// <summary>
    /// Syncs transforms so bounds reflect the pose just set, then requires every enabled,
    /// non-trigger pickup collider to sit at least 0.03 above the floor top and 0.06 inside the
    /// walls, and to overlap nothing but itself or the player by more than 0.002. A full overlap
    /// buffer counts as blocked, and a sword with no such collider is never clear.
    /// </summary>
    private bool IsSwordPoseClear(ForgeSword sword)
    {
        Physics.SyncTransforms();bool any=false;
        foreach(var collider in sword.PickupColliders)
        {
            if(!collider||!collider.enabled||collider.isTrigger)continue;any=true;
            var bounds=collider.bounds;
            if(bounds.min.y<roomFloor.max.y+.03f||bounds.min.x<roomFloor.min.x+.06f
                ||bounds.max.x>roomFloor.max.x-.06f||bounds.min.z<roomFloor.min.z+.06f
                ||bounds.max.z>roomFloor.max.z-.06f)return false;
            int count=Physics.OverlapBoxNonAlloc(bounds.center,bounds.extents+Vector3.one*.01f,spatialHits,
                Quaternion.identity,~0,QueryTriggerInteraction.Ignore);
            if(count==spatialHits.Length)return false;
            for(int index=0;index<count;index++)
            {
                var other=spatialHits[index];
                if(other.transform.IsChildOf(sword.transform)||other.transform.IsChildOf(player.transform))continue;
                if(Physics.ComputePenetration(collider,collider.transform.position,collider.transform.rotation,
                    other,other.transform.position,other.transform.rotation,out _,out float depth)&&depth>.002f)return false;
            }
        }
        return any;
    }

    /// <summary>
    /// Puts the sword on the floor at the first clear pose among up to sixteen: its current pose
    /// (carried swords only), then in front of the player, above the player, above the last safe
    /// spot, and above the floor centre at 1 and 1.8, each with the original rotation, laid flat
    /// along the player's yaw, or laid flat turned 90 degrees. A clear pose stops the sword and
    /// wakes its body; if none is clear the original pose returns and a carried sword goes back to
    /// the hand.
    /// </summary>
    private bool TrySafeSwordRelease(ForgeSword sword,bool carried)
    {
        var originalPosition=sword.transform.position;var originalRotation=sword.transform.rotation;
        sword.SetPlace(ForgeSword.Place.Floor,null);
        // Without room bounds the sword is released where it is, and this counts as success.
        if(!spatialSafetyReady)return true;
        float bodyYaw=player.transform.eulerAngles.y;
        for(int stage=0;stage<6;stage++)for(int tilt=0;tilt<3;tilt++)
        {
            // The current pose is tried only for a carried sword and only with its own rotation.
            if(stage==0&&(!carried||tilt>0))continue;
            Vector3 position=stage==0?originalPosition:stage==1
                ?player.transform.position+player.transform.forward*.65f+Vector3.up*.9f
                :stage==2?player.transform.position+Vector3.up*.9f
                :stage==3?safePlayerPosition+Vector3.up*1.1f
                :stage==4?new Vector3(roomFloor.center.x,roomFloor.max.y+1,roomFloor.center.z)
                :new Vector3(roomFloor.center.x,roomFloor.max.y+1.8f,roomFloor.center.z);
            var rotation=tilt==0?originalRotation
                :Quaternion.Euler(90,bodyYaw+(tilt==2?90:0),0);
            sword.transform.SetPositionAndRotation(position,rotation);
            sword.body.position=position;sword.body.rotation=rotation;
            if(IsSwordPoseClear(sword))
            {
                sword.body.linearVelocity=Vector3.zero;sword.body.angularVelocity=Vector3.zero;
                sword.body.collisionDetectionMode=CollisionDetectionMode.ContinuousDynamic;
                sword.IgnorePlayerCollision();
                sword.body.WakeUp();return true;
            }
        }
        sword.transform.SetPositionAndRotation(originalPosition,originalRotation);
        sword.body.position=originalPosition;sword.body.rotation=originalRotation;
        if(carried)sword.SetPlace(ForgeSword.Place.Held,carrySocket);
        return false;
    }
    public ForgeOpeningTutorial OpeningTutorial{get;private set;}
    public bool TutorialActive=>OpeningTutorial&&OpeningTutorial.Active;
    public bool StartScreenActive{get;private set;}
    /// <summary>
    /// Built as a new table on each access; Strike uses it on the start screen in place of
    /// ChancesFor.
    /// </summary>
    public static ForgeChances StartScreenChances=>new ForgeChances(new[]{0,0,500,500,0});
    private Texture2D startMouseIcon;
    /// <summary>
    /// The mouse prompt texture is built on first use and destroyed in OnDestroy.
    /// </summary>
    public Texture2D MousePromptTexture
    {
        get
        {
            if(!startMouseIcon)startMouseIcon=CreateStartMouseIcon();
            return startMouseIcon;
        }
    }
    public static string StartLabel{get{return ForgeLocalization.T("menu2.startGame");}}

    /// <summary>
    /// Sets up the start screen: starts the fade-in, creates a fresh campaign, places a heated
    /// serial 0 sword on the anvil, moves the player to the work stand in its working camera pose
    /// with the hammer raised, and boosts the ambience.
    /// </summary>
    private void BeginStartScreen()
    {
        StartScreenActive=true;
        ForgeSaveStore.Read<ForgeSavedRun>(RunDocument);
        bootRevealing=true;startScreenFade=1;
        StartCoroutine(RevealStartScreen());
        startPlayerPosition=player.transform.position;
        startPlayerRotation=player.transform.rotation;
        startCameraFov=view.fieldOfView;
        campaign=new ForgeCampaign();campaign.BeginRound();
        var sword=Instantiate(swordPrefab,anvilSocket.position,anvilSocket.rotation);
        sword.name="Start screen — heated basic sword";
        sword.Initialize(0,sound,enhancementBalance);
        sword.heated=true;sword.SetPlace(ForgeSword.Place.Anvil,anvilSocket);
        swords.Add(sword);OnAnvil=sword;
        // The CharacterController is disabled while the transform is moved, because an enabled
        // controller overrides direct position changes.
        var controller=player.GetComponent<CharacterController>();controller.enabled=false;
        player.transform.SetPositionAndRotation(workStand.position,workStand.rotation);
        controller.enabled=true;
        player.BeginWork(workStand);
        view.transform.localPosition=new Vector3(0,player.eyeHeight,0)+player.workEyeOffset;
        view.transform.localRotation=Quaternion.Euler(player.workLookPitch,0,0);
        view.fieldOfView=player.workFieldOfView;
        hammer.SetPositionAndRotation(hammerReady.position,hammerReady.rotation);
        sound.StartScreenAmbienceGain=2;
        anvilDisplay.SetStartScreen(true);
        ClearTarget();ClearLocalizedNotice();
    }

    /// <summary>
    /// Ignores input until the reveal finishes. After a successful blow it starts the exit
    /// transition once, under GuardStartTransition, as soon as busy is released. A left click
    /// strikes, unless the selected slot is protected, which opens the saves page of the language
    /// menu instead.
    /// </summary>
    private void UpdateStartScreen()
    {
        if(bootRevealing)return;
        if(OnAnvil)OnAnvil.SetGlow(OnAnvil.ForgeHeat);
        if(startScreenSucceeded)
        {
            if(!busy&&!startScreenTransition)
            {
                startScreenTransition=true;StartCoroutine(GuardStartTransition(EnterGameFromStartScreen()));
            }
            return;
        }
        // The mouse being visible/clickable is the invitation to begin: strike with any
        // left button over the window, regardless of in-game cursor capture state.
        if(Mouse.current!=null&&Mouse.current.leftButton.wasPressedThisFrame)
        {
            if(ForgeSaveStore.IsProtected(RunDocument))
            {
                var menu=GetComponent<ForgeLanguageMenu>();
                menu.Open();menu.ShowPage(ForgeLanguageMenu.Page.Saves);return;
            }
            Strike();
        }
    }

    /// <summary>
    /// Outside the editor, waits for Unity's splash screen to finish, then 0.25 real-time seconds,
    /// then fades the black overlay out over 1.2 unscaled seconds.
    /// </summary>
    private IEnumerator RevealStartScreen()
    {
        while(!Application.isEditor&&!UnityEngine.Rendering.SplashScreen.isFinished)yield return null;
        yield return new WaitForSecondsRealtime(.25f);
        for(float t=0;t<1.2f;t+=Time.unscaledDeltaTime)
        {
            startScreenFade=1-Mathf.SmoothStep(0,1,t/1.2f);
            yield return null;
        }
        startScreenFade=0;bootRevealing=false;
    }

    /// <summary>
    /// Waits HeatingTimeScale seconds, fades to black over the same time, holds 0.15 seconds, and
    /// returns the player and camera to the pose from before the start screen. Then it either
    /// restores the saved run, resuming the tutorial at its checkpoint phase when it has one, or
    /// starts the opening tutorial on a fresh run.
    /// </summary>
    private IEnumerator EnterGameFromStartScreen()
    {
        // A short pause after the first strike lets its feedback register.
        yield return new WaitForSeconds(HeatingTimeScale);
        for(float t=0;t<HeatingTimeScale;t+=Time.deltaTime){startScreenFade=Mathf.Clamp01(t/HeatingTimeScale);yield return null;}
        startScreenFade=1;
        yield return new WaitForSeconds(.15f);
        anvilDisplay.SetStartScreen(false);
        sound.StartScreenAmbienceGain=1;
        player.EndWork();
        var controller=player.GetComponent<CharacterController>();controller.enabled=false;
        player.transform.SetPositionAndRotation(startPlayerPosition,startPlayerRotation);
        controller.enabled=true;
        view.transform.localPosition=new Vector3(0,player.eyeHeight,0);
        view.transform.localRotation=Quaternion.identity;view.fieldOfView=startCameraFov;
        player.EndWork();
        // The save is read before ResetRun and before anything of the new run is saved.
        var saved=ForgeSaveStore.Read<ForgeSavedRun>(RunDocument);
        // The start screen flag and busy are cleared first because ResetRun does nothing while
        // either is set.
        StartScreenActive=false;busy=false;nextStrike=0;
        ResetRun(true);
        startScreenFade=0;
        if(ValidSave(saved))
        {
            yield return RestoreSavedRun(saved);
            // A restored run with an opening checkpoint above 0 resumes the tutorial at that
            // phase.
            if(saved.openingCheckpoint>0)
            {
                OpeningTutorial=gameObject.AddComponent<ForgeOpeningTutorial>();
                OpeningTutorial.Begin(this,saved.openingCheckpoint);
            }
            yield break;
        }
        OpeningTutorial=gameObject.AddComponent<ForgeOpeningTutorial>();
        OpeningTutorial.Begin(this);
    }

    /// <summary>
    /// Issues the first supply with no delay, only after the tutorial has ended and while no swords
    /// exist and none are being issued.
    /// </summary>
    public void CompleteOpeningTutorial()
    {
        if(!OpeningTutorial||OpeningTutorial.Active||issuingSwords||swords.Count!=0)return;
        busy=false;player.actionLocked=false;
        StartCoroutine(IssueSwords(true,0));
    }

    /// <summary>
    /// Draws the bobbing mouse prompt (dimmed while busy) and the save slot hint until the first
    /// blow succeeds, then the black fade overlay whenever its alpha is above zero.
    /// </summary>
    private void DrawStartScreen()
    {
        int savedDepth=GUI.depth;
        Color savedColor=GUI.color;
        GUI.depth=-900;
        if(StartScreenActive&&!startScreenSucceeded)
        {
            if(!startMouseIcon)startMouseIcon=CreateStartMouseIcon();
            float readableScale=Mathf.Min(Screen.width/1920f,Screen.height/1080f),bob=Mathf.Sin(Time.time*2.5f)*7*readableScale;
            GUI.color=new Color(1,.91f,.69f,busy?.35f:.85f+Mathf.Sin(Time.time*2.5f)*.15f);
            GUI.DrawTexture(new Rect(Screen.width*.5f-38*readableScale,
                Screen.height-165*readableScale+bob,76*readableScale,110*readableScale),startMouseIcon);
            GUI.color=new Color(.86f,.81f,.68f);
            var hint=new GUIStyle(GUI.skin.label){font=interfaceFont,fontSize=Mathf.Max(14,Mathf.RoundToInt(23*readableScale)),
                alignment=TextAnchor.MiddleRight};
            GUI.Label(new Rect(Screen.width-530*readableScale,Screen.height-75*readableScale,490*readableScale,42*readableScale),
                "ESC  ·  "+ForgeLocalization.T("menu2.saves")+"  /  "+ForgeLocalization.T("menu2.slot")+" "+SaveSlot,hint);
        }
        if(startScreenFade>0)
        {
            GUI.color=new Color(0,0,0,startScreenFade);GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),Texture2D.whiteTexture);
        }
        GUI.color=savedColor;GUI.depth=savedDepth;
    }

    // Hand-built bitmap of the left mouse button prompt.
    private static Texture2D CreateStartMouseIcon()
    {
        // Builds a 64 by 92 white mask with a rounded-rectangle signed distance of half size 23 by
        // 36 and corner radius 13; pixels with distance between -2.5 and 0 form the outline.
        // Texture2D pixel rows start at the bottom, so the dividers, the left highlight (x below
        // 28, y above 54) and the wheel sit in the upper part of the shape.
        var texture=new Texture2D(64,92,TextureFormat.RGBA32,false){name="Left mouse button prompt",
            filterMode=FilterMode.Bilinear,hideFlags=HideFlags.DontSave};
        var pixels=new Color[64*92];
        for(int y=0;y<92;y++)for(int x=0;x<64;x++)
        {
            // outerX and outerY are the distances past the box half size on each axis; adding 13
            // shrinks the box so the corner distance can add the radius back.
            float outerX=Mathf.Abs(x-31.5f)-23,outerY=Mathf.Abs(y-45.5f)-36;
            float distance=new Vector2(Mathf.Max(outerX+13,0),Mathf.Max(outerY+13,0)).magnitude
                +Mathf.Min(Mathf.Max(outerX+13,outerY+13),0)-13;
            bool outline=distance<=0 && distance>=-2.5f;
            bool divider=distance<0 && (Mathf.Abs(x-31.5f)<1.2f && y>48 || Mathf.Abs(y-49)<1.2f);
            bool leftHighlight=distance<-5 && x<28 && y>54;
            bool wheel=Mathf.Abs(x-31.5f)<2 && y>61 && y<72;
            // Everything drawn is white; only alpha differs: 1 for outline, dividers and wheel,
            // 0.8 for the highlight, 0 elsewhere.
            pixels[y*64+x]=new Color(1,1,1,outline||divider||wheel?1:leftHighlight?.8f:0);
        }
        texture.SetPixels(pixels);texture.Apply();return texture;
    }

    private void OnDestroy(){if(startMouseIcon)Destroy(startMouseIcon);}

    /// <summary>
    /// Deposits the held, unbroken sword into the vending intake when free, not at the anvil and
    /// the campaign is not finished.
    /// </summary>
    public bool DepositHeldSword()
    {
        if(busy||runComplete||Campaign.finished||player.working||vending==null||Held==null||Held.broken)return false;
        StartCoroutine(DepositSwordMotion(Held));return true;
    }

    /// <summary>
    /// Swings the sword into line behind the intake and feeds it in, shrinking it to nothing over
    /// the last 20 percent of the feed. A real deposit removes the sword from the room, uses up an
    /// order and credits the campaign; a tutorial deposit credits nothing. The finally block
    /// removes the alignment transform and unlocks even when the motion is cut short.
    /// </summary>
    private IEnumerator DepositSwordMotion(ForgeSword sword,bool tutorial=false)
    {
        // Disabling the evolution and visual components stops them from driving the sword while it
        // is moved and scaled.
        Lock(true);Held=null;sword.SetPlace(ForgeSword.Place.Heating,null);
        if(sword.Evolution!=null)sword.Evolution.enabled=false;
        var visual=sword.GetComponent<ForgeSwordVisual>();if(visual!=null)visual.enabled=false;
        var originalScale=sword.transform.localScale;
        var dock=new GameObject("Temporary deposit alignment").transform;
        if(tutorial)tutorialDepositDock=dock;
        // Swing the blade from the carried pose into the intake cylinder.
        dock.SetPositionAndRotation(vending.intake.position,vending.intake.rotation);
        // The dock is turned 90 degrees about x from the intake's rotation.
        dock.rotation=vending.intake.rotation*Quaternion.Euler(90,0,0);
        // tipDistance becomes the farthest reach of the sword's renderer bounds corners along its
        // up axis from its pivot, at least 0.35; the dock is pulled back from the intake by that
        // much.
        float tipDistance=.35f;
        foreach(var renderer in sword.GetComponentsInChildren<Renderer>())
        {
            if(!renderer.enabled||renderer is ParticleSystemRenderer)continue;
            var bounds=renderer.bounds;
            for(int corner=0;corner<8;corner++)
            {
                var point=bounds.center+Vector3.Scale(bounds.extents,
                    new Vector3((corner&1)==0?-1:1,(corner&2)==0?-1:1,(corner&4)==0?-1:1));
                tipDistance=Mathf.Max(tipDistance,Vector3.Dot(point-sword.transform.position,sword.transform.up));
            }
        }
        dock.position-=vending.intake.forward*tipDistance;
        try{
        yield return Move(sword.transform,dock,.34f,.06f);
        sound.PlayCue(ForgeAudio.Cue.SwordFeed,vending.intake.position);
        var from=sword.transform.position;
        // The feed pushes the sword forward by tipDistance + 0.3 over the cue's duration; scale
        // stays full until k = 0.8, then eases to zero at k = 1.
        for(float t=0,feedDuration=sound.SwordFeedDuration;t<feedDuration;t+=Time.deltaTime)
        {
            float k=Mathf.Clamp01(t/feedDuration);
            sword.transform.position=from+vending.intake.forward*(k*(tipDistance+.3f));
            sword.transform.localScale=originalScale*(1-Mathf.SmoothStep(0,1,Mathf.InverseLerp(.8f,1,k)));
            yield return null;
        }
        // Tutorial swords were never added to the list of swords and use no order.
        if(!tutorial){swords.Remove(sword);ordersLeft=Mathf.Max(0,ordersLeft-1);}
        int credits=tutorial?0:Campaign.DepositCredit(sword);
        // The bonus notice shows credits beyond one: a deposit worth 3 credits announces 2.
        if(credits>1)GetComponent<ForgeUnlockPresentation>()?.Bonus("hook","ui.sword_credit_gain",credits-1);
        sword.gameObject.SetActive(false);Destroy(sword.gameObject);
        RefreshDisplays();}
        finally{if(dock)Destroy(dock.gameObject);if(tutorial)tutorialDepositDock=null;Lock(false);}
    }
}
