using UnityEngine;

/// <summary>The evolution models of the sword, loaded from Resources "Forge/SwordEvolution".</summary>
public sealed class ForgeSwordEvolutionSet : ScriptableObject
{
	/// <summary>Ordinary models by their ForgeSwordEvolution.ResolveId id (1..45); an empty entry shows the prefab's own blade.</summary>
	public GameObject[] swordPrefabs;
	/// <summary>Eleven models per special family, indexed by grade / 2 clamped to 0..10.</summary>
	public GameObject[] worldTreePrefabs, seafoodPrefabs, funeraryPrefabs;
}
