using UnityEngine;

// Whether the player has watched the whole opening once; from then on it may be skipped with P.
public static class ForgeTutorialProgress
{
    const string Key = "ForgeTax.OpeningViewed";

    public static bool CanSkip => PlayerPrefs.GetInt(Key, 0) == 1;

    public static void Complete()
    {
        PlayerPrefs.SetInt(Key, 1);
        PlayerPrefs.Save();
    }

    // A restarted run replays the opening from its start because its save is gone; a viewing already
    // recorded belongs to the player, not to the run, so the skip stays available.
    public static void Restart() { }
}
