// The frame-rate caps the display settings step through.
public static class ForgeFramePacing
{
    public static readonly int[] Limits = { 30, 60, 90, 120, 144, 240 };

    // The cap nearest to a stored value; a tie goes to the lower cap.
    public static int Normalize(int frameRate)
    {
        int best = Limits[0];
        foreach (int limit in Limits) if (System.Math.Abs(limit - frameRate) < System.Math.Abs(best - frameRate)) best = limit;
        return best;
    }
}
