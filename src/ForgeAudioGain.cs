using UnityEngine;

// Scales this source's output by the furnace or the effects volume setting.
public sealed class ForgeAudioGain : MonoBehaviour
{
    public bool furnace;

    /// <summary>
    /// Runs on Unity's audio thread for every buffer. Skipping unity gain avoids a needless pass
    /// over the samples.
    /// </summary>
    void OnAudioFilterRead(float[] data, int channels)
    {
        float gain = furnace ? ForgeUserSettings.FurnaceGain : ForgeUserSettings.EffectsGain;
        if (gain != 1f)
            for (int index = 0; index < data.Length; index++) data[index] *= gain;
    }
}
