/*
 * Runs a scripted opening cutscene: it takes over the room's camera and player, darkens the
 * furnace, then drives one coroutine through timed camera moves and dragon dialogue before handing
 * control back. Begin snapshots the home camera pose, the player's enabled state, the eye geometry
 * and the furnace lighting, then starts either the full Opening or ResumeOpening from a saved
 * checkpoint. Say posts a line and waits for Update or OnGUI input to set advance or choice, while
 * Focus and Tween animate the camera. Finish and OnDisable both go through RestoreEnvironment, and
 * OnGUI draws the fade, eyelids, dialogue box, yes/no buttons and skip hint.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public sealed class ForgeOpeningTutorial : MonoBehaviour
{
    /// <summary>
    /// Set when a skip arrives during the starter relic step; Opening and ResumeOpening check it
    /// after StarterChoice and go to Finish(true) instead of the contract ending.
    /// </summary>
    bool skipAfterChoice;
    public bool Active { get; private set; }
    public bool Choosing { get; private set; }
    public bool Ready { get; private set; }
    public bool CanSkip { get; private set; }
    public bool SelectingRelic { get; private set; }
    /// <summary>
    /// Empty whenever korean is empty, which ClearLine guarantees. For "ko" and "en" the literal
    /// text is used; any other language looks up "opening." plus lineId with the English text as
    /// fallback, e.g. "opening.furnace".
    /// </summary>
    public string CurrentLine { get { return string.IsNullOrEmpty(korean) ? "" : ForgeLocalization.LanguageCode == "ko" ? korean : ForgeLocalization.LanguageCode == "en" ? english : ForgeLocalization.T("opening." + lineId, english); } }
    string lineId;
    public int VisibleCharacters { get; private set; }
    public event Action<string> StageChanged;
    /// <summary>
    /// Other code compares these strings: Skip checks "Camera/StarterRelics" and
    /// "StarterRelics/Chosen", and OnGUI draws eyelids only in "PlayerWake", so renaming a stage
    /// changes behaviour.
    /// </summary>
    public string Stage { get; private set; } = "Idle";
    /// <summary>
    /// choice stays -1 while a question waits; Choose stores 0 for yes and 1 for no, and Opening
    /// treats only 0 as yes. selected is the keyboard highlight, -1 until an arrow, A or D press.
    /// </summary>
    int choice = -1, selected = -1;
    /// <summary>
    /// Alpha of the full-screen black overlay drawn in OnGUI; 1 is fully black.
    /// </summary>
    float black = 1f;
    string korean = "", english = "";
    ForgeRoom room;
    ForgeDragonMurmur voice;
    Coroutine sequence;
    /// <summary>
    /// These dictionaries hold the furnace's lit values at capture time so SetFurnace can scale
    /// them by a gain and RestoreEnvironment can put them back.
    /// </summary>
    readonly Dictionary<Light, float> lamps = new Dictionary<Light, float>();
    readonly Dictionary<Renderer, MaterialPropertyBlock> emberBlocks = new Dictionary<Renderer, MaterialPropertyBlock>();
    readonly Dictionary<Renderer, Color> emberColors = new Dictionary<Renderer, Color>();
    readonly Dictionary<ParticleSystem, bool> fires = new Dictionary<ParticleSystem, bool>();
    readonly Dictionary<GameObject, bool> heatObjects = new Dictionary<GameObject, bool>();
    /// <summary>
    /// Captured once in Begin; Finish returns the camera here, StarterChoice keeps its camera
    /// height, and the relic checkpoints save this pose.
    /// </summary>
    Vector3 homePosition; Quaternion homeRotation; float homeFov;
    /// <summary>
    /// advance is set by Advance and consumed by Say's wait loop; finishing blocks Advance and Skip
    /// once the return has started.
    /// </summary>
    bool playerEnabled, finishing, advance;
    /// <summary>
    /// Frame on which the current line became ready; Advance and Choose ignore input from that same
    /// frame or earlier.
    /// </summary>
    int readyFrame = 0;
    /// <summary>
    /// shake is the shake length in seconds and shakeAge the time since it began; eyeOpen runs 0 to
    /// 1 for the eyelid overlay.
    /// </summary>
    float eyeOpen = 0f, shake = 0f, shakeAge = 0f;
    float revealProgress = 0f;
    GUIStyle skipLabel, skipKey;
    /// <summary>
    /// Camera pose taken when a roar line begins; LateUpdate offsets the camera from it and snaps
    /// back to it when the shake ends.
    /// </summary>
    Vector3 stablePosition; Quaternion stableRotation; float stableFov; Color quotaColor;
    Vector3 eyePosition, eyeScale, eyeSurfaceScale;
    TextMesh quotaDisplay;
    /// <summary>
    /// Ignored while a run is already active. A checkpoint above zero resumes instead of playing
    /// from the start.
    /// </summary>
    public void Begin(ForgeRoom owner, int checkpoint = 0)
    {
        if (Active) return;
        if (voice) Destroy(voice.gameObject);
        // Clears everything a previous run may have left, since CaptureFurnace refills the
        // dictionaries and the flags steer the new sequence.
        lamps.Clear(); emberBlocks.Clear(); emberColors.Clear(); fires.Clear(); heatObjects.Clear(); finishing = false; SelectingRelic = false; skipAfterChoice = false; black = 1f; eyeOpen = 0f; shake = 0f; ClearLine();
        CanSkip = ForgeTutorialProgress.CanSkip;
        room = owner; Active = true; homePosition = room.view.transform.position; homeRotation = room.view.transform.rotation; homeFov = room.view.fieldOfView;
        // The player's prior enabled state is remembered so Finish and OnDisable can restore it
        // rather than forcing it on.
        playerEnabled = room.player.enabled; room.player.enabled = false; room.player.actionLocked = true; room.player.Capture();
        room.ClearLocalizedNotice();
        GameObject voiceObject = new GameObject("Opening / dragon murmur"); voiceObject.transform.SetParent(transform, false); voice = voiceObject.AddComponent<ForgeDragonMurmur>(); voice.Initialize(room.dragon.transform);
        // Opening overwrites the eye's position and scale with stare values, so the originals are
        // kept for RestoreEnvironment.
        eyePosition = room.dragon.eye.localPosition; eyeScale = room.dragon.eye.localScale; eyeSurfaceScale = room.dragon.eyeSurface.localScale;
        ForgeTributeMeter meter = FindFirstObjectByType<ForgeTributeMeter>();
        // Uses the tribute meter's required text when a meter exists, otherwise the room's ledger
        // text; its colour is saved because the Quota shot tints it.
        quotaDisplay = meter ? meter.requiredText : room.ledgerText; quotaColor = quotaDisplay.color;
        // Capture must come before SetFurnace(0), otherwise the stored intensities and colours
        // would already be zero.
        CaptureFurnace(); SetFurnace(0f);
        sequence = StartCoroutine(checkpoint > 0 ? ResumeOpening(checkpoint) : Opening());
    }
    void SetStage(string value) { Stage = value; StageChanged?.Invoke(value); }
    void Update()
    {
        // No input is taken while the language menu or debug console holds focus.
        if (!Active || ForgeLanguageMenu.IsOpen || ForgeDebugConsole.BlocksInput) return;
        // P is checked before the relic and choice branches so skipping works in every state; Skip
        // itself decides whether to act now or later.
        if (Keyboard.current != null && Keyboard.current.pKey.wasPressedThisFrame) { Skip(); return; }
        // While choosing a relic the player is in control, so clicks and space are not routed to
        // Advance.
        if (SelectingRelic) return;
        if (Choosing)
        {
            // The cursor is released every frame during a question so the OnGUI buttons stay
            // clickable.
            room.player.ReleaseCursor(); var k = Keyboard.current;
            if (k != null)
            {
                if (k.leftArrowKey.wasPressedThisFrame || k.aKey.wasPressedThisFrame) selected = 0;
                if (k.rightArrowKey.wasPressedThisFrame || k.dKey.wasPressedThisFrame) selected = 1;
                // Confirming needs a highlight first; a press of space or enter with selected at
                // -1 does nothing.
                if (selected >= 0 && (k.spaceKey.wasPressedThisFrame || k.enterKey.wasPressedThisFrame)) { Choose(selected == 0); return; }
            }
        }
        else if ((Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame) || (Keyboard.current != null && Keyboard.current.spaceKey.wasPressedThisFrame))
            Advance();
    }
    /// <summary>
    /// Returns whether the press was accepted; it only raises a flag that Say picks up on its next
    /// frame.
    /// </summary>
    public bool Advance()
    {
        if (!Active || !Ready || Choosing || finishing || ForgeLanguageMenu.IsOpen || Time.frameCount <= readyFrame) return false;
        advance = true; return true;
    }
    /// <summary>
    /// Storing a choice of 0 or more ends Say's wait loop; Choosing and Ready are cleared at once
    /// so a second press in the same frame is rejected.
    /// </summary>
    public bool Choose(bool yes)
    {
        if (!Active || !Choosing || !Ready || ForgeLanguageMenu.IsOpen || Time.frameCount <= readyFrame) return false;
        choice = yes ? 0 : 1;
        Choosing = false; Ready = false; room.player.Capture(); return true;
    }
    public void Skip()
    {
        // Skip has no effect during the return, while the menu is open, or when progress does not
        // allow skipping.
        if (!Active || !CanSkip || finishing || ForgeLanguageMenu.IsOpen) return;
        if (SelectingRelic) { skipAfterChoice = true; return; }
        // During relic selection or right after a pick, skipping is deferred: StarterChoice runs
        // to its end and the caller then finishes as skipped.
        if (Stage == "Camera/StarterRelics" || Stage == "StarterRelics/Chosen") { skipAfterChoice = true; return; }
        if (sequence != null) StopCoroutine(sequence);
        room.ClearTutorialDeposit();
        // Finish(true) still runs StarterChoice when the relic has not been taken, so skipping
        // never bypasses the free relic.
        sequence = StartCoroutine(Finish(true));
    }
    IEnumerator Opening()
    {
        SetStage("PlayerWake");
        room.view.transform.SetPositionAndRotation(DialoguePosition, Quaternion.LookRotation(DialogueTarget - DialoguePosition));
        room.view.fieldOfView = 60f;
        ForgeDragonTribute d = room.dragon;
        // The eye stays hidden and unrevealed until the EyesOpen stage.
        d.eye.gameObject.SetActive(false); d.LivingEye.SetReveal(0f);
        yield return new WaitForSeconds(0.35f);
        // The black fade and the eyelid overlay open together over 1.1 seconds.
        yield return Tween(1.1f, u => { black = 1f - u; eyeOpen = u; });
        yield return new WaitForSeconds(0.65f);
        SetStage("Approach"); yield return d.ApproachWindow();
        yield return new WaitForSeconds(0.55f);
        SetStage("EyesOpen");
        d.eye.gameObject.SetActive(true);
        // These stare values replace the saved geometry until RestoreEnvironment.
        d.eye.localScale = ForgeDragonEye.StareScale;
        d.eye.localPosition = ForgeDragonEye.StareLocalPosition;
        d.LivingEye.SetReveal(0f);
        yield return Tween(0.7f, u => d.LivingEye.SetReveal(u));
        SetStage("OpeningStare");
        yield return Silence(2.0f);
        yield return Say("opening_pause", "...", "...", ForgeDragonMurmur.Mood.Dry, minimumSeconds: 0f);
        SetStage("Pause/BeforeInsult");
        yield return Silence(1f);
        yield return Say("ugly_dwarves", "드워프들은 하나같이 못생겼군", "Every last dwarf is ugly.", ForgeDragonMurmur.Mood.Dry);
        SetStage("Pause/BeforeQuestion");
        yield return Silence(2f);
        // ask is true, so Say waits for Choose instead of Advance.
        yield return Say("can_forge", "검은 만들 줄 알지?", "You know how to make a sword, right?", ForgeDragonMurmur.Mood.Question, true);
        if (choice == 0) { yield return Say("yes_good", "좋아", "Good.", ForgeDragonMurmur.Mood.Dry);
            yield return Say("yes_claim", "안다고 했으니까", "You said you know how.", ForgeDragonMurmur.Mood.Low);
            yield return Say("yes_threat", "제대로 안 만들면 죽일게", "Get it wrong and I'll kill you.", ForgeDragonMurmur.Mood.Threat);
        }
        else { SetStage("Pause/AfterNo"); yield return Silence(1f); yield return Say("no_sigh", "하........", "Hah........", ForgeDragonMurmur.Mood.Dry);
            yield return Say("no_once", "한 번만 말할 테니", "I'm only saying this once.", ForgeDragonMurmur.Mood.Threat);
            yield return Say("no_listen", "집중해서 들어", "Pay attention.", ForgeDragonMurmur.Mood.Threat);
        }
        // ClearLine hides the old text during the move. The camera sits 1.65 units along the
        // furnace mouth's negative up axis and 0.2 units higher.
        ClearLine(); yield return Focus("Furnace", room.furnaceMouth.position, room.furnaceMouth.position - room.furnaceMouth.up * 1.65f + Vector3.up * 0.20f, 55);
        // SetFurnace is the tick, so the furnace relights from dark to full over 0.7 seconds.
        yield return Tween(0.7f, SetFurnace);
        yield return Say("furnace", "저건 화로야.", "That's the furnace.", ForgeDragonMurmur.Mood.Low);
        yield return Say("heat", "검을 집었으면 먼저 달궈.", "Pick up a sword, then heat it first.", ForgeDragonMurmur.Mood.Low);
        // The offset uses the anvil's forward flattened onto the ground plane, so the camera stays
        // level regardless of the anvil's tilt.
        ClearLine(); Vector3 anvilTarget = room.anvilSocket.position; yield return Focus("Anvil", anvilTarget, anvilTarget - Vector3.ProjectOnPlane(room.anvilDisplay.transform.forward, Vector3.up).normalized * 1.45f + Vector3.up * 0.7f, 55);
        yield return Say("anvil", "달궜으면 모루에 올려.", "Once it's hot, put it on the anvil.", ForgeDragonMurmur.Mood.Low);
        yield return Say("hit", "그리고 쳐.", "Then strike it.", ForgeDragonMurmur.Mood.Low);
        // Point given in the anvil display's local space, so it follows the anvil if it moves.
        Vector3 streakTarget = room.anvilDisplay.transform.TransformPoint(new Vector3(0.3315f, -0.043f, -0.078f)); ClearLine();
        yield return Focus("Streak", streakTarget, Frontal(room.anvilDisplay.transform, streakTarget, 1.3f), 50);
        // The charge demo runs only across the three Frenzy lines and stops before the ticket
        // shot.
        room.anvilDisplay.BeginTutorialChargeDemo();
        yield return Say("charge_hits", "망치질할 때마다 신들림 횟수가 올라가.", "Every hammer strike builds up Frenzy.", ForgeDragonMurmur.Mood.Low, minimumSeconds: 3.4f);
        yield return Say("streak", "검 하나에 10번을 채우면, 다음 타격에 신들림이 발동해.", "Build up ten strikes on one sword. Frenzy starts on the next strike.", ForgeDragonMurmur.Mood.Low);
        yield return Say("streak_safety", "신들림 중에는 검이 파괴되지 않아", "Your sword cannot break while it lasts.", ForgeDragonMurmur.Mood.Low);
        room.anvilDisplay.EndTutorialChargeDemo();
        ForgeTicketPaper tickets = FindFirstObjectByType<ForgeTicketPaper>();
        // Without ticket paper the shot falls back to the anvil display, and Toward places the
        // camera on the line back toward the home position.
        Vector3 drawTarget = tickets ? tickets.transform.position : room.anvilDisplay.transform.position; ClearLine();
        yield return Focus("Tickets", drawTarget, tickets ? Frontal(tickets.transform, drawTarget, 1.65f) : Toward(drawTarget, 1.65f), 51);
        yield return Say("draw", "네가 망치를 칠 때마다\n여기서 결과 하나가 뽑혀.", "Every time you swing your hammer,\none result is drawn from here.", ForgeDragonMurmur.Mood.Low);
        yield return Say("tickets", "표가 많을수록 뽑힐 가능성도 높아져.", "More tickets mean a higher chance of being drawn.", ForgeDragonMurmur.Mood.Low);
        ClearLine(); yield return Focus("Tribute", room.tributeMouth.position, room.dragon.transform.TransformPoint(new Vector3(0, 1.9f, -1.65f)), 57);
        yield return Say("offer", "다 만들었으면 여기 둬.", "When you're done, put it here.", ForgeDragonMurmur.Mood.Low);
        yield return Say("count", "몇 자루를 올리든 상관없어.", "I don't care how many swords you offer.", ForgeDragonMurmur.Mood.Low);
        yield return Say("pay", "보수는 충분히 줄 테니", "I'll pay you well.", ForgeDragonMurmur.Mood.Low);
        // The text object must carry a Renderer; its bounds centre is the aim point.
        Vector3 quotaTarget = quotaDisplay.GetComponent<Renderer>().bounds.center; ClearLine();
        yield return Focus("Quota", quotaTarget, Frontal(quotaDisplay.transform, quotaTarget, 1.5f), 52);
        quotaDisplay.color = new Color(1f, 0.91f, 0.64f);
        yield return Say("quota", "내가 원하는 만큼 채워.", "Meet the value I demand.", ForgeDragonMurmur.Mood.Low);
        quotaDisplay.color = quotaColor;
        ClearLine(); yield return Focus("Bell", room.bellButton.position, room.bellButton.position - d.transform.forward * 1.05f + Vector3.up * 0.45f, 51);
        yield return Say("bell", "끝났으면 종을 쳐.", "When you're done, ring the bell.", ForgeDragonMurmur.Mood.Low);
        yield return Silence(0.65f);
        ClearLine(); yield return Focus("DragonWarning", DialogueTarget, DialoguePosition, 60);
        yield return Say("if", "만약", "But if...", ForgeDragonMurmur.Mood.Threat);
        yield return Say("shortfall", "상납량이 부족하다면", "...the tribute comes up short,", ForgeDragonMurmur.Mood.Threat);
        yield return Silence(0.75f);
        yield return Say("failure", "내 인내심은 세 번까지다.", "My patience ends with the third failure.", ForgeDragonMurmur.Mood.Threat);
        // Averages the positions of the non-null rack slots and keeps the last one's transform for
        // facing. Two slots at (0,1,0) and (2,1,0) give a target of (1,1.35,0).
        Vector3 rackCenter = Vector3.zero; Transform rackTransform = null; int rackCount = 0;
        foreach (ForgeWeaponRackSlot rackSlot in room.rackSlots) if (rackSlot) { rackCenter += rackSlot.transform.position; rackTransform = rackSlot.transform; rackCount++; }
        // The rack shot and its line are dropped when there are no slots.
        if (rackCount > 0)
        {
            rackCenter = rackCenter / rackCount + Vector3.up * 0.35f; ClearLine();
            yield return Focus("Rack", rackCenter, Frontal(rackTransform, rackCenter, 2.15f), 57);
            yield return Say("rack", "불안하면 거치대에 검 여유분을 걸어놔.", "If you're nervous, hang some spare swords on the rack.", ForgeDragonMurmur.Mood.Low);
        }
        // Aim between the intake and the shop slots so the close-up frames the whole machine.
        Vector3 vendingTarget = room.vending.intake.position + Vector3.up * 0.35f;
        Vector3 shopTargetCenter = Vector3.zero; int shopTargetCount = 0;
        foreach (ForgeItemSlot shopSlot in room.shopSlots) if (shopSlot) { shopTargetCenter += shopSlot.transform.position; shopTargetCount++; }
        // With shop slots present, the target sits 58% of the way from the intake to their average
        // position, replacing the raised intake point.
        if (shopTargetCount > 0) vendingTarget = Vector3.Lerp(room.vending.intake.position, shopTargetCenter / shopTargetCount, 0.58f);
        ClearLine();
        yield return Focus("Vending", vendingTarget, Frontal(room.vending.transform, vendingTarget, 2.1f), 56);
        yield return Say("exchange", "검을 들고 넣어서 유물과 교환해.", "Put a sword in to exchange it for relics.", ForgeDragonMurmur.Mood.Low);
        // The room's deposit demonstration is awaited before the next line.
        ClearLine(); SetStage("Vending/Deposit"); yield return room.DemonstrateSwordDeposit();
        yield return Say("equal", "무슨 검을 넣든 가치는 같아.", "Every sword is worth the same here.", ForgeDragonMurmur.Mood.Low);
        yield return Silence(0.65f);
        yield return Say("unused", "안 쓸 검을 넣어.", "Use a sword you don't need.", ForgeDragonMurmur.Mood.Dry);
        yield return Say("free_relic", "기분이니 공짜로 하나 가져가라.", "I'm feeling generous. Take one for free.", ForgeDragonMurmur.Mood.Dry);
        yield return StarterChoice();
        // A skip deferred during the relic step ends the run here without the contract ending.
        if (skipAfterChoice) { yield return Finish(true); yield break; }
        yield return ContractEnding();
    }
    /// <summary>
    /// Shows the contract terms, optionally framing a calendar, then returns to the dragon and
    /// finishes normally.
    /// </summary>
    IEnumerator ContractEnding()
    {
        ForgeRoundCalendar calendar = FindFirstObjectByType<ForgeRoundCalendar>();
        if (calendar)
        {
            // Aims 0.16 units below the calendar page, or below the calendar itself when it has no
            // page.
            Vector3 calendarTarget = (calendar.page ? calendar.page.position : calendar.transform.position)
                                     - Vector3.up * 0.16f;
            ClearLine();
            yield return Focus("Calendar", calendarTarget,
                Frontal(calendar.transform, calendarTarget, 1.8f), 50);
        }
        yield return Say("contract_days", "오늘부터 21일 동안이다.", "Twenty-one days, starting today.");
        yield return Say("contract_terms", "5월 5일까지 계약을 잘 지키면", "Honor your contract through May 5...");
        yield return Say("contract_freedom", "넌 자유야.", "...and you're free.", ForgeDragonMurmur.Mood.Dry);
        yield return Say("merchant_days", "3일을 주기로 상인이 찾아온다더군.", "I hear a merchant comes by every three days.");
        yield return Say("calendar_check", "달력을 잘 확인해.", "Keep an eye on the calendar.");
        ClearLine();
        yield return Focus("ReturnTribute", DialogueTarget, DialoguePosition, 60);
        yield return Silence(1f);
        yield return Say("replace", "또 새로 데려오게 하지 마.", "Don't make me find another one.", ForgeDragonMurmur.Mood.Threat);
        yield return Say("begin", "시작해.", "Begin.", ForgeDragonMurmur.Mood.Threat);
        yield return Silence(0.7f);
        // Finish(false) is the only route that records the tutorial as completed.
        yield return Finish(false);
    }
    /// <summary>
    /// Puts the scene straight into its lit, eye-open state, then fades from the black set in Begin
    /// over 0.45 seconds.
    /// </summary>
    IEnumerator ResumeOpening(int checkpoint)
    {
        SetFurnace(1f); eyeOpen = 1f;
        room.dragon.eye.gameObject.SetActive(true); room.dragon.LivingEye.SetReveal(1f);
        yield return Tween(0.45f, u => black = 1f - u);
        if (checkpoint == 1) yield return StarterChoice();
        if (skipAfterChoice) yield return Finish(true); else yield return ContractEnding();
    }
    /// <summary>
    /// Does nothing once starterRelicState is 2; otherwise it forces the scene lit and visible,
    /// since it can also be reached from a skip or a resume.
    /// </summary>
    IEnumerator StarterChoice()
    {
        if (room.Campaign.starterRelicState == 2) yield break;
        ClearLine(); SetFurnace(1f); black = 0f; eyeOpen = 1f;
        Vector3 vendingCenter = room.ShopSlotsCentre;
        Vector3 seatedPosition = Frontal(room.vending.transform, vendingCenter, 1.65f);
        // The camera keeps the player's home eye height instead of the height Frontal computes.
        seatedPosition.y = homePosition.y;
        yield return Focus("StarterRelics", vendingCenter, seatedPosition, homeFov);
        room.PresentStarterRelics();
        while (!room.SaveOpeningCheckpoint(1, homePosition, homeRotation, homeFov)) yield return new WaitForSecondsRealtime(1f);
        yield return new WaitForSeconds(1.1f);
        // The player takes over from where the cutscene camera stands, so handing back control
        // causes no jump.
        room.player.AdoptViewPose(room.view.transform.position, room.view.transform.rotation);
        room.player.enabled = true; room.player.actionLocked = false; room.player.Capture();
        SelectingRelic = true; SetStage("StarterRelics/Choose");
        while (room.Campaign.StarterRelicPending) yield return null;
        SelectingRelic = false;
        room.player.enabled = false; room.player.actionLocked = true; room.player.Capture();
        // Checkpoint 2 marks the relic as taken. A resume at any checkpoint other than 1 goes straight
        // to the contract ending.
        room.EndStarterRelicPresentation(); SetStage("StarterRelics/Chosen");
        while (!room.SaveOpeningCheckpoint(2, homePosition, homeRotation, homeFov)) yield return new WaitForSecondsRealtime(1f);
        yield return new WaitForSeconds(0.55f);
    }
    /// <summary>
    /// Posts one line, reveals it over a duration tied to its length, and blocks until Advance or,
    /// for a question, Choose.
    /// </summary>
    IEnumerator Say(string id, string ko, string en, ForgeDragonMurmur.Mood mood = ForgeDragonMurmur.Mood.Low, bool ask = false, float minimumSeconds = 0f)
    {
        lineId = id;
        korean = ko; english = en; Ready = false; Choosing = false; advance = false; VisibleCharacters = 0; revealProgress = 0f;
        SetStage("Line/" + id);
        // Duration is the text length divided by the characters-per-second setting, at least 0.38
        // s. At 20 characters per second, "That's the furnace." (19 characters) takes 0.95 s.
        float duration = Mathf.Max(0.38f, CurrentLine.Length / ForgeLocalization.DialogueCharactersPerSecond);
        // A roar lasts at least 1.15 s and starts a 1.15 s camera shake from the current pose,
        // which LateUpdate plays.
        if (mood == ForgeDragonMurmur.Mood.Roar) { duration = Mathf.Max(1.15f, duration); shake = 1.15f; shakeAge = 0f; stablePosition = room.view.transform.position; stableRotation = room.view.transform.rotation; stableFov = room.view.fieldOfView; }
        // Ambience stays ducked 0.25 s beyond the line, to 0.18 for a roar and 0.68 otherwise.
        room.sound.DuckAmbience(duration + 0.25f, mood == ForgeDragonMurmur.Mood.Roar ? 0.18f : 0.68f);
        voice.Speak(CurrentLine, duration, mood, room.dragon.growlClip);
        // The eye reacts to the same tone as the voice.
        if (room.dragon.LivingEye) room.dragon.LivingEye.Express(mood);
        // Typewriter loop: the visible count grows with elapsed time, one step per frame.
        for (float t = 0f; t < duration; t += Time.deltaTime)
        {
            revealProgress = Mathf.Clamp01(t / duration);
            VisibleCharacters = Mathf.FloorToInt(CurrentLine.Length * revealProgress);
            yield return null;
        }
        revealProgress = 1f;
        VisibleCharacters = CurrentLine.Length;
        // minimumSeconds holds the line past its reveal; charge_hits stays at least 3.4 s so the
        // charge demo can play.
        if (minimumSeconds > duration) yield return new WaitForSeconds(minimumSeconds - duration);
        // readyFrame makes Advance and Choose ignore input from this same frame.
        Ready = true; readyFrame = Time.frameCount;
        if (ask)
        {
            // choice and selected reset to -1 so an earlier answer or highlight cannot carry over.
            Choosing = true; choice = -1; selected = -1;
            room.player.ReleaseCursor();
            while (choice < 0) yield return null;
        }
        else while (!advance) yield return null;
        // Ready is dropped and the voice stopped before the next step runs.
        Ready = false; voice.Stop(false);
    }
    IEnumerator Silence(float seconds) { ClearLine(); yield return new WaitForSeconds(seconds); }
    /// <summary>
    /// CurrentLine becomes empty, which hides the dialogue box in OnGUI.
    /// </summary>
    void ClearLine() { korean = english = ""; Ready = false; Choosing = false; advance = false; VisibleCharacters = 0; }
    Vector3 DialoguePosition
    {
        // Use the Dragon's own frame rather than absolute scene coordinates.
        get { return room.dragon.transform.TransformPoint(new Vector3(0f, 1.68f, -2.0f)); }
    }
    /// <summary>
    /// With the camera at DialoguePosition looking here, it faces along the dragon's forward axis
    /// at about eye height.
    /// </summary>
    Vector3 DialogueTarget
    {
        get { return room.dragon.transform.TransformPoint(new Vector3(0f, 1.92f, 1.65f)); }
    }
    /// <summary>
    /// Point at the given distance from the target, toward the home position.
    /// </summary>
    Vector3 Toward(Vector3 target, float distance)
    {
        return target + (homePosition - target).normalized * distance;
    }
    /// <summary>
    /// Places the camera on whichever side of the surface faces the home position: if forward
    /// points away from the player it is flipped, so the shot never looks from behind.
    /// </summary>
    Vector3 Frontal(Transform surface, Vector3 target, float distance)
    {
        Vector3 direction = surface.forward;
        if (Vector3.Dot(direction, homePosition - target) < 0f) direction = -direction;
        return target + direction * distance;
    }
    IEnumerator Focus(string stage, Vector3 target, Vector3 position, float fov)
    {
        // Ticket and vending shots lower target and camera by the same amount (0.14 and 0.20),
        // shifting the frame down without changing the view direction.
        if (stage == "Tickets" || stage == "Vending")
        {
            float drop = stage == "Tickets" ? 0.14f : 0.20f;
            target -= Vector3.up * drop;
            position -= Vector3.up * drop;
        }
        SetStage("Camera/" + stage);
        // Starts from wherever the camera is, so consecutive Focus calls chain smoothly.
        Vector3 from = room.view.transform.position; Quaternion rot = room.view.transform.rotation; float oldFov = room.view.fieldOfView;
        Quaternion to = Quaternion.LookRotation(target - position);
        yield return Tween(0.9f, u => { room.view.transform.SetPositionAndRotation(Vector3.Lerp(from, position, u), Quaternion.Slerp(rot, to, u)); room.view.fieldOfView = Mathf.Lerp(oldFov, fov, u); });
    }
    /// <summary>
    /// Eases with SmoothStep; the final tick(1) guarantees the end state even when the loop exits
    /// early, and a zero duration produces only that tick.
    /// </summary>
    IEnumerator Tween(float seconds, Action<float> tick)
    {
        for (float t = 0f; t < seconds; t += Time.deltaTime) { tick(Mathf.SmoothStep(0f, 1f, t / seconds)); yield return null; }
        tick(1f);
    }
    IEnumerator Finish(bool skipped)
    {
        // The relic step runs first if still open, and skipped is stored so a later caller knows
        // this was a skip.
        if (room.Campaign.starterRelicState != 2) { skipAfterChoice = skipped; yield return StarterChoice(); }
        // Setting finishing blocks Advance and Skip and hides the skip hint; the environment is
        // restored before the camera starts back.
        finishing = true; ClearLine(); voice.Stop(true); shake = 0f; RestoreEnvironment(); SetStage(skipped ? "SkippedReturn" : "PlayerReturn");
        Vector3 from = room.view.transform.position; Quaternion rot = room.view.transform.rotation; float fov = room.view.fieldOfView, fromBlack = black;
        // The return takes 0.35 s after a skip and 0.8 s otherwise, fading black from its current
        // value to zero.
        yield return Tween(skipped ? 0.35f : 0.8f, u =>
        {
            room.view.transform.SetPositionAndRotation(Vector3.Lerp(from, homePosition, u), Quaternion.Slerp(rot, homeRotation, u));
            room.view.fieldOfView = Mathf.Lerp(fov, homeFov, u); black = fromBlack * (1f - u);
        });
        room.player.AdoptViewPose(homePosition, homeRotation); room.view.fieldOfView = homeFov;
        SetStage("SupplyWait");
        yield return new WaitForSeconds(1f);
        // Only a completed, unskipped run is recorded as tutorial progress.
        if (!skipped) ForgeTutorialProgress.Complete();
        Active = false; room.player.enabled = playerEnabled; room.player.actionLocked = false; room.player.Capture(); SetStage("Complete"); room.CompleteOpeningTutorial();
    }
    /// <summary>
    /// Applies the roar shake after Update so it overrides other camera changes that frame.
    /// </summary>
    void LateUpdate()
    {
        if (!Active || ForgeLanguageMenu.IsOpen) return;
        if (shake > 0f)
        {
            // t falls linearly from 1 to 0 over the shake length; damp decays exponentially. At
            // 0.2 s, damp is about 0.41, so the view pulls back 0.031 and the FOV drops about 2.9
            // degrees.
            shakeAge += Time.deltaTime; float t = Mathf.Clamp01(1f - shakeAge / shake), damp = Mathf.Exp(-shakeAge * 4.5f);
            room.view.transform.SetPositionAndRotation(stablePosition + stableRotation * new Vector3(Mathf.Sin(shakeAge * 93f) * 0.036f * t, Mathf.Sin(shakeAge * 71f) * 0.024f * t, -0.075f * damp), stableRotation * Quaternion.Euler(Mathf.Sin(shakeAge * 77f) * 2.1f * t, Mathf.Sin(shakeAge * 103f) * 1.2f * t, Mathf.Sin(shakeAge * 91f) * 1.5f * t));
            // When t reaches zero the exact stable pose and FOV are restored so no offset lingers.
            room.view.fieldOfView = stableFov - 7f * damp; if (t <= 0f) { shake = 0f; room.view.fieldOfView = stableFov; room.view.transform.SetPositionAndRotation(stablePosition, stableRotation); }
        }
    }
    /// <summary>
    /// Records lit values from the furnace light's parent hierarchy, inactive objects included;
    /// only renderers whose shared material has a nonzero emission colour are kept.
    /// </summary>
    void CaptureFurnace()
    {
        foreach (Light light in room.furnaceLight.transform.parent.GetComponentsInChildren<Light>(true)) lamps[light] = light.intensity;
        foreach (Renderer renderer in room.furnaceLight.transform.parent.GetComponentsInChildren<Renderer>(true))
            if (renderer.sharedMaterial && renderer.sharedMaterial.HasProperty("_EmissionColor") && renderer.sharedMaterial.GetColor("_EmissionColor").maxColorComponent > 0f)
            { MaterialPropertyBlock block = new MaterialPropertyBlock(); renderer.GetPropertyBlock(block); emberBlocks[renderer] = block; emberColors[renderer] = renderer.sharedMaterial.GetColor("_EmissionColor"); }
        foreach (ParticleSystem fire in room.furnaceLight.transform.parent.GetComponentsInChildren<ParticleSystem>(true)) fires[fire] = fire.isPlaying;
        // Heat effects are found anywhere under the room by exact object name.
        foreach (Transform child in room.GetComponentsInChildren<Transform>(true))
            if (child.name == "Heat shimmer / furnace mouth only" || child.name == "Furnace / slow ash plume") heatObjects[child.gameObject] = child.gameObject.activeSelf;
    }
    /// <summary>
    /// Scales the furnace from dark at 0 to full at 1; particles and heat objects turn on only
    /// above 0.08, and only if they were playing or active when captured.
    /// </summary>
    void SetFurnace(float gain)
    {
        foreach (KeyValuePair<Light, float> item in lamps) if (item.Key) item.Key.intensity = item.Value * gain;
        // Each call reads the renderer's current block and overrides only the emission colour,
        // leaving other per-renderer properties intact.
        foreach (KeyValuePair<Renderer, Color> item in emberColors) if (item.Key) { MaterialPropertyBlock block = new MaterialPropertyBlock(); item.Key.GetPropertyBlock(block); block.SetColor("_EmissionColor", item.Value * gain); item.Key.SetPropertyBlock(block); }
        foreach (KeyValuePair<ParticleSystem, bool> item in fires) if (item.Key) { if (gain > 0.08f && item.Value && !item.Key.isPlaying) item.Key.Play(); else if (gain <= 0.08f) item.Key.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear); }
        foreach (KeyValuePair<GameObject, bool> item in heatObjects) if (item.Key) item.Key.SetActive(gain > 0.08f && item.Value);
        room.sound.StartScreenAmbienceGain = gain;
    }
    /// <summary>
    /// Shared by Finish and OnDisable, so the scene is put back whichever way the cutscene ends.
    /// </summary>
    void RestoreEnvironment()
    {
        SelectingRelic = false;
        room.ClearTutorialDeposit(); room.EndStarterRelicPresentation();
        if (room.anvilDisplay) room.anvilDisplay.EndTutorialChargeDemo();
        SetFurnace(1f);
        // Reapplies the blocks saved at capture, replacing the emission overrides SetFurnace
        // wrote.
        foreach (KeyValuePair<Renderer, MaterialPropertyBlock> item in emberBlocks) if (item.Key) item.Key.SetPropertyBlock(item.Value);
        room.sound.StartScreenAmbienceGain = 1f;
        if (quotaDisplay) quotaDisplay.color = quotaColor;
        // Return the dragon to its normal presentation and restore the eye's original
        // geometry, so no later animation inherits this staging.
        room.dragon.ResetPresentation();
        room.dragon.eye.localPosition = eyePosition; room.dragon.eye.localScale = eyeScale; room.dragon.eyeSurface.localScale = eyeSurfaceScale;
    }
    /// <summary>
    /// If the component is disabled mid-cutscene, the coroutine is stopped and the scene, camera
    /// and player state are restored.
    /// </summary>
    void OnDisable()
    {
        if (!Active || !room) return;
        if (sequence != null) StopCoroutine(sequence);
        if (voice) voice.Stop(true);
        RestoreEnvironment();
        room.player.AdoptViewPose(homePosition, homeRotation);
        room.view.fieldOfView = homeFov;
        room.player.enabled = playerEnabled;
        room.player.actionLocked = false;
        Active = false;
    }
    void OnDestroy()
    {
        if (voice) Destroy(voice.gameObject);
    }
    /// <summary>
    /// Draws on a virtual 960x540 canvas scaled uniformly; 1920x1080 gives scale 2, and 2560x1080
    /// also gives 2 with a 1280-wide canvas.
    /// </summary>
    void OnGUI()
    {
        if (!Active || ForgeLanguageMenu.IsOpen) return;
        Matrix4x4 matrix = GUI.matrix; Color color = GUI.color; int depth = GUI.depth;
        GUI.depth = -850;
        float scale = Mathf.Min(Screen.width / 960f, Screen.height / 540f);
        float width = Screen.width / scale, height = Screen.height / scale;
        GUI.matrix = Matrix4x4.Scale(Vector3.one * scale);
        if (black > 0f) { GUI.color = new Color(0, 0, 0, black); GUI.DrawTexture(new Rect(0, 0, width, height), Texture2D.whiteTexture); }
        // Two black bars, each covering half the screen times (1 - eyeOpen), meet in the middle
        // while the eyes are closed.
        if (eyeOpen < 1f && Stage == "PlayerWake")
        {
            GUI.color = Color.black;
            float lidHeight = height * 0.5f * (1f - eyeOpen);
            GUI.DrawTexture(new Rect(0, 0, width, lidHeight), Texture2D.whiteTexture);
            GUI.DrawTexture(new Rect(0, height - lidHeight, width, lidHeight), Texture2D.whiteTexture);
        }
        if (CurrentLine.Length > 0)
        {
            // The box is at most 850 wide, keeps 32 on each side, and sits 148 above the bottom
            // edge.
            float w = Mathf.Min(850f, width - 64f), x = (width - w) * 0.5f, y = height - 148f;
            GUI.color = new Color(0.016f, 0.012f, 0.009f, 0.86f); GUI.DrawTexture(new Rect(x, y, w, 126f), Texture2D.whiteTexture);
            GUIStyle style = new GUIStyle(GUI.skin.label){ font = room.interfaceFont, fontSize = 23, wordWrap = true, padding = new RectOffset(), alignment = TextAnchor.UpperLeft};
            style.normal.textColor = new Color(0.94f, 0.89f, 0.77f);
            GUI.color = Color.white;
            // The visible prefix comes from revealProgress, clamped to the line length.
            string visible = CurrentLine.Substring(0, Mathf.Min(CurrentLine.Length, Mathf.FloorToInt(CurrentLine.Length * revealProgress)));
            GUI.Label(new Rect(x + 24f, y + 18f, w - 48f, 70f), visible, style);
            if (Choosing)
            {
                for (int i = 0; i < 2; i++)
                {
                    // Two 170-wide buttons, 190 apart, for yes (0) and no (1).
                    Rect r = new Rect(width * 0.5f - 180f + i * 190, y + 80, 170f, 34f);
                    bool hover = r.Contains(Event.current.mousePosition);
                    // A button is highlighted under the mouse or when it is the keyboard
                    // selection.
                    GUI.color = hover || i == selected ? new Color(.27f, .23f, .17f, .96f) : new Color(.09f, .075f, .052f, .95f); GUI.DrawTexture(r, Texture2D.whiteTexture);
                    GUI.color = Color.white; GUIStyle buttonStyle = new GUIStyle(style){fontSize=19, alignment=TextAnchor.MiddleCenter}; GUI.Label(r, ForgeLocalization.T(i == 0 ? "common.yes" : "common.no"), buttonStyle);
                    // A left click on a button answers through Choose and consumes the event.
                    if (Event.current.type == EventType.MouseDown && Event.current.button == 0 && hover) { Choose(i == 0); Event.current.Use(); }
                }
            }
        }
        if (CanSkip && !finishing)
        {
            // Styles are built once and rebuilt only when the interface font changes.
            if (skipLabel == null || skipLabel.font != room.interfaceFont)
            {
                skipLabel = new GUIStyle(GUI.skin.label) { font = room.interfaceFont, fontSize = 20, alignment = TextAnchor.MiddleLeft, padding = new RectOffset() };
                skipLabel.normal.textColor = new Color(0.96f, 0.92f, 0.82f);
                skipKey = new GUIStyle(skipLabel) { fontSize = 19, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
            }
            float x = width - 154f;
            GUI.color = new Color(0.025f, 0.02f, 0.014f, 0.9f);
            GUI.DrawTexture(new Rect(x, 18f, 132f, 48f), Texture2D.whiteTexture);
            GUI.color = Color.white;
            GUI.Label(new Rect(x + 14f, 22f, 61f, 38f), "Skip", skipLabel);
            GUI.color = new Color(0.88f, 0.83f, 0.7f);
            GUI.DrawTexture(new Rect(x + 85f, 25f, 32f, 33f), Texture2D.whiteTexture);
            GUI.color = new Color(0.1f, 0.09f, 0.07f);
            GUI.DrawTexture(new Rect(x + 87f, 27f, 28f, 27f), Texture2D.whiteTexture);
            GUI.color = Color.white;
            GUI.Label(new Rect(x + 87f, 25f, 28f, 30f), "P", skipKey);
        }
        // Restores GUI matrix, colour and depth so other GUI code is unaffected.
        GUI.matrix = matrix; GUI.color = color; GUI.depth = depth;
    }
}
