using System;
using System.Globalization;
using UnityEngine;

// The relic-slot mod: how many relic slots the shelf has, how many swords a day brings and how fast the hammer
// swings. The defaults are the base game's; the player changes them on the settings page, and they persist.
public static class ForgeSlotsMod
{
    const string SlotsKey = "ForgeTax.RelicSlots", SupplyKey = "ForgeTax.DailySupply", SpeedKey = "ForgeTax.HammerSpeed";
    const int MinSlots = 8, MaxSlots = 12;
    static readonly int[] Speeds = { 75, 100, 125, 150, 200 };
    static readonly Color Ink = new Color(.86f, .81f, .68f), Muted = new Color(.51f, .49f, .43f);

    static int RelicSlots => Mathf.Clamp(PlayerPrefs.GetInt(SlotsKey, MinSlots), MinSlots, MaxSlots);
    static int SpeedPercent => Mathf.Clamp(PlayerPrefs.GetInt(SpeedKey, 100), Speeds[0], Speeds[Speeds.Length - 1]);

    public static int DailySupply() => Mathf.Clamp(PlayerPrefs.GetInt(SupplyKey, 3), 1, 6);

    public static float ApplyHammerSpeed(float speed) => speed * SpeedPercent / 100f;

    // Every length Normalize can give: the slot count, or more while relics still sit past it.
    public static bool ValidLength(int relicArrayLength) => relicArrayLength >= MinSlots && relicArrayLength <= MaxSlots;

    // Fits the relic array to the slot count: relics past it move down into free slots, and the array keeps
    // room for any that find none, so lowering the count never discards a relic.
    public static void Normalize(ForgeCampaign campaign)
    {
        var relics = campaign.relics;
        int slots = RelicSlots;
        for (int i = slots; i < relics.Length; i++)
        {
            if (!Filled(relics[i])) continue;
            int free = Array.FindIndex(relics, 0, slots, r => !Filled(r));
            if (free < 0) break;
            relics[free] = relics[i]; relics[i] = null;
        }
        int length = Mathf.Clamp(Math.Max(slots, Array.FindLastIndex(relics, Filled) + 1), MinSlots, MaxSlots);
        if (length != relics.Length) Array.Resize(ref campaign.relics, length);
    }

    static bool Filled(ForgeRelic relic) => relic != null && !string.IsNullOrEmpty(relic.id);

    // Fits the campaign and gives the shelf one desk slot per relic slot: extra slots continue the shelf's rows
    // of four, and slots past the count are removed. Nothing happens once both already match.
    public static void Prepare(ForgeRoom room)
    {
        Normalize(room.Campaign);
        var slots = room.deskSlots;
        int count = room.Campaign.relics.Length;
        if (slots == null || slots.Length == 0 || slots.Length == count) return;
        var resized = new ForgeItemSlot[count];
        Array.Copy(slots, resized, Math.Min(count, slots.Length));
        for (int i = count; i < slots.Length; i++) if (slots[i]) UnityEngine.Object.Destroy(slots[i].gameObject);
        for (int i = slots.Length; i < count; i++) resized[i] = AddDeskSlot(resized, i);
        room.deskSlots = resized;
    }

    static ForgeItemSlot AddDeskSlot(ForgeItemSlot[] slots, int index)
    {
        var previous = slots[index - 1].transform;
        Vector3 position = index >= 8
            ? 2 * slots[index - 4].transform.localPosition - slots[index - 8].transform.localPosition
            : previous.localPosition + Vector3.right * .5f;
        var slot = UnityEngine.Object.Instantiate(previous.gameObject, previous.parent).GetComponent<ForgeItemSlot>();
        slot.gameObject.name = "Shelf slot " + (index + 1);
        slot.transform.localPosition = position;
        slot.index = index;
        if (slot.label) slot.label.text = "";
        if (slot.itemVisual) slot.itemVisual.SetActive(false);
        return slot;
    }

    // The mod's three settings, in one row between the settings page's own controls and Back (1280×800 canvas).
    public static void DrawSettings(ForgeLanguageMenu menu)
    {
        if (menu.CurrentPage != ForgeLanguageMenu.Page.Settings) return;
        var room = menu.GetComponent<ForgeRoom>();
        var style = new GUIStyle(GUI.skin.label) { font = room.interfaceFont, fontSize = 20, alignment = TextAnchor.MiddleCenter };
        style.normal.textColor = GUI.enabled ? Ink : Muted;
        int slots = RelicSlots, supply = DailySupply(), speed = Array.IndexOf(Speeds, SpeedPercent);
        bool changed = false;
        changed |= Stepper(160, "slots.relic_slots", "Relic slots", slots.ToString(), style, ref slots, MinSlots, MaxSlots);
        changed |= Stepper(480, "slots.daily_swords", "Swords a day", supply.ToString(), style, ref supply, 1, 6);
        string speedText = "×" + (SpeedPercent / 100f).ToString("0.##", CultureInfo.InvariantCulture);
        if (speed < 0) speed = 1;
        changed |= Stepper(800, "slots.hammer_speed", "Hammer speed", speedText, style, ref speed, 0, Speeds.Length - 1);
        if (!changed) return;
        PlayerPrefs.SetInt(SlotsKey, slots); PlayerPrefs.SetInt(SupplyKey, supply); PlayerPrefs.SetInt(SpeedKey, Speeds[speed]);
        PlayerPrefs.Save();
        Prepare(room);
    }

    // A caption, then "‹ value ›"; the arrows step the value within min..max.
    static bool Stepper(float x, string key, string fallback, string text, GUIStyle style, ref int value, int min, int max)
    {
        GUI.Label(new Rect(x, 656, 160, 44), ForgeLocalization.T(key, fallback), new GUIStyle(style) { alignment = TextAnchor.MiddleRight });
        GUI.Label(new Rect(x + 205, 656, 75, 44), text, style);
        int next = value;
        if (Arrow(new Rect(x + 165, 656, 40, 44), "‹", style)) next--;
        if (Arrow(new Rect(x + 280, 656, 40, 44), "›", style)) next++;
        next = Mathf.Clamp(next, min, max);
        if (next == value) return false;
        value = next; return true;
    }

    static bool Arrow(Rect r, string text, GUIStyle style)
    {
        GUI.Label(r, text, style);
        return GUI.Button(r, GUIContent.none, GUIStyle.none);
    }
}
