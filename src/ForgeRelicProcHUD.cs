/*
 * Enqueue turns a proc into a line, adding the money change when there is one, and stamps it with
 * unscaled time; the two lists stay parallel and hold at most six entries. Update drops expired
 * lines from the front, and OnGUI draws the rest right-aligned, starting at 35% of the screen
 * height.
 */
using System.Collections.Generic;
using UnityEngine;

// The on-screen list of relic procs: the newest at the bottom, each fading out a few seconds after it arrived.
public sealed class ForgeRelicProcHUD : MonoBehaviour
{
    const int Shown = 6;
    const float Life = 3f;
    ForgeRoom room;
    readonly List<string> lines = new List<string>();
    readonly List<float> times = new List<float>();
    GUIStyle style;

    public void Initialize(ForgeRoom owner) { room = owner; }

    public void Enqueue(ForgeProc proc)
    {
        string line = ForgeAnvilDisplay.ProcLine(proc);
        if (proc.after != proc.before) line += "   (" + ForgeEnhancementBalance.Money(proc.before) + " → " + ForgeEnhancementBalance.Money(proc.after) + " G)";
        lines.Add(line); times.Add(Time.unscaledTime);
        if (lines.Count > Shown) { lines.RemoveAt(0); times.RemoveAt(0); }
    }

    public void Clear() { lines.Clear(); times.Clear(); }

    void Update()
    {
        // Lines are kept oldest first, so only the front needs checking.
        while (times.Count > 0 && Time.unscaledTime - times[0] > Life) { lines.RemoveAt(0); times.RemoveAt(0); }
    }

    void OnGUI()
    {
        if (lines.Count == 0 || Event.current.type != EventType.Repaint || room == null) return;
        if (style == null || style.font != room.interfaceFont) style = new GUIStyle(GUI.skin.label) { font = room.interfaceFont, fontSize = 20, alignment = TextAnchor.MiddleRight, wordWrap = false };
        for (int i = 0; i < lines.Count; i++)
        {
            float age = Time.unscaledTime - times[i];
            // Fades over the last half second: at age 2.75 the alpha is (3 − 2.75) / 0.5 = 0.5.
            GUI.color = new Color(1f, .85f, .45f, Mathf.Clamp01((Life - age) / .5f));
            GUI.Label(new Rect(Screen.width - 560, Screen.height * .35f + i * 30, 520, 28), lines[i], style);
        }
        GUI.color = Color.white;
    }
}
