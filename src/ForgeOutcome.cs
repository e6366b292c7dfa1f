// The result of one hammer blow. The order is the deck order: outcomes and deck indices convert both ways.
public enum ForgeOutcome { Break, Damage, Hold, Success, GreatSuccess }
