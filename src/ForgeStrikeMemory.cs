using UnityEngine;

/// <summary>The rewind snapshot: the sword and the campaign values a blow can change, taken before it.</summary>
public sealed class ForgeStrikeMemory
{
	public readonly ForgeSword sword;
	private readonly ForgeSavedSword before;
	/// <summary>The round of the blow; -1 for a memory loaded with its saved run, which is that run's round.</summary>
	private readonly int round;

	public bool Insured { get; }
	public int Grudge { get; }

	public ForgeStrikeMemory(ForgeSword sword, ForgeCampaign campaign)
		: this(sword, ForgeSavedSword.Capture(sword), campaign.insured, campaign.grudgeTickets, campaign.round) { }

	private ForgeStrikeMemory(ForgeSword sword, ForgeSavedSword before, bool insured, int grudge, int round)
	{
		this.sword = sword;
		this.before = before;
		this.round = round;
		Insured = insured;
		Grudge = grudge;
	}

	public static ForgeStrikeMemory Import(ForgeSword sword, ForgeSavedMemory memory) =>
		new ForgeStrikeMemory(sword, memory.before, memory.insured, memory.grudge, -1);

	public ForgeSavedSword ExportBefore() => before;

	/// <summary>Stale once the round has moved on or the sword is no longer the one remembered.</summary>
	public bool CanRestore(ForgeCampaign campaign) =>
		sword && before.serial == sword.serial && (round < 0 || round == campaign.round);

	/// <summary>Puts the sword (a broken one too) and the campaign's insurance and grudge back.</summary>
	public void Restore(ForgeCampaign campaign, float now)
	{
		int shown = sword.highestVisualGrade;
		before.Apply(sword);
		// The fever's remaining time starts again from the restore.
		sword.effects.feverUntil = before.feverRemaining > 0 ? now + before.feverRemaining : 0;
		// A look once shown stays, as after a Damage: the evolution never turns back.
		sword.highestVisualGrade = Mathf.Max(shown, sword.highestVisualGrade);
		campaign.insured = Insured;
		campaign.grudgeTickets = Grudge;
	}
}
