using System.Collections.Generic;
using UnityEngine;

/// <summary>A forged sword: the state the saves keep, where it lies, its glow and its pickup colliders.</summary>
public sealed class ForgeSword : MonoBehaviour
{
	/// <summary>Saved as an int: the order is save data.</summary>
	public enum Place { Floor, Tribute, Held, Heating, Anvil, Rack, Destroyed }

	public int serial, grade, strikes, resultStreak, visualParent, visualBranch, highestVisualGrade;
	public double value;
	public bool worldTree, seafood, funerary, heated, broken, debugSpawned;
	public ForgeOutcome lastOutcome;
	public ForgeElement element;
	public ForgeSwordEffects effects = new ForgeSwordEffects();
	public Rigidbody body;
	public Renderer steel;

	private ForgeAudio audio;
	private ForgeSwordEvolution evolution;
	private Collider[] pickup = new Collider[0];
	private MaterialPropertyBlock glowBlock;
	private GameObject glowModel;
	private float glow, lastSpeed;
	private bool angryImpact;

	public Place place { get; private set; }
	public ForgeSwordEvolution Evolution => evolution ? evolution : evolution = GetComponent<ForgeSwordEvolution>();
	public IEnumerable<Collider> PickupColliders => pickup;
	/// <summary>A heated blade glows fully; a cold one keeps the glow of its furnace soak.</summary>
	public float ForgeHeat => heated ? 1f : glow;

	public string DisplayName => NameOf(ForgeCodex.Id(this));

	/// <summary>The name of a look's codex id; the special families (100 and up) fall back to their codex entry.</summary>
	public static string NameOf(int id) => ForgeLocalization.T("sword." + id + ".name",
		id >= 100 ? System.Array.Find(ForgeCodex.Entries, e => e.id == id)?.name : ForgeSwordNames.ForId(id));

	public string DisplayLabel => DisplayName + "  +" + grade + "  ·  " + ForgeEnhancementBalance.Money(value) + " G";

	private void Awake()
	{
		// Prepare adds the hidden scrap trigger, then refreshes the pickup colliders itself.
		ForgeScrapVisual scrap = GetComponent<ForgeScrapVisual>();
		if (scrap) scrap.Prepare();
	}

	public void Initialize(int serial, ForgeAudio audio, ForgeEnhancementBalance balance, int visualParent = 0,
		int visualBranch = 0, bool worldTree = false, bool seafood = false, bool funerary = false)
	{
		this.serial = serial;
		this.audio = audio;
		this.visualParent = visualParent;
		this.visualBranch = visualBranch;
		this.worldTree = worldTree;
		this.seafood = seafood;
		this.funerary = funerary;
		effects = new ForgeSwordEffects();
		value = ForgeEconomy.Value(this, balance);
	}

	/// <summary>
	/// A socket parents the sword (world pose kept; callers set the pose). Only the floor leaves it a
	/// free body; held, heating and destroyed swords take no part in collisions, and a destroyed one
	/// is hidden.
	/// </summary>
	public void SetPlace(Place place, Transform socket)
	{
		this.place = place;
		if (socket) transform.SetParent(socket, true);
		else if (place == Place.Floor) transform.SetParent(null, true);
		body.isKinematic = place != Place.Floor;
		bool solid = place != Place.Held && place != Place.Heating && place != Place.Destroyed;
		foreach (Collider c in pickup) c.enabled = solid;
		if (place == Place.Destroyed) foreach (Renderer r in GetComponentsInChildren<Renderer>()) r.enabled = false;
		if (place != Place.Floor) angryImpact = false;
	}

	/// <summary>Includes inactive children: the scrap trigger is inactive until the sword breaks.</summary>
	public void RefreshPickupColliders() { pickup = GetComponentsInChildren<Collider>(true); }

	public void IgnorePlayerCollision()
	{
		CharacterController player = FindFirstObjectByType<CharacterController>();
		foreach (Collider c in GetComponentsInChildren<Collider>()) Physics.IgnoreCollision(c, player);
	}

	/// <summary>The next hard landing of a sword thrown from the hatch rings out.</summary>
	public void ArmAngryDeliveryImpact()
	{
		angryImpact = true;
		lastSpeed = body.linearVelocity.magnitude;
	}

	private void Update()
	{
		if (!angryImpact) return;
		float speed = body.linearVelocity.magnitude;
		// A sudden loss of speed is the throw meeting the floor or a wall.
		if (lastSpeed - speed > 2f)
		{
			angryImpact = false;
			audio.PlayCue(ForgeAudio.Cue.SwordSet, transform.position);
		}
		lastSpeed = speed;
	}

	/// <summary>Heat glow 0..1 as emission on the blade and on the shown model.</summary>
	public void SetGlow(float amount)
	{
		amount = Mathf.Clamp01(amount);
		GameObject model = Evolution.Current;
		if (amount == glow && model == glowModel) return;
		glow = amount;
		glowModel = model;
		if (glowBlock == null) glowBlock = new MaterialPropertyBlock();
		glowBlock.SetColor("_EmissionColor", new Color(1f, 0.32f, 0.06f) * (amount * 2.5f));
		Glow(steel);
		if (model) foreach (Renderer r in model.GetComponentsInChildren<Renderer>(true)) Glow(r);
	}

	private void Glow(Renderer r) { r.SetPropertyBlock(glow > 0f ? glowBlock : null); }
}
