using UnityEngine;

// Hit feedback at the anvil: a burst of the strike sparks and a flare of the furnace light, sized by the outcome.
public sealed class ForgeImpactFeedback : MonoBehaviour
{
    ForgeRoom room;
    float flare, baseIntensity, written = float.NaN;

    public void Initialize(ForgeRoom owner)
    {
        room = owner;
        // Builds the scrap materials and mesh now, so the first break does not stall the blow.
        ForgeScrapVisual.Warm();
    }

    public void Burst(ForgeStrikeResult result)
    {
        if (result.destroyed) ForgeBreakTrace.Begin();
        int sparks; float light;
        switch (result.outcome)
        {
            case ForgeOutcome.GreatSuccess: sparks = 48; light = 1.2f; break;
            case ForgeOutcome.Success: sparks = 24; light = .6f; break;
            case ForgeOutcome.Hold: sparks = 12; light = .25f; break;
            case ForgeOutcome.Damage: sparks = 8; light = .15f; break;
            default: sparks = result.destroyed ? 36 : 10; light = result.destroyed ? .8f : .2f; break;
        }
        Emit(sparks, light);
    }

    public void RelicBurst(string itemId) { Emit(6, .2f); }

    public void Clear()
    {
        flare = 0;
        if (room.strikeSparks) room.strikeSparks.Clear();
        Restore();
    }

    void Emit(int sparks, float light)
    {
        if (room.strikeSparks) room.strikeSparks.Emit(sparks);
        flare = Mathf.Max(flare, light);
    }

    // The room rewrites the furnace light's flicker in Update on most frames, but not on the start screen or in the
    // tutorial; the flare is laid over whatever base the light had, so it never accumulates.
    void LateUpdate()
    {
        var lamp = room ? room.furnaceLight : null;
        if (!lamp || flare <= 0 && float.IsNaN(written)) return;
        if (lamp.intensity != written) baseIntensity = lamp.intensity;
        flare = Mathf.MoveTowards(flare, 0, Time.unscaledDeltaTime * 4f);
        if (flare <= 0) { Restore(); return; }
        lamp.intensity = written = baseIntensity * (1 + flare);
    }

    void Restore()
    {
        if (float.IsNaN(written)) return;
        var lamp = room ? room.furnaceLight : null;
        if (lamp && lamp.intensity == written) lamp.intensity = baseIntensity;
        written = float.NaN;
    }
}
