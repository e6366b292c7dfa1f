using System.Globalization;
using UnityEngine;

// One outcome tile on the anvil board: its name and the chance the deck gives it.
[System.Serializable] public sealed class ForgeAnvilTile { public TextMesh label, chance; }

// The board on the anvil: the deck's five chances, the sword's value, the strike tally and the charge toward frenzy.
public sealed class ForgeAnvilDisplay : MonoBehaviour
{
    public ForgeAnvilTile[] tiles = new ForgeAnvilTile[0];
    public TextMesh valueText, resultText, streakText;

    const float Column = .18f, LabelRow = .07f;
    static readonly Color Lit = new Color(1f, .78f, .3f);
    readonly int[] perMille = new int[5];
    Color[] labelColors;
    ForgeSword shown;
    bool startScreen;
    float demoStart = -1;
    int counterState = -1, counterVersion = -1;
    string counterShown;
    ForgeBreakFragments fragments;

    void Update()
    {
        // Only the tutorial's demo animates here; the room drives the counter during play.
        if (demoStart >= 0) WriteCharge(Mathf.Min(10, (int)((Time.unscaledTime - demoStart) / .3f)), false, 0);
    }

    public void Present(ForgeSword sword, ForgeChances chances, bool canStrike)
    {
        shown = sword;
        if (sword == null)
        {
            for (int i = 0; i < tiles.Length; i++) tiles[i].chance.text = "";
            valueText.text = resultText.text = streakText.text = "";
            Highlight(-1);
            return;
        }
        // The start screen rolls its own 50/50 deck, whatever the room's deck would be.
        ShowChances(startScreen ? ForgeRoom.StartScreenChances : chances, canStrike);
        valueText.text = startScreen ? "" : "+" + sword.grade + "   " + ForgeEnhancementBalance.Money(sword.value) + " G";
    }

    public void ShowRuntimeState(ForgeSword sword, bool inFever)
    {
        float left = inFever ? Mathf.Max(0, sword.effects.feverUntil - Time.time) : 0;
        WriteCharge(sword.effects.charge, inFever, left);
    }

    public void ShowProc(ForgeProc proc) { resultText.text = ProcLine(proc); }

    public void ShowDeferredProc(ForgeProc proc) { Highlight(-1); resultText.text = ProcLine(proc); }

    public void CompleteTally(ForgeStrikeResult result)
    {
        Highlight((int)result.outcome);
        int streak = shown != null && !result.destroyed ? shown.resultStreak : 0;
        resultText.text = ForgeEnhancementBalance.Label(result.outcome) + (streak > 1 ? "  ×" + streak : "");
    }

    public void EmitFragments(ForgeSword sword, Vector3 point)
    {
        // One pool, made at the first break, serves every later one.
        if (!fragments)
        {
            var pool = new GameObject("Break fragments");
            pool.transform.SetParent(transform, false);
            fragments = pool.AddComponent<ForgeBreakFragments>();
            fragments.Initialize(sword.steel.sharedMaterial);
        }
        fragments.Emit(point);
        ForgeBreakTrace.Mark("fragments");
    }

    public void ResetForRound()
    {
        resultText.text = streakText.text = "";
        counterState = -1;
        Highlight(-1);
    }

    public void SetStartScreen(bool active)
    {
        startScreen = active;
        ResetForRound();
        valueText.text = "";
        if (active) ShowChances(ForgeRoom.StartScreenChances, true);
    }

    public void BeginTutorialChargeDemo() { demoStart = Time.unscaledTime; counterState = -1; }

    public void EndTutorialChargeDemo()
    {
        if (demoStart < 0) return;
        demoStart = -1;
        streakText.text = "";
        counterState = -1;
    }

    // Tiles sit in columns across the board; each chance hangs just below its label, whose height follows the
    // language's text and size.
    public void ApplyIdentityLayout()
    {
        for (int i = 0; i < tiles.Length; i++)
        {
            float x = (i - (tiles.Length - 1) * .5f) * Column;
            var label = tiles[i].label;
            label.anchor = tiles[i].chance.anchor = TextAnchor.MiddleCenter;
            label.transform.localPosition = new Vector3(x, LabelRow, -.01f);
            float height = label.GetComponent<Renderer>().localBounds.size.y;
            tiles[i].chance.transform.localPosition = new Vector3(x, LabelRow - height * .5f - .03f, -.01f);
        }
        valueText.anchor = resultText.anchor = streakText.anchor = TextAnchor.MiddleCenter;
        valueText.transform.localPosition = new Vector3(0, .16f, -.01f);
        resultText.transform.localPosition = new Vector3(-.12f, -.06f, -.01f);
        // The tutorial frames the frenzy counter at this point of the board.
        streakText.transform.localPosition = new Vector3(.3315f, -.043f, -.078f);
    }

    void ShowChances(ForgeChances chances, bool canStrike)
    {
        Shares(chances, perMille);
        for (int i = 0; i < tiles.Length && i < 5; i++) tiles[i].chance.text = canStrike ? Percent(perMille[i]) : "—";
    }

    // The deck's per-mille shares, read from Roll's cumulative table: outcome k begins at the first roll that
    // gives k or a later outcome.
    static void Shares(ForgeChances chances, int[] shares)
    {
        int start = 0;
        for (int k = 1; k <= 5; k++)
        {
            int lo = start, hi = 1000;
            while (lo < hi) { int mid = (lo + hi) / 2; if ((int)chances.Roll(mid) >= k) hi = mid; else lo = mid + 1; }
            shares[k - 1] = lo - start;
            start = lo;
        }
    }

    static string Percent(int perMille) =>
        (perMille / 10.0).ToString(perMille % 10 == 0 ? "0" : "0.0", CultureInfo.InvariantCulture) + "%";

    internal static string ProcLine(ForgeProc proc)
    {
        string name = Name(proc.item), second = Name(proc.secondaryItem);
        if (second.Length > 0) name = name.Length > 0 ? name + " + " + second : second;
        return name.Length > 0 ? name + "  " + proc.text : proc.text;
    }

    static string Name(string id)
    {
        var item = string.IsNullOrEmpty(id) ? null : ForgeEconomy.Item(id);
        return item != null ? item.LocalizedName : "";
    }

    void Highlight(int outcome)
    {
        // The authored label colours are taken once, before the first highlight changes them.
        if (labelColors == null)
        {
            labelColors = new Color[tiles.Length];
            for (int i = 0; i < tiles.Length; i++) labelColors[i] = tiles[i].label.color;
        }
        for (int i = 0; i < tiles.Length; i++) tiles[i].label.color = i == outcome ? Lit : labelColors[i];
    }

    // Rebuilds the counter text only when the charge, the tenth of a second of frenzy, the language or the text
    // itself (cleared by others) changed, so calling it every frame stays cheap.
    void WriteCharge(int charge, bool fever, float left)
    {
        int state = fever ? 1000 + Mathf.CeilToInt(left * 10) : charge;
        if (state == counterState && counterVersion == ForgeLocalization.Version && streakText.text == counterShown) return;
        counterState = state; counterVersion = ForgeLocalization.Version;
        streakText.color = fever || charge >= 10 ? Lit : Color.white;
        streakText.text = counterShown = fever
            ? string.Format(CultureInfo.InvariantCulture, ForgeLocalization.T("anvil.fever_left", "Frenzy {0:0.0}s"), (state - 1000) / 10f)
            : charge >= 10 ? ForgeLocalization.T("anvil.charge_full", "Frenzy on the next strike!")
            : string.Format(CultureInfo.InvariantCulture, ForgeLocalization.T("anvil.charge", "Frenzy {0}/10"), charge);
    }
}
