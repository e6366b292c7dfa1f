/*
 * Runs a pause menu drawn with Unity's immediate-mode GUI that freezes the game while it is open.
 * Open saves the run, stores the current time scale and audio pause state, then sets time scale to
 * 0 and pauses audio; Close restores both and either captures or releases the cursor. Update
 * routes the Escape key: while open it cancels a display preview or a pending confirmation, or
 * else steps back one page; while closed it opens the menu unless the room is busy. OnGUI lays out
 * every page on a fixed 1280×800 canvas scaled to the screen, and draws the confirmation dialog
 * over it. Display changes are previewed with a 12-second countdown, and restart, title and quit
 * all pass through ExecuteAction.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// The negative execution order makes this Update run before scripts with the default order, so
/// escapeFrame is already stamped when their Update reads ConsumedEscape in the same frame.
/// </summary>
[DefaultExecutionOrder(-500)]
public sealed class ForgeLanguageMenu : MonoBehaviour
{
    /// <summary>
    /// Language has no draw method of its own: it shares DrawSettings with settingsTab set to 3.
    /// </summary>
    public enum Page { Home, Settings, Codex, Controls, Language, Privacy, Saves }
    public static bool IsOpen { get; private set; }
    /// <summary>
    /// True only in the frame that Open, Close or Escape handling while open stamped into
    /// escapeFrame, so other code can ignore that key press.
    /// </summary>
    public static bool ConsumedEscape => escapeFrame == Time.frameCount;
    /// <summary>
    /// -1 never equals a frame count, so ConsumedEscape reads false until the first stamp.
    /// </summary>
    static int escapeFrame = -1;
    public Page CurrentPage { get; private set; }
    /// <summary>
    /// previousTimeScale and previousAudioPause are captured in Open and written back in Close.
    /// </summary>
    ForgeRoom room; float previousTimeScale; bool previousAudioPause;
    /// <summary>
    /// settingsTab is -1 for the settings tab list, and 0 to 3 for audio, input, display and
    /// language. filter is the weapon family index, where 0 means all. selectedId -1 means no
    /// weapon is selected.
    /// </summary>
    int settingsTab = -1, filter, pageIndex, selectedId = -1;
    bool onlyFound, transitioning; Vector2 languageScroll;
    /// <summary>
    /// confirmation holds the pending action ("restart", "title" or "quit"), or is empty when none
    /// is pending. displayMode uses the ScreenMode codes, and resolutionIndex indexes the
    /// resolutions list.
    /// </summary>
    string confirmation = ""; bool glossary; int displayMode, resolutionIndex;
    readonly List<Vector2Int> resolutions = new List<Vector2Int>();
    /// <summary>
    /// displayDeadline is the unscaled time at which a previewed display change reverts by itself.
    /// Zero means no preview is running.
    /// </summary>
    ForgeSettingsData previousDisplay; float displayDeadline;
    GUIStyle label, small, title, buttonText;
    static readonly Color Ink = new Color(.86f, .81f, .68f), Muted = new Color(.51f, .49f, .43f), Gold = new Color(.66f, .49f, .26f);
    /// <summary>
    /// Every menu key gets the "menu2." prefix, so T("back") looks up "menu2.back".
    /// </summary>
    string T(string key) { return ForgeLocalization.T("menu2." + key); }
    /// <summary>
    /// Update, Open and OnGUI all return early while room is unset, so the menu does nothing until
    /// this has been called.
    /// </summary>
    public void Initialize(ForgeRoom owner) { room = owner; IsOpen = false; }

    void Update()
    {
        // The countdown uses unscaled time because time scale is 0 while the menu is open. It is
        // checked before the input guards, so it expires even on frames with no key press.
        if (displayDeadline > 0 && Time.unscaledTime >= displayDeadline) RevertDisplay();
        if (!room || ForgeDebugConsole.BlocksInput || Keyboard.current == null || !Keyboard.current.escapeKey.wasPressedThisFrame) return;
        // Escape has a fixed priority while open: it first reverts a display preview, then
        // dismisses a confirmation, and only then goes back a page. GoBack from Home closes the
        // menu.
        if (IsOpen) { escapeFrame = Time.frameCount; if (displayDeadline > 0) RevertDisplay(); else if (confirmation.Length > 0) confirmation = ""; else GoBack(); return; }
        // Opening is refused while the room is busy, is issuing swords, or has its player
        // disabled. The start screen, the tutorial, or the dragon's TailDeath being in free
        // movement bypasses that check.
        if (!room.StartScreenActive && !room.TutorialActive && (!room.dragon || !room.dragon.TailDeath || !room.dragon.TailDeath.FreeMovement) && (room.Busy || room.IssuingSwords || !room.player.enabled)) return;
        Open();
    }

    public void Open()
    {
        // Open does nothing if the menu is already open, no room is set, or the room requires
        // start recovery.
        if (IsOpen || !room || room.StartRecoveryRequired) return;
        room.SaveRunNow();
        // The time scale and audio state must be read here, before the next line overwrites them,
        // or Close would restore the paused values.
        escapeFrame = Time.frameCount; previousTimeScale = Time.timeScale; previousAudioPause = AudioListener.pause;
        IsOpen = true; Time.timeScale = 0; AudioListener.pause = true; room.player.ReleaseCursor(); CurrentPage = Page.Home; confirmation = "";
        // The resolution list is rebuilt on each open, so its index matches the screen as it is
        // now.
        PrepareResolutions();
        if (room.sound) room.sound.PlayCue(ForgeAudio.Cue.MenuOpen, room.view.transform.position);
    }
    /// <summary>
    /// Switching pages always drops a pending confirmation. Settings returns to its tab list,
    /// Language forces tab 3, and Saves rereads every slot from storage.
    /// </summary>
    public void ShowPage(Page page) { CurrentPage = page; confirmation = ""; if (page == Page.Settings) settingsTab = -1; if (page == Page.Language) settingsTab = 3; if (page == Page.Saves) ReadSaveSlots(); }
    /// <summary>
    /// From Settings with a tab open, back returns to the tab list first. Example: Display tab,
    /// then Escape gives the tab list, Escape again gives Home, and a third Escape closes the menu.
    /// The Language page has CurrentPage Language, so it goes straight to Home.
    /// </summary>
    public void GoBack() { if (CurrentPage != Page.Home && room && room.sound) room.sound.PlayCue(ForgeAudio.Cue.MenuClose, room.view.transform.position); if (CurrentPage == Page.Settings && settingsTab >= 0) { settingsTab = -1; return; } if (CurrentPage != Page.Home) ShowPage(Page.Home); else Close(); }
    public void SelectCodex(int id) { selectedId = id; ForgeCodex.Seen(id); }
    /// <summary>
    /// The tab is clamped to 0..3, and tab 3 switches the page to Language so that back behaves
    /// like it does on that page.
    /// </summary>
    public void SelectSettingsTab(int tab) { settingsTab = Mathf.Clamp(tab, 0, 3); CurrentPage = settingsTab == 3 ? Page.Language : Page.Settings; }

    public void Close()
    {
        if (!IsOpen) return;
        // An unconfirmed display preview is reverted before closing, so it cannot outlive the
        // menu.
        if (displayDeadline > 0) RevertDisplay();
        ForgeUserSettings.Save(); ForgeCodex.Flush();
        escapeFrame = Time.frameCount;
        IsOpen = false;
        Time.timeScale = previousTimeScale;
        AudioListener.pause = previousAudioPause;
        if (room && room.sound) room.sound.PlayCue(ForgeAudio.Cue.MenuClose, room.view.transform.position);
        // The cursor is recaptured only while the run is not complete, or while the dragon's
        // TailDeath allows free movement. A tutorial choice in progress keeps the cursor released
        // instead.
        if (room && room.player && (!room.runComplete || (room.dragon && room.dragon.TailDeath && room.dragon.TailDeath.FreeMovement)))
        {
            if (room.TutorialActive && room.OpeningTutorial.Choosing) room.player.ReleaseCursor();
            else room.player.Capture();
        }
    }
    /// <summary>
    /// Closing on disable puts back the time scale and audio pause if the component goes away while
    /// the menu is open.
    /// </summary>
    void OnDisable() { Close(); }

    /// <summary>
    /// Builds the resolution choices: common 16:9 sizes that fit the monitor, then every supported
    /// mode of at least 960×540, then the current window size. Duplicates are skipped, and the list
    /// is sorted by width and then height. Example: in a 1100×700 window on a 1920×1080 monitor,
    /// that size is added and sorts first, ahead of 1280×720.
    /// </summary>
    void PrepareResolutions()
    {
        resolutions.Clear();
        Vector2Int[] common = { new Vector2Int(1280,720), new Vector2Int(1600,900), new Vector2Int(1920,1080), new Vector2Int(2560,1440), new Vector2Int(3840,2160) };
        foreach (var size in common) if (size.x <= Screen.currentResolution.width && size.y <= Screen.currentResolution.height) resolutions.Add(size);
        foreach (var resolution in Screen.resolutions)
        {
            var size = new Vector2Int(resolution.width, resolution.height);
            // Screen.resolutions can list the same size at several refresh rates, and the Contains
            // check keeps only one entry per size.
            if (resolution.width >= 960 && resolution.height >= 540 && !resolutions.Contains(size)) resolutions.Add(size);
        }
        var current = new Vector2Int(Screen.width, Screen.height);
        if (!resolutions.Contains(current)) resolutions.Add(current);
        resolutions.Sort((a, b) => a.x != b.x ? a.x.CompareTo(b.x) : a.y.CompareTo(b.y));
        // The current size is always in the list, so IndexOf never returns -1 here.
        resolutionIndex = resolutions.IndexOf(current);
        displayMode = ScreenMode;
    }
    // Mode 1 means exclusive fullscreen and 2 a window. Any other screen mode counts as 0.
    static int ScreenMode => Screen.fullScreenMode == FullScreenMode.ExclusiveFullScreen ? 1 : Screen.fullScreenMode == FullScreenMode.Windowed ? 2 : 0;
    /// <summary>
    /// Applies a display mode at once and starts the 12-second countdown. The JSON round trip makes
    /// a separate copy of the settings, so editing Data below does not change the snapshot.
    /// </summary>
    public void PreviewDisplay(int width, int height, int mode)
    {
        if (previousDisplay == null) previousDisplay = JsonUtility.FromJson<ForgeSettingsData>(JsonUtility.ToJson(ForgeUserSettings.Data));
        // The snapshot takes its size and mode from the live screen, so a revert goes back to what
        // was actually shown.
        previousDisplay.width = Screen.width; previousDisplay.height = Screen.height; previousDisplay.mode = ScreenMode;
        var data = ForgeUserSettings.Data; data.width = width; data.height = height; data.mode = mode; data.displayChosen = true;
        ForgeUserSettings.ApplyDisplay(); displayDeadline = Time.unscaledTime + 12f;
    }
    /// <summary>
    /// Confirming ends the countdown, drops the snapshot and saves the new display settings.
    /// </summary>
    public void ConfirmDisplay() { displayDeadline = 0; previousDisplay = null; ForgeUserSettings.Save(); }
    public void RevertDisplay()
    {
        if (previousDisplay != null) { var data = ForgeUserSettings.Data; data.width = previousDisplay.width; data.height = previousDisplay.height; data.mode = previousDisplay.mode; data.displayChosen = true; ForgeUserSettings.ApplyDisplay(); ForgeUserSettings.Save(); }
        // This part runs even without a snapshot, so RevertDisplay is safe to call at any time. It
        // also resyncs the resolution selector with the restored screen.
        displayDeadline = 0; previousDisplay = null; PrepareResolutions();
    }

    /// <summary>
    /// Runs a confirmed action. Restart discards the saved run and resets tutorial progress; title
    /// and quit save the run instead. If that step fails, it returns false and nothing else
    /// changes. transitioning blocks a second action while the scene reload is pending.
    /// </summary>
    public bool ExecuteAction(string action)
    {
        if (transitioning) return false;
        if (action == "restart") { if (!room.DiscardSavedRun()) return false; ForgeTutorialProgress.Restart(); }
        else if (!room.SaveRunNow()) return false;
        ForgeCodex.Flush(); ForgeUserSettings.Save();
        transitioning = true;
        // Close restores the time scale saved before the menu opened. Time scale and audio pause
        // are global, so they are then forced to normal values, and the reloaded scene does not
        // start frozen or muted.
        Close(); Time.timeScale = 1;
        AudioListener.pause = false;
        if (action == "quit") Application.Quit();
        else StartCoroutine(ReloadTitle());
        return true;
    }
    /// <summary>
    /// Restart and title both reload the active scene from its path. They differ only in whether
    /// the run was discarded or saved.
    /// </summary>
    IEnumerator ReloadTitle() { yield return SceneManager.LoadSceneAsync(SceneManager.GetActiveScene().path); }

    /// <summary>
    /// Rebuilt on every OnGUI call, before any drawing. The draw helpers read these fields, and the
    /// smaller styles are copies of label.
    /// </summary>
    void Style()
    {
        label = new GUIStyle(GUI.skin.label) { font = room.interfaceFont, fontSize = 22, wordWrap = true, alignment = TextAnchor.UpperLeft };
        label.normal.textColor = Ink;
        small = new GUIStyle(label) { fontSize = 16 };
        title = new GUIStyle(label) { fontSize = 38 };
        buttonText = new GUIStyle(label) { alignment = TextAnchor.MiddleCenter, fontSize = 26 };
    }
    /// <summary>
    /// Draws a flat coloured rectangle by tinting the white texture, then resets the tint so later
    /// drawing is not affected.
    /// </summary>
    void Box(Rect r, Color c) { GUI.color = c; GUI.DrawTexture(r, Texture2D.whiteTexture); GUI.color = Color.white; }
    void Text(Rect r, string text, GUIStyle style = null, Color? tint = null)
    {
        // Works on a copy of the style, and shrinks its font one point at a time until the wrapped
        // text fits the rectangle's height or the size reaches 14.
        var box = new GUIStyle(style ?? label);
        box.normal.textColor = tint ?? Ink;
        while (box.fontSize > 14 && box.CalcHeight(new GUIContent(text), r.width) > r.height) box.fontSize--;
        GUI.Label(r, text, box);
    }
    bool Button(Rect r, string text, bool selected = false)
    {
        // Hover highlighting applies only to enabled buttons, so controls disabled behind a dialog
        // stay muted.
        bool hover = r.Contains(Event.current.mousePosition) && GUI.enabled;
        Text(r, text, buttonText, (GUI.enabled ? (hover || selected ? Color.white : Ink) : Muted));
        // Buttons with no text (the codex cells) show selection as a short underline instead of
        // white text.
        if (selected && text.Length == 0) Box(new Rect(r.center.x - 15, r.yMax - 2, 30, 2), Ink);
        // An invisible GUI.Button placed over the drawn label handles the click, so the visuals
        // stay fully custom.
        bool pressed = GUI.Button(r, GUIContent.none, GUIStyle.none);
        if (pressed && room.sound) room.sound.PlayCue(ForgeAudio.Cue.MenuClick, room.view.transform.position);
        return pressed;
    }
    void Heading(string text) { Text(new Rect(280,92,720,64), text, new GUIStyle(title) { alignment = TextAnchor.MiddleCenter, fontSize = 32 }); }

    void OnGUI()
    {
        if (!IsOpen || !room) return;
        Style();
        // The GUI matrix, colour, depth and enabled state are saved here and restored at the end,
        // so other OnGUI code is unaffected.
        Matrix4x4 old = GUI.matrix; Color oldColor = GUI.color; int depth = GUI.depth; bool oldEnabled = GUI.enabled;
        GUI.depth = -1000;
        Box(new Rect(0,0,Screen.width,Screen.height), new Color(0,0,0,.9f));
        // Fits the 1280×800 canvas uniformly and centres it. Example at 1920×1080: scale is
        // min(1.5, 1.35) = 1.35, so the canvas is 1728 wide with a horizontal offset of (1920 −
        // 1728) / 2 = 96.
        float scale = Mathf.Min(Screen.width / 1280f, Screen.height / 800f);
        GUI.matrix = Matrix4x4.TRS(new Vector3((Screen.width-1280*scale)/2, (Screen.height-800*scale)/2,0), Quaternion.identity, Vector3.one*scale);
        // While a confirmation or display countdown is pending, every page control is drawn
        // disabled, so only the dialog can be used.
        GUI.enabled = confirmation.Length == 0 && displayDeadline <= 0;
        if (CurrentPage == Page.Home) DrawHome();
        else
        {
            if (CurrentPage == Page.Saves) DrawSaveSlots();
            else if (CurrentPage == Page.Privacy) DrawPrivacy();
            else if (CurrentPage == Page.Settings || CurrentPage == Page.Language) DrawSettings();
            else if (CurrentPage == Page.Codex) { GUI.BeginGroup(new Rect(-120,0,1400,720)); DrawCodex(); GUI.EndGroup(); }
            else DrawControls();
            if (Button(new Rect(490,710,300,48), T("back"))) GoBack();
        }
        if (!string.IsNullOrEmpty(ForgeSaveStore.LastError)) Text(new Rect(240,763,800,30), T("saveError"), small, new Color(.9f,.45f,.3f));
        // GUI is re-enabled before the dialog is drawn, or its own buttons would be disabled too.
        GUI.enabled = true;
        if (confirmation.Length > 0 || displayDeadline > 0) DrawConfirm();
        GUI.matrix = old; GUI.color = oldColor; GUI.depth = depth; GUI.enabled = oldEnabled;
    }

    void DrawHome()
    {
        // The start screen shows 7 buttons (with Saves, without Restart and Title), and the in-run
        // menu shows 8. The first one starts lower on the start screen.
        float y = room.StartScreenActive ? 192 : 132;
        var oldButtonStyle = buttonText;
        // Button reads the buttonText field, so the larger font is swapped in for the home page
        // and restored at the end.
        buttonText = new GUIStyle(buttonText) { fontSize = 32 };
        if (Button(new Rect(390,y,500,52), T("resume"))) Close(); y += 64;
        if (Button(new Rect(390,y,500,52),"Language")) ShowPage(Page.Language); y+=64;
        if (room.StartScreenActive) { if (Button(new Rect(390,y,500,52), T("saves"))) ShowPage(Page.Saves); y += 64; }
        if (Button(new Rect(390,y,500,52), T("settings"))) ShowPage(Page.Settings); y+=64;
        if (Button(new Rect(390,y,500,52), T("codex"))) ShowPage(Page.Codex); y+=64;
        if (Button(new Rect(390,y,500,52), T("controls"))) ShowPage(Page.Controls); y+=64;
        // Restart and return-to-title only set a pending action here; DrawConfirm runs it once the
        // player confirms.
        if (!room.StartScreenActive) { if (Button(new Rect(390,y,500,52), T("restart"))) confirmation = "restart"; y+=64; if (Button(new Rect(390,y,500,52), T("returnTitle"))) confirmation = "title"; y+=64; }
        if (Button(new Rect(390,y,500,52), T("quit"))) confirmation = "quit";
        buttonText = oldButtonStyle;
    }
    void DrawSettings()
    {
        ForgeSlotsMod.DrawSettings(this);
        string[] names = { "audio", "input", "display", "language" };
        // With no tab chosen, it shows the audio, input and display tabs plus the privacy entry.
        // The language tab is reached through the Language page.
        if (settingsTab < 0)
        {
            Heading(T("settings"));
            for (int i = 0; i < 3; i++) if (Button(new Rect(390,220+i*70,500,54), T(names[i]))) SelectSettingsTab(i);
            if (Button(new Rect(390,430,500,54), ForgeLocalization.T("telemetry.title"))) ShowPage(Page.Privacy);
            return;
        }
        Heading(T(names[settingsTab]));
        // This group shifts the settings layout 106 units left, and it is closed at the end of
        // this method.
        GUI.BeginGroup(new Rect(-106,0,1386,700));
        var data = ForgeUserSettings.Data; bool changed = false;
        if (settingsTab == 0) { changed |= Slider(260,"master",ref data.master,0,1,true); changed |= Slider(355,"effects",ref data.effects,0,1,true); changed |= Slider(450,"furnace",ref data.furnace,0,1,true); }
        else if (settingsTab == 1) { changed |= Slider(260,"sensitivity",ref data.sensitivity,.15f,3,false); Text(new Rect(338,364,350,42), T("invertY")); if (Button(new Rect(862,364,294,44), T(data.invertY?"on":"off"))) { data.invertY=!data.invertY; changed=true; } }
        else if (settingsTab == 2)
        {
            // The mode button toggles only between borderless (0) and exclusive fullscreen (1). A
            // windowed mode (2) read from the screen becomes borderless on the first press.
            Text(new Rect(338,258,310,44), T("screenMode")); if (Button(new Rect(742,258,412,44), T(displayMode == 0 ? "borderless" : displayMode == 1 ? "fullscreen" : "windowed"))) displayMode = displayMode == 0 ? 1 : 0;
            // Adding Count − 1 before the modulo keeps the index from going negative. Example:
            // index 0 with 5 sizes steps left to 4.
            Text(new Rect(338,349,310,44), T("resolution")); if (Button(new Rect(742,349,54,44),"‹")) resolutionIndex = (resolutionIndex + resolutions.Count - 1) % resolutions.Count;
            Text(new Rect(810,349,275,44), resolutions[resolutionIndex].x + " × " + resolutions[resolutionIndex].y, buttonText); if (Button(new Rect(1100,349,54,44),"›")) resolutionIndex = (resolutionIndex + 1) % resolutions.Count;
            Text(new Rect(338,437,310,44), T("frameRate"));
            // If the normalized frame rate is not in Limits, current is -1. Left then selects the
            // second-to-last limit, and right selects the first.
            int[] limits = ForgeFramePacing.Limits; int current = Array.IndexOf(limits, ForgeFramePacing.Normalize(data.frameRate));
            if (Button(new Rect(742,437,54,44),"‹")) { data.frameRate = limits[(current + limits.Length - 1) % limits.Length]; changed = true; }
            Text(new Rect(810,437,275,44), data.frameRate + " FPS", buttonText);
            if (Button(new Rect(1100,437,54,44),"›")) { data.frameRate = limits[(current + 1) % limits.Length]; changed = true; }
            // Apply only starts a preview. The screen mode and size are not saved until
            // ConfirmDisplay runs.
            if (Button(new Rect(742,531,412,48), T("apply"))) { var size = resolutions[resolutionIndex]; PreviewDisplay(size.x, size.y, displayMode); }
        }
        else
        {
            // Row height shrinks so that every language fits 400 units, up to 60 per row. Example:
            // 10 languages give 40-unit rows.
            float row = Mathf.Min(60f, 400f / Mathf.Max(1, ForgeLocalization.Languages.Count));
            languageScroll = GUI.BeginScrollView(new Rect(334,220,830,410), languageScroll, new Rect(0,0,805,ForgeLocalization.Languages.Count*row));
            Font oldFont = buttonText.font;
            // Native language names are drawn in the universal font, and the normal button font is
            // put back after the list.
            buttonText.font = ForgeLocalization.UniversalFont;
            int visible = 0;
            // The current language's button is drawn as selected, and choosing a language calls
            // SetLanguage with its code.
            foreach (var language in ForgeLocalization.Languages)
                if (Button(new Rect(0,visible++*row,805,Mathf.Min(48,row-4)),language.nativeName,ForgeLocalization.LanguageCode == language.code)) ForgeLocalization.SetLanguage(language.code, true);
            buttonText.font = oldFont;
            GUI.EndScrollView();
        }
        // Only sliders and toggles set changed. Those are applied and saved right away, which the
        // display settings wait for confirmation to do.
        if (changed) { ForgeUserSettings.Apply(); ForgeUserSettings.Save(); }
        // Reset is offered only on the audio and input tabs.
        if (settingsTab < 2 && Button(new Rect(536,607,420,44), T("resetControls"))) ForgeUserSettings.Defaults();
        GUI.EndGroup();
    }
    void DrawPrivacy()
    {
        Heading(ForgeLocalization.T("telemetry.title"));
        Text(new Rect(270,190,740,270), ForgeLocalization.T("telemetry.body"), new GUIStyle(label){fontSize=23});
        // anonymousLogs is 1 for enabled and 2 for disabled. Any other value means no choice yet,
        // and neither button is highlighted.
        bool logsEnabled = ForgeUserSettings.Data.anonymousLogs == 1;
        if (Button(new Rect(280,525,340,64), ForgeLocalization.T("telemetry.no"), !logsEnabled && ForgeUserSettings.Data.anonymousLogs == 2)) SetPrivacy(false);
        if (Button(new Rect(660,525,340,64), ForgeLocalization.T("telemetry.yes"), logsEnabled)) SetPrivacy(true);
    }
    /// <summary>
    /// Choosing either option saves it and closes the menu.
    /// </summary>
    public void SetPrivacy(bool enabled) { ForgeUserSettings.Data.anonymousLogs = enabled ? 1 : 2; ForgeUserSettings.Save(); Close(); }
    /// <summary>
    /// Draws its own track, fill and thumb, with an invisible HorizontalSlider on top for input. It
    /// writes back through ref and returns true only when the value moved by more than a tiny
    /// threshold. Labels read as percent (0.75 → "75%") or as a multiplier ("1.50×").
    /// </summary>
    bool Slider(float y,string key,ref float value,float min,float max,bool percent)
    {
        Text(new Rect(338,y,510,35), T(key)); Text(new Rect(1028,y,124,35), percent ? Mathf.RoundToInt(value*100)+"%" : value.ToString("0.00")+"×", buttonText);
        Rect track = new Rect(341,y+44,809,34);
        Box(new Rect(track.x,track.y+14,track.width,4), new Color(.23f,.21f,.16f));
        Box(new Rect(track.x,track.y+14,track.width*Mathf.InverseLerp(min,max,value),4), Ink);
        Box(new Rect(track.x+track.width*Mathf.InverseLerp(min,max,value)-5,track.y+7,10,18), Ink);
        GUIStyle sliderStyle = new GUIStyle(GUIStyle.none){fixedHeight=34}, thumb = new GUIStyle(GUIStyle.none){fixedWidth=16, fixedHeight=34};
        float next = GUI.HorizontalSlider(track,value,min,max,sliderStyle,thumb);
        if (Mathf.Abs(next-value)<.00001f) return false;
        value = next; return true;
    }
    void DrawControls()
    {
        Heading(T("controls"));
        // The glossary replaces the key list until its button switches back.
        if (glossary) { Text(new Rect(250,175,800,390), ForgeLocalization.T("items.glossary"), new GUIStyle(label){wordWrap=true, fontSize=24}); if(Button(new Rect(425,660,430,44),T("controls"))) glossary=false; return; }
        string[] keys = {"W A S D / ↑ ↓ ← →","Mouse","E","LMB","RMB","1–9 / 0 / − / = → Q","R","X","LMB / Space","ESC" };
        string[] names = {"move","look","interact","strike","leaveSword","ward","rewind","cancelSwap","dialogue","escape"};
        // Each key binding row sits 48 units below the previous one, with the key in muted ink and
        // its localized action beside it.
        for(int i=0;i<keys.Length;i++){ float y=165+i*48; Text(new Rect(285,y+3,310,43), keys[i], label, Muted); Text(new Rect(650,y+3,460,43), T("key."+names[i])); }
        if(Button(new Rect(425,660,430,44),T("glossary"))) glossary=true;
    }
    void DrawConfirm()
    {
        // A nearly opaque overlay hides the page behind the dialog.
        Box(new Rect(0,0,1280,800), new Color(0,0,0,.96f));
        // A running display countdown takes precedence over any pending action when picking the
        // prompt.
        string prompt = displayDeadline > 0 ? "keepDisplay" : confirmation == "restart" ? "confirmRestart" : confirmation == "title" ? "confirmTitle" : "confirmQuit";
        Text(new Rect(290,256,700,140), T(prompt), new GUIStyle(label){alignment=TextAnchor.MiddleCenter, fontSize=28});
        // Remaining seconds are rounded up, so 11.2 seconds left shows as "12 s".
        if (displayDeadline > 0) Text(new Rect(390,401,500,35), Mathf.CeilToInt(displayDeadline - Time.unscaledTime)+" s", buttonText, Muted);
        if (Button(new Rect(370,480,253,48), T("cancel"))) { if (displayDeadline > 0) RevertDisplay(); confirmation = ""; }
        // confirmation is cleared before the action runs. If ExecuteAction fails, the menu stays
        // open with no dialog.
        if (Button(new Rect(657,480,253,48), T("confirm"))) { if (displayDeadline > 0) { ConfirmDisplay(); return; } string action = confirmation; confirmation = ""; ExecuteAction(action); }
    }
    void DrawWeaponCodex()
    {
        // A weapon counts as discovered when ForgeCodex.Find returns a record for its id.
        int discovered = ForgeCodex.Entries.Count(e => ForgeCodex.Find(e.id) != null);
        Text(new Rect(948,91,240,32), discovered+" / "+ForgeCodex.Entries.Length, buttonText, Gold);
        string[] families = { "all","base","fortress","holy","saw","dragon","rune","split","tree","seafood","funerary" };
        // The family button cycles through families and resets to the first page. Filter value f
        // matches entries whose family is f − 1, and 0 shows all.
        if (Button(new Rect(333,193,255,40), T("family."+families[filter]))) { filter=(filter+1)%families.Length; pageIndex=0; }
        if (Button(new Rect(604,193,250,40), T(onlyFound ? "foundOnly" : "showAll"), onlyFound)) { onlyFound=!onlyFound; pageIndex=0; }
        var visible = new List<ForgeCodexEntry>();
        foreach (var entry in ForgeCodex.Entries)
            if ((filter == 0 || entry.family == filter-1) && (!onlyFound || ForgeCodex.Find(entry.id) != null)) visible.Add(entry);
        // Twelve cells per page. Example: 13 visible entries give 2 pages. The page index is
        // clamped, because a filter change can shrink the list.
        int pages = Mathf.Max(1, Mathf.CeilToInt(visible.Count / 12f)); pageIndex = Mathf.Clamp(pageIndex,0,pages-1);
        // Keeps the selection inside the filtered list, falling back to the first entry, or -1
        // when the list is empty.
        if (!visible.Exists(entry => entry.id == selectedId)) selectedId = visible.Count > 0 ? visible[0].id : -1;
        for (int slot=0; slot<12; slot++)
        {
            int index = pageIndex*12 + slot; if (index >= visible.Count) break;
            var entry = visible[index]; var discovery = ForgeCodex.Find(entry.id);
            // A 4×3 grid. Example: slot 5 is column 1, row 1, placing the cell at x 466, y 377.
            Rect cell = new Rect(333 + slot%4*133, 245 + slot/4*132, 122,128);
            if (Button(cell, "", selectedId == entry.id)) { selectedId = entry.id; ForgeCodex.Seen(entry.id); }
            Texture2D picture = ForgeCodex.Picture(entry);
            // Undiscovered weapons are drawn as near-black silhouettes.
            if (picture) { GUI.color = discovery != null ? Color.white : new Color(.065f,.067f,.06f); GUI.DrawTexture(new Rect(cell.x+15,cell.y+7,92,88), picture, ScaleMode.ScaleToFit); GUI.color = Color.white; }
            Text(new Rect(cell.x+7,cell.y+99,108,29), discovery != null ? "+"+entry.grade : "???", new GUIStyle(small){alignment=TextAnchor.MiddleCenter}, discovery != null ? Ink : Muted);
            // The gold dot marks a discovery that has not been opened yet. Selecting the cell
            // calls Seen.
            if (discovery != null && !discovery.seen) Box(new Rect(cell.x+106,cell.y+8,6,6), Gold);
        }
        if (visible.Count == 0) Text(new Rect(341,312,490,100), T("noDiscovery"), label, Muted);
        // Paging wraps in both directions, using the same modulo approach as the resolution
        // selector.
        if (Button(new Rect(333,657,76,37),"‹")) pageIndex=(pageIndex+pages-1)%pages;
        Text(new Rect(435,657,324,37), (pageIndex+1)+" / "+pages, buttonText, Muted);
        if (Button(new Rect(777,657,76,37),"›")) pageIndex=(pageIndex+1)%pages;
        var selected = Array.Find(ForgeCodex.Entries, e => e.id == selectedId);
        if (selected == null) return;
        var selectedDiscovery = ForgeCodex.Find(selected.id);
        Texture2D art = ForgeCodex.Picture(selected);
        if (art) { GUI.color = selectedDiscovery != null ? Color.white : new Color(.065f,.067f,.06f); GUI.DrawTexture(new Rect(901,233,270,288), art, ScaleMode.ScaleToFit); GUI.color = Color.white; }
        Text(new Rect(898,535,277,67), selectedDiscovery != null ? ForgeLocalization.T("sword."+selected.id+".name", selected.name) : "???", new GUIStyle(label){alignment=TextAnchor.MiddleCenter,fontSize=22}, selectedDiscovery != null ? Ink : Muted);
        Text(new Rect(900,619,274,56), selectedDiscovery != null ? T("bestGrade")+"  +"+selectedDiscovery.best : T("undiscovered"), new GUIStyle(small){alignment=TextAnchor.MiddleCenter}, Muted);
    }

    /// <summary>
    /// codexTab is 0 for weapons, 1 for relics and 2 for consumables. relicFilter is 0 for all, 1
    /// for found and 2 for unlocked.
    /// </summary>
    int codexTab;
    int relicFilter, relicPage;
    string selectedRelic;
    Vector2 relicDetailScroll;
    /// <summary>
    /// Caches portrait loads by id, including missing ones stored as null, so each portrait is
    /// looked up in Resources only once.
    /// </summary>
    readonly Dictionary<string, Texture2D> relicPictures = new Dictionary<string, Texture2D>();
    public void ShowRelicCodex(string id = null)
    {
        // Opens the codex on the item's tab, where consumables go to tab 2 and everything else,
        // including a null id, goes to tab 1. The filter is reset to show all, so the page
        // computed below is correct.
        CurrentPage = Page.Codex; confirmation = ""; var item = ForgeEconomy.Item(id); codexTab = item?.consumable == true ? 2 : 1; selectedRelic = id; relicDetailScroll = Vector2.zero; relicFilter = 0;
        // Counts the items that come before it in the same list DrawCodex builds, then divides by
        // 12. Example: position 13 lands on page 1.
        if (item != null) { int index = 0; foreach (var candidate in ForgeEconomy.Data.items) { if (ForgeEconomy.Deferred(candidate.id) || candidate.consumable != item.consumable) continue; if (candidate == item) break; index++; } relicPage = index / 12; }
    }
    Texture2D RelicPicture(string id)
    {
        if (!relicPictures.TryGetValue(id, out var texture)) { texture = Resources.Load<Texture2D>("Forge/RelicPortraits/"+id); relicPictures[id] = texture; }
        return texture;
    }
    void DrawCodex()
    {
        // Relic observation is refreshed on every frame the codex is drawn.
        ForgeCodex.ObserveRelics(room.Campaign);
        Text(new Rect(328,75,500,59), T("codex"), title);
        string[] tabs = { "codex.weapons", "codex.relics", "codex.consumables" };
        for (int i = 0; i < 3; i++)
        {
            Rect tab = new Rect(333 + i * 292, 139, 278, 43);
            if (codexTab == i)
            {
                Box(tab, new Color(.16f,.135f,.09f));
                Box(new Rect(tab.x, tab.yMax - 2, tab.width, 2), Gold);
            }
            if (Button(tab, ForgeLocalization.T(tabs[i]), codexTab == i)) { codexTab = i; relicPage = 0; relicDetailScroll = Vector2.zero; }
        }
        if (codexTab == 0) { DrawWeaponCodex(); return; }
        string[] filters = { "menu2.showAll", "menu2.foundOnly", "codex.unlockedOnly" };
        var visible = new List<ForgeItemDefinition>(); int total = 0, knownCount = 0;
        foreach (var item in ForgeEconomy.Data.items)
        {
            // Deferred items are skipped, and each tab lists only items matching its kind
            // (consumables on tab 2, relics on tab 1).
            if (ForgeEconomy.Deferred(item.id) || item.consumable != (codexTab == 2)) continue;
            total++; if (ForgeCodex.KnownRelic(item)) knownCount++;
            if (relicFilter == 1 && !ForgeCodex.KnownRelic(item)) continue;
            if (relicFilter == 2 && !ForgeCodex.RelicUnlocked(item)) continue; visible.Add(item);
        }
        // The collected count covers every item of this kind, whatever filter is active.
        Text(new Rect(914,91,295,32), ForgeLocalization.F("codex.collected", knownCount, total), small, Gold);
        if (Button(new Rect(333,193,520,40), ForgeLocalization.T(filters[relicFilter]))) { relicFilter=(relicFilter+1)%3; relicPage=0; }
        int pages = Mathf.Max(1, Mathf.CeilToInt(visible.Count / 12f)); relicPage = Mathf.Clamp(relicPage, 0, pages-1);
        // Falls back to the first visible item when the selection is filtered out, and resets the
        // detail scroll.
        if (!visible.Exists(item => item.id == selectedRelic)) { selectedRelic = visible.Count > 0 ? visible[0].id : null; relicDetailScroll = Vector2.zero; }
        for (int slot=0; slot<12; slot++)
        {
            int index = relicPage*12 + slot; if (index >= visible.Count) break;
            var item = visible[index]; bool known = ForgeCodex.KnownRelic(item);
            Rect cell = new Rect(333 + slot%4*133, 245 + slot/4*132, 122, 128);
            Box(cell, item.id == selectedRelic ? new Color(.17f,.14f,.09f) : new Color(.07f,.065f,.052f));
            if (Button(cell, "", item.id == selectedRelic)) { selectedRelic = item.id; relicDetailScroll = Vector2.zero; }
            var picture = RelicPicture(item.id); GUI.color = known ? Color.white : Color.black;
            if (picture) GUI.DrawTexture(new Rect(cell.x+16, cell.y+4, 90, 77), picture, ScaleMode.ScaleToFit);
            GUI.color = Color.white;
            Text(new Rect(cell.x+5,cell.y+83,112,41), known ? item.LocalizedName : "???", new GUIStyle(small){fontSize=16,alignment=TextAnchor.MiddleCenter}, known ? Ink : Muted);
            // Here the gold dot marks a known item, unlike the weapon grid, where it marks an
            // unseen one.
            if (ForgeCodex.KnownRelic(item)) Box(new Rect(cell.x+108,cell.y+7,5,5), Gold);
        }
        if (visible.Count == 0) Text(new Rect(341,312,490,100), T("noDiscovery"), label, Muted);
        if (Button(new Rect(333,657,76,37),"‹")) relicPage=(relicPage+pages-1)%pages;
        Text(new Rect(435,657,324,37), (relicPage+1)+" / "+pages, buttonText, Muted);
        if (Button(new Rect(777,657,76,37),"›")) relicPage=(relicPage+1)%pages;
        var selected = ForgeEconomy.Item(selectedRelic); if (selected == null) return;
        bool selectedKnown = ForgeCodex.KnownRelic(selected);
        var image = RelicPicture(selected.id);
        GUI.color = selectedKnown ? Color.white : Color.black;
        if (image) GUI.DrawTexture(new Rect(919,211,230,163), image, ScaleMode.ScaleToFit);
        GUI.color = Color.white;
        Text(new Rect(885,376,329,65), selectedKnown ? selected.LocalizedName : "???", new GUIStyle(label){fontSize=26,alignment=TextAnchor.MiddleCenter});
        // Consumables are labelled as active or instant use depending on IsForgeUse. The relic
        // "dragonpardon" gets its own label, and other relics are passive.
        string kind = selected.consumable ? (ForgeCampaign.IsForgeUse(selected.id) ? "use.kind_active" : "use.kind_instant") : selected.id == "dragonpardon" ? "use.kind_vanishing" : "codex.passive";
        Text(new Rect(885,440,329,28), selectedKnown ? ForgeLocalization.T(kind) : "", new GUIStyle(small){alignment=TextAnchor.MiddleCenter}, new Color(.56f,.8f,.75f));
        // Unknown items show only "???". Known ones show their description and where they are
        // found, and relics also show a sword price.
        string body = selectedKnown ? selected.LocalizedDescription + "\n\n" + ForgeLocalization.F(selected.consumable ? "codex.merchantFrom" : "codex.relicFrom", selected.min) : "???";
        if (selectedKnown && !selected.consumable) body += "\n" + ForgeLocalization.F("ui.relic_sword_price", selected.price);
        if (!string.IsNullOrEmpty(selected.unlock))
        {
            var condition = Array.Find(ForgeAchievements.Definitions, definition => definition.id == selected.unlock);
            // The unlock text is passed to T with a fallback: the definition's English or Korean
            // description, or the raw unlock id when no definition matches.
            string description = ForgeLocalization.T("achievement."+selected.unlock+".description", condition == null ? selected.unlock : (ForgeLocalization.IsEnglish ? condition.descriptionEn : condition.descriptionKo));
            body += "\n\n" + ForgeLocalization.T(ForgeCodex.RelicUnlocked(selected) ? "codex.unlocked" : "codex.unlockCondition") + "\n" + description;
        }
        // The body is measured at the scroll view's 305-unit content width. The content height is
        // at least the 215-unit viewport.
        var detailStyle = new GUIStyle(label){fontSize=21}; float bodyHeight = detailStyle.CalcHeight(new GUIContent(body), 305);
        relicDetailScroll = GUI.BeginScrollView(new Rect(887,480,333,215), relicDetailScroll, new Rect(0,0,305,Mathf.Max(215,bodyHeight)));
        GUI.Label(new Rect(0,0,305,bodyHeight), body, detailStyle);
        GUI.EndScrollView();
    }

    /// <summary>
    /// Indexed from 0 for slot numbers from 1, and filled by ReadSaveSlots whenever the Saves page
    /// is shown.
    /// </summary>
    readonly ForgeSavedRun[] slotRuns = new ForgeSavedRun[ForgeSaveSlots.Count];
    readonly bool[] slotErrors = new bool[ForgeSaveSlots.Count];
    void ReadSaveSlots()
    {
        for (int i = 0; i < ForgeSaveSlots.Count; i++)
        {
            string document = ForgeSaveSlots.Document(i + 1);
            slotRuns[i] = ForgeSaveStore.Read<ForgeSavedRun>(document);
            // Slots that report as protected are marked unreadable and cannot be selected.
            slotErrors[i] = ForgeSaveStore.IsProtected(document);
        }
    }
    void DrawSaveSlots()
    {
        Heading(T("saves"));
        Text(new Rect(260,164,760,54), T("slotsShared"), new GUIStyle(small){alignment=TextAnchor.MiddleCenter}, Muted);
        for(int index=0; index<ForgeSaveSlots.Count; index++)
        {
            float y = 245 + index * 136;
            // room.SaveSlot counts from 1, so index 0 is slot 1.
            bool selected = room.SaveSlot == index + 1;
            Box(new Rect(255,y,770,118), selected?new Color(.17f,.14f,.09f):new Color(.07f,.065f,.05f));
            if (selected) Box(new Rect(255,y,3,118), Gold);
            Text(new Rect(281,y+10,420,42), T("slot")+" "+(index+1), label);
            var run = slotRuns[index];
            // A slot shows round and duration only for a run that is active and whose campaign is
            // not finished; a missing duration reads "00:00".
            bool active = run != null && run.active && !run.campaign.finished;
            string detail = slotErrors[index] ? T("slotUnreadable") : active ? T("slotRound").Replace("{0}", run.campaign.round.ToString()) + "  ·  " + (run.campaign.Record?.Duration ?? "00:00") : T("slotEmpty");
            Text(new Rect(281,y+56,456,48), detail, small, slotErrors[index] ? new Color(.9f,.45f,.3f) : Muted);
            // Slots can be chosen only on the start screen, and only when they are readable.
            GUI.enabled = !slotErrors[index] && room.StartScreenActive;
            // Because of short-circuit evaluation, SelectSaveSlot is called only on a press, and
            // the menu closes only if it returns true.
            if (Button(new Rect(758,y+29,238,58), T(selected ? "slotSelected" : "slotSelect"), selected) && room.SelectSaveSlot(index + 1)) Close();
            GUI.enabled = true;
        }
    }
}
