/*
 * Draws a ticket board of five outcome rows with 32 slots each. It compares the campaign's common
 * deck with the deck for the unbroken sword on the anvil. Refresh runs every frame and returns
 * early unless a count, the language version, the seal or grudge values, or the sword's presence
 * changed. Each row shows plain tickets up to the largest of baseline, common and current, crosses
 * for removed tickets and additions for extra ones.
 */
using System.Globalization;
using UnityEngine;

/// <summary>Board-only ticket presentation: never a culture or persistence authority.</summary>
public sealed class ForgeTicketPaper : MonoBehaviour
{
	public ForgeRoom room;
	public TextMesh[] totals;
	public TextMesh summary, weight;
	public GameObject[] tickets, crosses, additions;
	private readonly double[] current = new double[5];
	private readonly double[] common = new double[5];
	/// <summary>
	/// Seeded with -1 so the first Refresh sees a difference for any non-negative count.
	/// </summary>
	private readonly double[] previous = { -1, -1, -1, -1, -1 };
	private readonly double[] previousCommon = { -1, -1, -1, -1, -1 };
	private bool previousSword;
	private Renderer[][] crossInk;
	private Renderer[] additionInk;
	// Same RGB as the physical pen; kept purposefully dim rather than taken
	// directly from an icon asset.
	public static readonly Color SwordInk = new Color(0.18f, 0.012f, 0.38f, 1f);
	private Color[] totalColors;
	private MaterialPropertyBlock purple;
	private TextMesh heading;
	private TextMesh legend;
	private TextMesh currentSword;
	public TextMesh CurrentSwordLabel => currentSword;
	// Break, Damage, Hold, Success, Great success; Seal and Grudge are not here.
	private static readonly int[] Baseline = { 9, 2, 5, 12, 2 };
	private int previousLanguage = -1, previousSeal = -1, previousGrudge = -1;

	private void Update()
	{
		if (room) Refresh(room.Campaign);
	}

	private void PrepareInk()
	{
		// Runs once; later calls return as soon as the cross renderers are cached.
		if (crossInk != null) return;
		purple = new MaterialPropertyBlock();
		Color ink = SwordInk;
		purple.SetColor("_BaseColor", ink);
		purple.SetColor("_Color", ink);
		crossInk = new Renderer[crosses.Length][];
		additionInk = new Renderer[additions.Length];
		for (int i = 0; i < crosses.Length; i++) crossInk[i] = crosses[i].GetComponentsInChildren<Renderer>(true);
		for (int i = 0; i < additions.Length; i++)
			additionInk[i] = additions[i].transform.Find("Green wash")?.GetComponent<Renderer>();
		totalColors = new Color[totals.Length];
		// The original colors are kept so totals that match the common deck go back to them.
		for (int i = 0; i < totals.Length; i++) totalColors[i] = totals[i].color;
		heading = transform.Find("추 첨 표")?.GetComponent<TextMesh>();
		legend = transform.Find("× 지움    + 추가")?.GetComponent<TextMesh>();
		// The sword label is only created when the heading exists, so ShowContext does nothing
		// without a heading.
		if (heading)
		{
			GameObject marker = new GameObject("Current sword marker");
			marker.transform.SetParent(transform, false);
			currentSword = marker.AddComponent<TextMesh>();
			currentSword.anchor = TextAnchor.MiddleLeft;
			currentSword.fontSize = heading.fontSize;
			currentSword.fontStyle = FontStyle.Bold;
			currentSword.color = ink;
		}
	}

	private void ShowContext(bool hasSword)
	{
		if (!currentSword) return;
		currentSword.gameObject.SetActive(hasSword);
		if (!hasSword) return;
		currentSword.font = heading.font;
		currentSword.GetComponent<Renderer>().sharedMaterial = heading.GetComponent<Renderer>().sharedMaterial;
		currentSword.text = ForgeLocalization.T("ticket.current_sword");
		currentSword.characterSize = 0.0064f;
		// The label starts 0.025 to the right of the heading's scaled right edge.
		float x = heading.transform.localPosition.x + heading.GetComponent<Renderer>().localBounds.max.x * heading.transform.localScale.x + 0.025f;
		currentSword.transform.localPosition = new Vector3(x, heading.transform.localPosition.y, heading.transform.localPosition.z);
		float limit = (legend ? legend.transform.localPosition.x : 0.5f) - x - 0.025f;
		float width = currentSword.GetComponent<Renderer>().localBounds.size.x;
		// A label that is too wide shrinks in proportion. For example, with a limit of 0.2 and a
		// width of 0.4, the character size halves from 0.0064 to 0.0032. The limit is floored at
		// 0.04.
		if (width > limit && width > 0f) currentSword.characterSize *= Mathf.Max(0.04f, limit) / width;
	}

	public void Refresh(ForgeCampaign run)
	{
		PrepareInk();
		ForgeEconomy.FillDeck(run, common);
		ForgeSword sword = room ? room.OnAnvil : null;
		if (sword)
		{
			// A broken sword, or one not lying on the anvil, is dropped here, so FillTicketDeck
			// receives null and the board treats the sword as absent.
			if (sword.broken || sword.place != ForgeSword.Place.Anvil) sword = null;
		}
		ForgeEconomy.FillTicketDeck(sword, run, sword && ForgeReworkRules.Fever(sword.effects, Time.time), current);
		bool hasSword = sword;
		// The grudge count is forced to zero while the grudge rank is zero, so no paper line is
		// added then.
		int seal = run.Rank("seal"), grudge = run.Rank("grudge") > 0 ? run.grudgeTickets : 0;
		bool changed = previousLanguage != ForgeLocalization.Version || seal != previousSeal || grudge != previousGrudge || hasSword != previousSword;
		// The loop condition stops comparing as soon as one difference is found.
		for (int k = 0; k < 5 && !changed; k++) changed |= current[k] != previous[k] || common[k] != previousCommon[k];
		if (!changed)
			return;
		previousLanguage = ForgeLocalization.Version;
		previousSeal = seal;
		previousGrudge = grudge;
		previousSword = hasSword;
		ShowContext(hasSword);
		double total = 0;
		for (int i = 0; i < 5; i++)
		{
			previous[i] = current[i];
			previousCommon[i] = common[i];
			double v = current[i], permanent = common[i];
			total += v;
			totals[i].text = v.ToString("0", CultureInfo.InvariantCulture);
			// A total is drawn in purple only when the present sword makes it differ from the
			// common deck.
			totals[i].color = hasSword && v != permanent ? SwordInk : totalColors[i];
			for (int j = 0; j < 32; j++)
			{
				// The tickets, crosses and additions arrays are flat, with 32 entries per row; row
				// i starts at i * 32.
				int t = i * 32 + j;
				// For example, Success with baseline 12, common 12 and current 14 shows tickets in
				// slots 0–13, no crosses, and additions in slots 12–13. Break with baseline 9,
				// common 9 and current 6 crosses slots 6–8.
				tickets[t].SetActive(j < System.Math.Max(Baseline[i], System.Math.Max(permanent, v)));
				crosses[t].SetActive(j >= v && j < System.Math.Max(Baseline[i], permanent));
				additions[t].SetActive(j < v && (j >= Baseline[i] || j >= permanent));
				// Only tickets changed by the present sword are sword-drawn purple.
				foreach (Renderer r in crossInk[t]) r.SetPropertyBlock(hasSword && j >= v && j < permanent ? purple : null);
				if (additionInk[t]) additionInk[t].SetPropertyBlock(hasSword && j >= permanent && j < v ? purple : null);
			}
		}
		summary.text = ForgeLocalization.F("template.ticket_total", total.ToString("0", CultureInfo.InvariantCulture));
		// A positive seal rank shows a localized label followed by 0.9, and the grudge text is
		// appended after a separator.
		weight.text = seal > 0 ? ForgeLocalization.T("ui.8becf7224b") + "0.9" : "";
		if (grudge > 0)
			weight.text += (weight.text.Length > 0 ? "  ·  " : "") + ForgeLocalization.F("template.ticket_paper", grudge);
	}
}
