// The odds of one blow: five per-mille weights indexed by ForgeOutcome, summing to 1000.
public sealed class ForgeChances
{
    readonly int[] perMille;

    public ForgeChances(int[] perMille) { this.perMille = perMille; }

    // A roll of 0..999 walks the cumulative weights: below w0 is Break, below w0+w1 Damage, and so on.
    public ForgeOutcome Roll(int roll)
    {
        int sum = 0;
        for (int i = 0; i < 4; i++) if (roll < (sum += perMille[i])) return (ForgeOutcome)i;
        return ForgeOutcome.GreatSuccess;
    }
}
