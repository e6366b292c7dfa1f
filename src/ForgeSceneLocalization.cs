/*
 * Finds scene TextMesh labels whose text is one of a fixed set of Korean strings and records each
 * one's localization key, original character size and width. Apply rewrites those labels whenever
 * ForgeLocalization.Changed fires and then has the room redraw its displays. Initialize, which
 * sets the room and adds the font component, needs to run before Start so that board labels can be
 * recognised and the room refreshed.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class ForgeSceneLocalization : MonoBehaviour
{
    private readonly List<Label> labels = new List<Label>();
    private ForgeRoom room;

    public void Initialize(ForgeRoom owner)
    {
        room = owner;
        gameObject.AddComponent<ForgeLanguageFonts>().Initialize(owner);
    }

    private void Start()
    {
        // Inactive objects are included, so hidden labels are captured too; this scan runs only
        // once, in Start.
        TextMesh[] all = FindObjectsByType<TextMesh>(FindObjectsInactive.Include);
        for (int i = 0; i < all.Length; i++)
        {
            TextMesh text = all[i];
            string original = text.text;
            if (original == "추 첨 표" || original == "× 지움    + 추가" || original == "강화 위험은 모루 확률에 반영" || original == "검 요구가치" || original == "올려놓은 가치" || original == "유물 상점" || original == "상납 가치" || original == "파괴" || original == "손상" || original == "유지" || original == "성공" || original == "대성공")
            {
                string key = ForgeLocalization.KeyForKorean(original);
                if (key != null)
                {
                    // The width is measured on the original Korean text, with a floor of .11 so
                    // that very short labels still get usable room.
                    float width = text.GetComponent<Renderer>().localBounds.size.x;
                    bool boardOutcome = room && room.anvilDisplay && System.Array.Exists(room.anvilDisplay.tiles, t => t.label == text);
                    labels.Add(new Label { text = text, key = key, size = text.characterSize, width = Mathf.Max(width, .11f), boardOutcome = boardOutcome });
                }
            }
        }
        // OnDestroy removes this handler so a destroyed component is not called later.
        ForgeLocalization.Changed += Apply;
        Apply();
    }

    public void Apply()
    {
        foreach (Label label in labels)
        {
            if (!label.text) continue;
            label.text.text = ForgeLocalization.T(label.key);
            // The stored size is restored first so that repeated language changes do not shrink a
            // label again and again.
            label.text.characterSize = label.size;
            float width = label.text.GetComponent<Renderer>().localBounds.size.x;
            // For example, a label first measured .2 wide may grow to .25. If the new text
            // measures .5, the size is multiplied by .25 / .5 = .5 so it fits. Anvil tile labels
            // in languages other than Korean and English get a fixed .205 instead.
            float allowed = label.boardOutcome && ForgeLocalization.LanguageCode != "ko" && ForgeLocalization.LanguageCode != "en" ? 0.205f : label.width * 1.25f;
            if (width > allowed) label.text.characterSize *= allowed / width;
        }

        if (!room) return;
        room.ClearLocalizedNotice();
        if (room.anvilDisplay)
        {
            room.anvilDisplay.ApplyIdentityLayout();
            room.anvilDisplay.resultText.text = "";
            room.anvilDisplay.streakText.text = "";
        }
        room.RefreshDisplays();
        if (room.rackSlots != null)
            foreach (ForgeWeaponRackSlot slot in room.rackSlots)
                if (slot) slot.Refresh();
    }

    private void OnDestroy() { ForgeLocalization.Changed -= Apply; }

    private sealed class Label { public TextMesh text; public string key; public float size, width; public bool boardOutcome; }
}
