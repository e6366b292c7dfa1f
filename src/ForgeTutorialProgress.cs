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

    // A restarted run watches the opening through again before it may be skipped.
    public static void Restart()
    {
        PlayerPrefs.SetInt(Key, 0);
        PlayerPrefs.Save();
    }
}
