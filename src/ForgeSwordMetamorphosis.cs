/*
 * Plays a short dissolve when a sword's model is replaced. CaptureOld clones the outgoing model's
 * visible meshes into fixed silhouettes. Reveal then clones the incoming model, hides its real
 * renderers and starts the clock. LateUpdate poses both sets each frame, fading the old shells out
 * and the new ones in. The run ends when Duration passes or the sword is gone, broken or showing
 * its rainbow; Clear then re-enables everything hidden and destroys every clone. CaptureOld must
 * come before Reveal.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>Temporary presentation-only dissolve between old and new sword models.
/// It clones visible meshes; the gameplay root and pick shape are never swapped.</summary>
[DefaultExecutionOrder(200)]
public sealed class ForgeSwordMetamorphosis : MonoBehaviour
{
	/// <summary>
	/// Length of the transition in seconds; the flash fade in Pose ends at 0.28 + 0.34 = 0.62,
	/// exactly here.
	/// </summary>
	public const float Duration = 0.62f;

	private ForgeSword sword;
	private float began;
	private Shader shader;
	private readonly List<Shell> oldShapes = new List<Shell>();
	private readonly List<Shell> newShapes = new List<Shell>();
	private readonly List<Renderer> hidden = new List<Renderer>();
	private readonly List<Renderer> arrivingEffects = new List<Renderer>();

	public bool Playing { get; private set; }

	public void CaptureOld(GameObject model)
	{
		// Any transition still running is discarded first, and the renderers it had hidden are
		// restored.
		Clear();
		sword = GetComponent<ForgeSword>();
		shader = Resources.Load<Shader>("Forge/SwordMetamorphosis");
		// With no shader or model, oldShapes stays empty and Reveal later returns early, so the
		// swap shows without a transition.
		if (shader && model) Capture(model, oldShapes, false);
	}

	public void Reveal(GameObject model)
	{
		if (!shader || oldShapes.Count == 0) return;
		Capture(model, newShapes, true);
		// Join/evolution effects read differently after the model swap, so hold
		// them until the crossfade is complete and reveal them exactly once.
		foreach (Renderer r in model.GetComponentsInChildren<Renderer>())
			if (!(r is MeshRenderer) && r.enabled) { arrivingEffects.Add(r); r.enabled = false; }
		began = Time.time;
		Playing = true;
		// Posing at age zero applies full old visibility, no new visibility, the full 4.5 flash
		// and hidden effects before the first frame renders.
		Pose(0f);
	}

	private void Capture(GameObject model, List<Shell> destination, bool follow)
	{
		foreach (MeshRenderer source in model.GetComponentsInChildren<MeshRenderer>())
		{
			MeshFilter filter = source.GetComponent<MeshFilter>();
			// Disabled renderers, renderers without a mesh and objects whose name starts with
			// Outline get no shell.
			if (!source.enabled || !filter || !filter.sharedMesh || source.name.StartsWith("Outline")) continue;
			GameObject shape = new GameObject(follow ? "Forming steel" : "Previous steel silhouette");
			shape.layer = source.gameObject.layer;
			// Shells are children of this root, so old silhouettes are placed once and keep moving
			// with the sword after their source model is gone.
			shape.transform.SetParent(transform, false);
			shape.AddComponent<MeshFilter>().sharedMesh = filter.sharedMesh;
			MeshRenderer copy = shape.AddComponent<MeshRenderer>();
			copy.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
			Material[] sourceMaterials = source.sharedMaterials;
			Material[] transition = new Material[sourceMaterials.Length];
			MaterialPropertyBlock props = new MaterialPropertyBlock();
			source.GetPropertyBlock(props);
			// One transition material remains per source material, so metal,
			// crystal and rune materials keep their own properties.
			for (int i = 0; i < sourceMaterials.Length; i++)
			{
				Material m = new Material(shader);
				transition[i] = m;
				Material s = sourceMaterials[i];
				foreach (string color in new[] { "_BaseColor", "_EmissionColor" })
					if (s.HasProperty(color)) m.SetColor(color, props.HasColor(color) ? props.GetColor(color) : s.GetColor(color));
				foreach (string value in new[] { "_Metallic", "_Smoothness" })
					if (s.HasProperty(value)) m.SetFloat(value, s.GetFloat(value));
				if (s.HasProperty("_BaseMap")) m.SetTexture("_BaseMap", s.GetTexture("_BaseMap"));
			}
			copy.sharedMaterials = transition;
			Shell shell = new Shell { shape = shape.transform, source = source.transform, renderer = copy, materials = transition };
			Follow(shell);
			destination.Add(shell);
			// Only incoming renderers are hidden and recorded, so Clear can re-enable them;
			// outgoing sources are left untouched.
			if (follow) { hidden.Add(source); source.enabled = false; }
		}
	}

	private void Follow(Shell shell)
	{
		if (!shell.source) return;
		shell.shape.SetPositionAndRotation(shell.source.position, shell.source.rotation);
		Vector3 sourceScale = shell.source.lossyScale, rootScale = transform.lossyScale;
		// Local scale is the source's world scale divided per axis by this root's, which gives the
		// child shell the same world scale. For example, source (2,2,2) under root (0.5,0.5,0.5)
		// gives local (4,4,4).
		shell.shape.localScale = new Vector3(sourceScale.x / rootScale.x, sourceScale.y / rootScale.y, sourceScale.z / rootScale.z);
	}

	private void LateUpdate()
	{
		if (!Playing) return;
		// A forced sell may destroy the sword between visual frames even when
		// its broken flag has not been observed first.
		if (!sword || sword.broken || sword.Evolution.RainbowVisible) { Clear(); return; }
		float age = Time.time - began;
		if (age >= Duration) { Clear(); return; }
		Pose(age);
	}

	private void Pose(float age)
	{
		// Erase goes from 1 to 0 over 0–0.34 s, and appear goes from 0 to 1 over 0.16–0.48 s.
		// Flash holds 4.5 until 0.28 s, then falls to 0 by 0.62 s. For example, erase is 0.5 at
		// age 0.17.
		float erase = 1f - Mathf.SmoothStep(0f, 1f, age / 0.34f);
		float appear = Mathf.SmoothStep(0f, 1f, (age - 0.16f) / 0.32f);
		float flash = 4.5f * (1f - Mathf.SmoothStep(0f, 1f, (age - 0.28f) / 0.34f));
		foreach (Shell s in oldShapes) Set(s, erase, flash);
		// New shells re-follow their sources every frame; old shells are never re-followed.
		foreach (Shell s in newShapes) { Follow(s); Set(s, appear, flash); }
		foreach (Renderer r in arrivingEffects)
			if (r) r.enabled = age >= 0.38f;
	}

	private static void Set(Shell shell, float reveal, float glow)
	{
		foreach (Material m in shell.materials) { m.SetFloat("_Reveal", reveal); m.SetFloat("_Glow", glow); }
	}

	private void Clear()
	{
		foreach (Renderer r in hidden) if (r) r.enabled = true;
		hidden.Clear();
		foreach (Renderer r in arrivingEffects) if (r) r.enabled = true;
		arrivingEffects.Clear();
		foreach (Shell s in oldShapes) Dispose(s);
		foreach (Shell s in newShapes) Dispose(s);
		oldShapes.Clear();
		newShapes.Clear();
		Playing = false;
	}

	private static void Dispose(Shell shell)
	{
		// Deactivating first hides the shell at once, because Destroy only takes effect at the end
		// of the frame.
		if (shell.shape) { shell.shape.gameObject.SetActive(false); Destroy(shell.shape.gameObject); }
		// These materials were created per shell with new Material, so they are destroyed along
		// with it.
		foreach (Material m in shell.materials) if (m) Destroy(m);
	}

	private void OnDisable() { Clear(); }

	private sealed class Shell
	{
		public Transform shape, source;
		public Renderer renderer;
		public Material[] materials;
	}
}
