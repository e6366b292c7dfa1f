using UnityEngine;

// The player's settings: kept in PlayerPrefs as JSON and applied to the audio, frame pacing and display.
public static class ForgeUserSettings
{
    const string Key = "ForgeTax.Settings";
    static ForgeSettingsData data;

    // Cached for ForgeAudioGain, which reads them on the audio thread.
    public static float FurnaceGain = 1f, EffectsGain = 1f;

    public static ForgeSettingsData Data => data ??= PlayerPrefs.HasKey(Key) ? JsonUtility.FromJson<ForgeSettingsData>(PlayerPrefs.GetString(Key)) : new ForgeSettingsData();

    public static void Save()
    {
        PlayerPrefs.SetString(Key, JsonUtility.ToJson(Data));
        PlayerPrefs.Save();
    }

    // Volumes and the frame-rate cap take effect at once; the controller reads sensitivity and invertY itself.
    public static void Apply()
    {
        var d = Data;
        AudioListener.volume = Mathf.Clamp01(d.master);
        FurnaceGain = Mathf.Clamp01(d.furnace);
        EffectsGain = Mathf.Clamp01(d.effects);
        Application.targetFrameRate = ForgeFramePacing.Normalize(d.frameRate);
    }

    // Mode 1 is exclusive fullscreen, as the menu stores it; 2 is a window; 0 is a borderless fullscreen window.
    public static void ApplyDisplay()
    {
        var d = Data;
        Screen.SetResolution(d.width, d.height, d.mode == 1 ? FullScreenMode.ExclusiveFullScreen : d.mode == 2 ? FullScreenMode.Windowed : FullScreenMode.FullScreenWindow);
    }

    // Resets the audio and input settings; the display and privacy choices stay.
    public static void Defaults()
    {
        var d = Data; var fresh = new ForgeSettingsData();
        d.master = fresh.master; d.effects = fresh.effects; d.furnace = fresh.furnace;
        d.sensitivity = fresh.sensitivity; d.invertY = fresh.invertY;
        Apply();
        Save();
    }

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    static void Reset() { data = null; FurnaceGain = EffectsGain = 1f; }
}
