using UnityEngine;

// The forge's sound: the furnace ambience loop, the furnace's heat roar, the strike at the anvil and positional
// one-shot cues. Every source carries a ForgeAudioGain, so the furnace and effects volume settings reach it.
public sealed class ForgeAudio : MonoBehaviour
{
    public enum Cue { ActionDenied, AngrySwordThrow, ChalkUse, DispatchSwoosh, MenuClick, MenuClose, MenuOpen, OblivionSmash, PowderUse, RelicAcquire, RelicDiscard, ShopReroll, SwordFeed, SwordLift, SwordSet, ToolUse, WardArm }

    // Clips are art; left empty, the sources stay silent.
    public AudioClip ambienceClip, heatClip, bellClip, shopOpenClip;
    public AudioClip[] cueClips = new AudioClip[17];
    public AudioClip[] strikeClips = new AudioClip[5];
    public float ambienceVolume = .35f;

    const int Voices = 8;
    AudioSource ambience, furnace, strike;
    readonly AudioSource[] voices = new AudioSource[Voices];
    int nextVoice;
    float duckLevel = 1, duckUntil, ambienceLevel = 1;

    public float StartScreenAmbienceGain { get; set; } = 1;

    // Falls back to a short beat when the feed clip is missing, so the feed animation still has a length.
    public float SwordFeedDuration
    {
        get { var clip = Clip(Cue.SwordFeed); return clip && clip.length > 0 ? clip.length : .55f; }
    }

    void Awake()
    {
        ambience = Source("Ambience loop", true);
        ambience.clip = ambienceClip; ambience.loop = true; ambience.volume = ambienceVolume;
        furnace = Source("Furnace heat", true);
        strike = Source("Anvil strike", false);
        for (int i = 0; i < Voices; i++) voices[i] = Source("Cue voice " + (i + 1), false);
    }

    void Start() { ambience.Play(); }

    // Ducking eases in and out; the start screen's gain lifts the loop above its usual level.
    void Update()
    {
        float target = Time.unscaledTime < duckUntil ? duckLevel : 1;
        ambienceLevel = Mathf.MoveTowards(ambienceLevel, target, Time.unscaledDeltaTime * 3f);
        ambience.volume = Mathf.Clamp01(ambienceVolume * StartScreenAmbienceGain * ambienceLevel);
    }

    public void PlayCue(Cue cue, Vector3 position) { Play(Clip(cue), position, cue == Cue.MenuClick ? .6f : 1f); }

    public void PlayStrike(ForgeStrikeResult result)
    {
        int outcome = (int)result.outcome;
        strike.clip = outcome < strikeClips.Length ? strikeClips[outcome] : null;
        // Better outcomes ring higher; a break lands low and full.
        strike.pitch = result.destroyed ? .8f : result.outcome == ForgeOutcome.GreatSuccess ? 1.12f : result.outcome == ForgeOutcome.Success ? 1.05f : 1f;
        strike.volume = result.destroyed || result.outcome == ForgeOutcome.GreatSuccess ? 1f : .8f;
        strike.Play();
    }

    public void ShopOpen(Vector3 position) { Play(shopOpenClip, position, 1f); }

    public void Bell(Vector3 position) { Play(bellClip, position, 1f); }

    // The roar follows the heating motion's time scale, so it lasts as long as the sword is in the fire.
    public void Heat(float timeScale)
    {
        furnace.clip = heatClip;
        furnace.pitch = Mathf.Clamp(timeScale, .5f, 2f);
        furnace.Play();
    }

    public void ResetFeedback()
    {
        strike.Stop();
        strike.pitch = 1;
    }

    public void DuckAmbience(float seconds, float level)
    {
        duckLevel = Mathf.Clamp01(level);
        duckUntil = Time.unscaledTime + seconds;
    }

    AudioClip Clip(Cue cue) => (int)cue < cueClips.Length ? cueClips[(int)cue] : null;

    // A round-robin voice moved to the cue's position, so cues may overlap.
    void Play(AudioClip clip, Vector3 position, float volume)
    {
        var voice = voices[nextVoice];
        nextVoice = (nextVoice + 1) % Voices;
        voice.transform.position = position;
        voice.clip = clip; voice.volume = volume;
        voice.Play();
    }

    AudioSource Source(string name, bool furnaceVolume)
    {
        var holder = new GameObject(name);
        holder.transform.SetParent(transform, false);
        var source = holder.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.spatialBlend = furnaceVolume ? .6f : 1f;
        holder.AddComponent<ForgeAudioGain>().furnace = furnaceVolume;
        return source;
    }
}
