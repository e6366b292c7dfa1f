using System;

// The player's settings, stored by ForgeUserSettings. anonymousLogs: 0 undecided, 1 yes, 2 no.
[Serializable]
public sealed class ForgeSettingsData
{
    public float master = 1, effects = 1, furnace = 1, sensitivity = 1;
    public bool invertY;
    public int frameRate = 60;
    public int anonymousLogs;
    public int width = 1920, height = 1080, mode;
    public bool displayChosen;
}
