// The calendar's date arithmetic (its other part is in ForgeReworkModels.cs): round 1 is FirstDay, one day
// per round, so the 21-day contract ends on May 5.
public sealed partial class ForgeRoundCalendar
{
    public static System.DateTime DateForRound(int round)=>FirstDay.AddDays(round-1);
}
