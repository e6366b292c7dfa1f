using UnityEngine;

/// <summary>
/// The sword's shown model and its codex id. The plain blade (id 1) is the prefab's own steel; every
/// later look is a model from the evolution set, swapped in with the metamorphosis dissolve.
/// </summary>
public sealed class ForgeSwordEvolution : MonoBehaviour
{
	/// <summary>
	/// First name of each visual parent's pair (iron 2-3, beast 4-5, mana 6-7) and of each family line
	/// (parent * 2 + branch: fortress 8, holy 13, saw 18, dragon 23, rune 28, split 33).
	/// </summary>
	private static readonly int[] parentForms = { 2, 4, 6 };
	private static readonly int[] lineForms = { 8, 13, 18, 23, 28, 33 };

	private ForgeSword sword;
	private ForgeSwordMetamorphosis metamorphosis;
	private ForgeSwordVisual visual;
	private ForgeSwordEvolutionSet set;
	private Material rainbowSteel;
	private Renderer[] parts = new Renderer[0];
	private Material[][] originals = new Material[0][];
	private int shownId = -1;
	private bool started, rainbow;

	public GameObject Current { get; private set; }
	public bool Active => Current != null;
	/// <summary>The fever rainbow on the evolved model; on the plain blade, ForgeSwordVisual's own.</summary>
	public bool RainbowVisible => Active ? rainbow : visual != null && visual.RainbowVisible;

	/// <summary>
	/// Eleven looks, one per two grades: the old sword (1), two base forms (38, 39), the parent's
	/// pair, the line's first form, its intermediate form (40 + line) and the line's last four.
	/// </summary>
	public static int ResolveId(int grade, int visualParent, int visualBranch)
	{
		int stage = Mathf.Clamp(grade / 2, 0, 10);
		int parent = Mathf.Clamp(visualParent, 0, 2);
		int line = parent * 2 + Mathf.Clamp(visualBranch, 0, 1);
		if (stage == 0) return 1;
		if (stage <= 2) return 37 + stage;
		if (stage <= 4) return parentForms[parent] + stage - 3;
		if (stage == 5) return lineForms[line];
		if (stage == 6) return 40 + line;
		return lineForms[line] + stage - 6;
	}

	private void Awake()
	{
		sword = GetComponent<ForgeSword>();
		metamorphosis = GetComponent<ForgeSwordMetamorphosis>();
		visual = GetComponent<ForgeSwordVisual>();
		set = Resources.Load<ForgeSwordEvolutionSet>("Forge/SwordEvolution");
		Shader shader = Resources.Load<Shader>("Forge/FeverRainbow");
		if (shader != null) rainbowSteel = new Material(shader);
	}

	// Swaps made before the sword's first frame (a new, bought or loaded sword) show at once.
	private void Start() { started = true; }

	private void Update()
	{
		// Strikes change the grade without a call, so the look follows it here.
		if (!sword.broken) SyncAppearance();
	}

	public void SyncAppearance()
	{
		int id = Id();
		if (id == shownId) return;
		GameObject prefab = Prefab(id);
		GameObject old = Current ? Current : sword.steel.gameObject.activeSelf ? sword.steel.gameObject : null;
		bool dissolve = started && metamorphosis && prefab && old;
		if (dissolve) metamorphosis.CaptureOld(old);
		Show(id, prefab);
		if (dissolve) metamorphosis.Reveal(Current);
	}

	/// <summary>Shows the current look again after the sword's state was replaced (twin, rewind, scrap).</summary>
	public void RebuildAfterUndo()
	{
		// Capturing nothing ends a running dissolve and gives back the renderers it hid.
		if (metamorphosis) metamorphosis.CaptureOld(null);
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true)) r.enabled = true;
		int id = Id();
		Show(id, Prefab(id));
	}

	/// <summary>The codex id of the look, after raising highestVisualGrade to the grade shown.</summary>
	private int Id()
	{
		if (!sword.broken) sword.highestVisualGrade = Mathf.Max(sword.highestVisualGrade, sword.grade);
		return ForgeCodex.Id(sword);
	}

	private GameObject Prefab(int id)
	{
		if (set == null) return null;
		GameObject[] models = sword.funerary ? set.funeraryPrefabs : sword.seafood ? set.seafoodPrefabs
			: sword.worldTree ? set.worldTreePrefabs : set.swordPrefabs;
		int index = sword.funerary ? id - 3000 : sword.seafood ? id - 200 : sword.worldTree ? id - 100 : id;
		return models != null && index >= 0 && index < models.Length ? models[index] : null;
	}

	private void Show(int id, GameObject prefab)
	{
		RestoreMaterials();
		// Destroy waits for the frame's end, so the old model is hidden first.
		if (Current) { Current.SetActive(false); Destroy(Current); }
		Current = prefab ? Instantiate(prefab, transform) : null;
		sword.steel.gameObject.SetActive(!Current);
		parts = Current ? Current.GetComponentsInChildren<Renderer>(true) : new Renderer[0];
		originals = new Material[parts.Length][];
		for (int i = 0; i < parts.Length; i++) originals[i] = parts[i].sharedMaterials;
		shownId = id;
	}

	private void LateUpdate()
	{
		bool show = false;
		if (Active && rainbowSteel && !sword.broken)
		{
			float age = ForgeReworkRules.FeverAge(sword.effects, Time.time);
			float hot = ForgeReworkRules.FeverVisible(sword.effects, Time.time) ? ForgeReworkRules.FeverEnvelope(age) : 0f;
			show = hot > 0f;
			if (show)
			{
				rainbowSteel.SetFloat("_FeverTime", age);
				rainbowSteel.SetFloat("_Power", 0.85f + hot * 0.5f);
				if (!rainbow) foreach (Renderer r in parts) if (r) r.sharedMaterial = rainbowSteel;
			}
		}
		if (!show) RestoreMaterials();
		rainbow = show;
	}

	private void RestoreMaterials()
	{
		if (!rainbow) return;
		for (int i = 0; i < parts.Length; i++) if (parts[i]) parts[i].sharedMaterials = originals[i];
		rainbow = false;
	}

	private void OnDisable() { RestoreMaterials(); }

	private void OnDestroy() { if (rainbowSteel) Destroy(rainbowSteel); }
}
