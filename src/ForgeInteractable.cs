using UnityEngine;

// A station the player can aim at and use with E; the room acts on its kind.
public sealed class ForgeInteractable : MonoBehaviour
{
    public enum Kind { Anvil, Furnace, Window, Bell, Reroll, SwordDeposit, Ledger, Vent, Relic }
    public Kind kind;
}
