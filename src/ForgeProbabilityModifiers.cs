using UnityEngine;

// An optional asset handed to the balance's fixed table; it carries no values of its own.
public sealed class ForgeProbabilityModifiers : ScriptableObject { }
