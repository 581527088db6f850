/*
 * Four fixed impact strengths map onto Nice Vibrations presets, and every call goes through
 * PlayPreset so the saved profile's haptics setting gates all playback.
 */
using UnityEngine;
using Lofelt.NiceVibrations;

public class Haptics : MonoBehaviour
{
    public static void Light() => PlayPreset(HapticPatterns.PresetType.LightImpact);
    public static void Medium() => PlayPreset(HapticPatterns.PresetType.MediumImpact);
    public static void Heavy() => PlayPreset(HapticPatterns.PresetType.HeavyImpact);
    public static void Soft() => PlayPreset(HapticPatterns.PresetType.SoftImpact);

    public static void PlayPreset(HapticPatterns.PresetType presetType)
    {
        // The setting is checked on each call, so changing it takes effect on the very next
        // vibration.
        if (!SaveData.profile.hapticsEnabled) return;
        HapticPatterns.PlayPreset(presetType);
    }
}
