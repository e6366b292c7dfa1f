/*
 * Begin latches onto the sword on the anvil and remembers the furnace light's own colour. Each
 * Update tints the light and refreshes the banner from that sword's fever. Once the sword leaves
 * the anvil or its fever stops being visible, Update calls Clear, which restores the light's
 * colour.
 */
using UnityEngine;

// The frenzy's presentation: a banner with the time left and a rainbow tint on the furnace light, following the
// fever envelope of the sword on the anvil while the fever is visible.
public sealed class ForgeFeverPresentation : MonoBehaviour
{
    ForgeRoom room;
    ForgeSword sword;
    Color lampColor;
    float envelope;
    string banner = "";
    GUIStyle style;

    public void Initialize(ForgeRoom owner) { room = owner; }

    public void Begin()
    {
        if (!room.OnAnvil) return;
        // The colour is saved only when no sword is held, so a repeated Begin during a fever keeps
        // the untinted colour.
        if (!sword && room.furnaceLight) lampColor = room.furnaceLight.color;
        sword = room.OnAnvil;
    }

    public void Clear()
    {
        if (!sword) return;
        sword = null; envelope = 0; banner = "";
        if (room.furnaceLight) room.furnaceLight.color = lampColor;
    }

    void Update()
    {
        if (!sword) return;
        var effects = sword.effects;
        if (sword != room.OnAnvil || !ForgeReworkRules.FeverVisible(effects, Time.time)) { Clear(); return; }
        float age = ForgeReworkRules.FeverAge(effects, Time.time);
        envelope = ForgeReworkRules.FeverEnvelope(age);
        // The blend reaches at most 60% of the fever colour: envelope 0.5 gives a 30% blend.
        if (room.furnaceLight) room.furnaceLight.color = Color.Lerp(lampColor, ForgeReworkRules.FeverColor(age), envelope * .6f);
        banner = ForgeLocalization.T("fever.started") + "  " + Mathf.Max(0, effects.feverUntil - Time.time).ToString("0.0", System.Globalization.CultureInfo.InvariantCulture);
    }

    void OnGUI()
    {
        if (!sword || banner.Length == 0 || Event.current.type != EventType.Repaint) return;
        if (style == null) style = new GUIStyle(GUI.skin.label) { font = room.interfaceFont, fontSize = 34, alignment = TextAnchor.MiddleCenter, wordWrap = false };
        var tint = ForgeReworkRules.FeverColor(ForgeReworkRules.FeverAge(sword.effects, Time.time));
        // Alpha runs from 0.35 at envelope 0 to 1 at envelope 1.
        GUI.color = new Color(tint.r, tint.g, tint.b, .35f + .65f * envelope);
        GUI.Label(new Rect(0, Screen.height * .12f, Screen.width, 50), banner, style);
        GUI.color = Color.white;
    }
}
