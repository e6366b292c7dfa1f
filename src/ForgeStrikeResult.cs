using System.Collections.Generic;

// What one blow produced, as the presentation and telemetry receive it.
public sealed class ForgeStrikeResult
{
    public readonly ForgeOutcome outcome;
    // True only when the sword really broke (a ward, guard or phoenix keeps it whole).
    public readonly bool destroyed;
    // A copy of the sword's procs: the next strike clears the sword's own list.
    public readonly List<ForgeProc> procs;

    public ForgeStrikeResult(ForgeSword sword, ForgeOutcome outcome, int gradeBefore, double valueBefore,
        ForgeChances chances, string enhancement)
    {
        this.outcome = outcome;
        destroyed = sword.broken;
        procs = new List<ForgeProc>(sword.effects.procs);
    }
}
