using UnityEngine;

// Applies the stored settings when the scene starts.
public sealed class ForgeSettingsRuntime : MonoBehaviour
{
    void Awake()
    {
        ForgeUserSettings.Apply();
        if (ForgeUserSettings.Data.displayChosen) ForgeUserSettings.ApplyDisplay();
    }
}
