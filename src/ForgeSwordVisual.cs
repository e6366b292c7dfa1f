/*
 * Adds decorative cube runes, barbs and crack marks under the sword's steel renderer once, in
 * Start. Each Update then drives their visibility and a shared glow material from the sword's
 * strikes, last outcome, grade, element, heat and fever. LateUpdate swaps the steel to a rainbow
 * material while fever shows. While the sword's evolution is active, both skip their work, and
 * LateUpdate only mirrors the evolution's rainbow flag.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Visible proof that a sword has been worked. Decorative only; no state perturbation.</summary>
public sealed class ForgeSwordVisual : MonoBehaviour
{
	private ForgeSword sword;
	private Transform ornaments;
	private Material glow, dark, normalSteel, rainbowSteel;
	private readonly List<Renderer> runes = new List<Renderer>();
	private readonly List<GameObject> evolutions = new List<GameObject>();
	private GameObject cracks, ward;
	/// <summary>
	/// Starting ten seconds in the past keeps the strike flash near zero until a strike is
	/// recorded.
	/// </summary>
	private float struck = -10f;
	/// <summary>
	/// The -1 start forces the first Update to take a snapshot, which also stamps struck with that
	/// frame's time.
	/// </summary>
	private int previousStrikes = -1;
	private bool cracked;

	public bool RainbowVisible { get; private set; }

	private void Start()
	{
		sword = GetComponent<ForgeSword>();
		if (sword.Evolution && sword.Evolution.Active) return;
		normalSteel = sword.steel.sharedMaterial;
		Shader rainbow = Resources.Load<Shader>("Forge/FeverRainbow");
		if (rainbow != null) rainbowSteel = new Material(rainbow);
		glow = new Material(Shader.Find("Universal Render Pipeline/Lit"));
		glow.EnableKeyword("_EMISSION");
		glow.SetFloat("_Smoothness", 0.3f);
		dark = new Material(glow);
		dark.SetColor("_BaseColor", new Color(0.045f, 0.027f, 0.019f));
		dark.SetColor("_EmissionColor", Color.black);

		// Child of the body to share the visible pick transform. It has no
		// collider, so the head/body/tip raycast hierarchy is untouched.
		ornaments = new GameObject("Tempered blade / runes & growth").transform;
		ornaments.SetParent(sword.steel.transform, false);
		// Complete scaled blade, including the guard, so every symbol remains
		// visible after the round stainless-steel normalization.
		Bounds blade = sword.steel.localBounds;
		GameObject wardPrefab = Resources.Load<GameObject>("Forge/Relics/ward");
		if (wardPrefab != null)
		{
			ward = Object.Instantiate(wardPrefab, ornaments);
			ward.name = "Prepared dragon-scale ward";
			ward.transform.localPosition = new Vector3(blade.min.x + 0.08f, 0f, 0.09f);
			ward.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
			ward.transform.localScale = Vector3.one * 0.65f;
		}
		for (int side = -1; side <= 1; side += 2)
		{
			for (int i = 0; i < 7; i++)
			{
				GameObject rune = Piece("Forged rune", new Vector3(blade.min.x + 0.24f + i * 0.105f, 0f, side * (blade.extents.z + 0.002f)), new Vector3(0.024f, 0.008f, 0.004f), glow);
				rune.transform.localRotation = Quaternion.Euler(0f, 0f, i % 2 == 0 ? 45 : -45);
				// There are seven runes per face, added face by face, so i % 7 is the rune's
				// position along the blade on either face.
				runes.Add(rune.GetComponent<Renderer>());
			}
		}
		for (int i = 0; i < 4; i++)
		{
			for (int side = -1; side <= 1; side += 2)
			{
				GameObject spike = Piece("Evolved steel barb", new Vector3(blade.min.x + 0.18f + i * 0.16f, side * (blade.extents.y * 0.75f), 0f), new Vector3(0.12f, 0.022f, 0.026f), glow);
				spike.transform.localRotation = Quaternion.Euler(0f, 0f, side * (30 + i * 8));
				// Barbs are added position by position, both sides at once, so evolutions[i] sits
				// at position i / 2.
				evolutions.Add(spike);
			}
		}
		cracks = new GameObject("Impact fractures");
		cracks.transform.SetParent(ornaments, false);
		for (int side = -1; side <= 1; side += 2)
		{
			for (int i = 0; i < 4; i++)
			{
				GameObject crack = Piece("Hairline fracture", new Vector3(blade.center.x + i * 0.016f, (i - 1.5f) * 0.022f, side * (blade.extents.z + 0.004f)), new Vector3(0.045f, 0.004f, 0.002f), dark);
				crack.transform.localRotation = Quaternion.Euler(0f, 0f, i % 2 == 0 ? 38 : -38);
				crack.transform.SetParent(cracks.transform, false);
			}
		}
	}

	private GameObject Piece(string n, Vector3 p, Vector3 scale, Material m)
	{
		GameObject g = GameObject.CreatePrimitive(PrimitiveType.Cube);
		g.name = n;
		// The collider is disabled right away because Destroy is deferred to the end of the frame;
		// until then it could still take part in physics queries.
		g.GetComponent<Collider>().enabled = false;
		Destroy(g.GetComponent<Collider>());
		g.transform.SetParent(ornaments, false);
		g.transform.localPosition = p;
		g.transform.localScale = scale;
		g.GetComponent<Renderer>().sharedMaterial = m;
		return g;
	}

	private void Update()
	{
		if (sword == null) return;
		if (sword.Evolution && sword.Evolution.Active) return;
		if (previousStrikes != sword.strikes)
		{
			previousStrikes = sword.strikes;
			struck = Time.time;
			// Damage marks the blade cracked and any success clears it; other outcomes leave the
			// flag as it was.
			if (sword.lastOutcome == ForgeOutcome.Damage) cracked = true;
			else if (sword.lastOutcome == ForgeOutcome.Success || sword.lastOutcome == ForgeOutcome.GreatSuccess) cracked = false;
		}
		if (ward != null) ward.SetActive(sword.effects.wardArmed);

		float age = ForgeReworkRules.FeverAge(sword.effects, Time.time);
		float hot = ForgeReworkRules.FeverVisible(sword.effects, Time.time) ? ForgeReworkRules.FeverEnvelope(age) : 0f;
		bool rainbow = hot > 0f;
		Color signature = ForgeReworkRules.Tint(sword.element);
		// The strike flash decays as e^(-10t), from 7 for a great success or 2 otherwise. For
		// example, it is about 2.6 at 0.1 s after a great success.
		float impact = Mathf.Exp(-(Time.time - struck) * 10f) * (sword.lastOutcome == ForgeOutcome.GreatSuccess ? 7 : 2);
		if (rainbow) signature = ForgeReworkRules.FeverColor(age, 0f);
		glow.SetColor("_BaseColor", Color.Lerp(new Color(0.16f, 0.18f, 0.17f), signature, 0.32f));
		// Emission is zero unless the sword is heated. When heated, it is 0.2 plus the strike
		// flash plus four times the fever envelope.
		glow.SetColor("_EmissionColor", signature * (sword.heated ? 0.2f + impact + hot * 4f : 0f));
		// Rune positions need grade 2, 4, … 14 in turn, the same on both faces. For example, grade
		// 7 lights positions 0–2 (six runes), and fever lights all of them.
		for (int i = 0; i < runes.Count; i++) runes[i].enabled = sword.grade >= 2 + (i % 7) * 2 || rainbow;
		// Grades 3, 6, 10 and 15 each unlock one more barb pair. For example, grade 8 gives tier
		// 2, which shows evolutions 0–3.
		int evolutionTier = sword.grade >= 15 ? 4 : sword.grade >= 10 ? 3 : sword.grade >= 6 ? 2 : sword.grade >= 3 ? 1 : 0;
		for (int i = 0; i < evolutions.Count; i++)
		{
			evolutions[i].SetActive(i / 2 < evolutionTier);
			float protrusion = sword.element == ForgeElement.Earth ? 0.045f : sword.element == ForgeElement.Growth ? 0.035f : 0.022f;
			evolutions[i].transform.localScale = new Vector3(sword.element == ForgeElement.Water ? 0.16f : 0.12f, protrusion, sword.element == ForgeElement.Earth ? 0.042f : 0.018f);
		}
		// Cracks show only after at least one strike, and only while the last recorded outcome
		// left cracked set.
		cracks.SetActive(sword.strikes > 0 && cracked);
	}

	private void LateUpdate()
	{
		if (sword == null || sword.steel == null) return;
		if (sword.Evolution && sword.Evolution.Active) { RainbowVisible = sword.Evolution.RainbowVisible; return; }
		float age = ForgeReworkRules.FeverAge(sword.effects, Time.time);
		float hot = ForgeReworkRules.FeverVisible(sword.effects, Time.time) ? ForgeReworkRules.FeverEnvelope(age) : 0f;
		// Rainbow needs an unbroken sword, a positive fever envelope and a loaded rainbow shader;
		// otherwise the captured steel material is reapplied.
		RainbowVisible = !sword.broken && hot > 0f && rainbowSteel != null;
		if (RainbowVisible)
		{
			rainbowSteel.SetFloat("_FeverTime", age);
			// Power rises from 0.85 by half the fever envelope.
			rainbowSteel.SetFloat("_Power", 0.85f + hot * 0.5f);
			sword.steel.sharedMaterial = rainbowSteel;
		}
		else if (normalSteel != null)
			sword.steel.sharedMaterial = normalSteel;
	}

	private void OnDisable()
	{
		RainbowVisible = false;
		// Reapplying the captured steel material keeps a disabled component from leaving the
		// rainbow material on the blade.
		if (sword != null && normalSteel != null) sword.steel.sharedMaterial = normalSteel;
	}

	private void OnDestroy()
	{
		if (glow != null) Destroy(glow);
		if (dark != null) Destroy(dark);
		// normalSteel is not destroyed because it was read from the steel renderer, not created
		// here.
		if (rainbowSteel != null) Destroy(rainbowSteel);
	}
}
