// The odds of one blow: five per-mille weights indexed by ForgeOutcome, summing to 1000.
public sealed class ForgeChances
{
    readonly int[] perMille = new int[5];

    public ForgeChances(int[] perMille) { System.Array.Copy(perMille, this.perMille, 5); }

    // A roll of 0..999 walks the cumulative weights: below w0 is Break, below w0+w1 Damage, and so on.
    public ForgeOutcome Roll(int roll)
    {
        int sum = 0, last = 0;
        for (int i = 0; i < 5; i++)
        {
            if (perMille[i] <= 0) continue;
            sum += perMille[i]; last = i;
            if (roll < sum) return (ForgeOutcome)i;
        }
        return (ForgeOutcome)last;
    }
}
