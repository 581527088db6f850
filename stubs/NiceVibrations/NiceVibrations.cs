// Stand-in for Lofelt Nice Vibrations (plain: no haptic device, nothing plays).
namespace Lofelt.NiceVibrations
{
    public static partial class HapticPatterns
    {
        public enum PresetType { SoftImpact, LightImpact, MediumImpact, HeavyImpact }
        public static void PlayPreset(PresetType presetType) { }
        public static void PlayConstant(float amplitude, float frequency, float duration) { }
    }

    public static partial class DeviceCapabilities
    {
        /// <summary>
        /// Always false in this stub; Nice Vibrations checks the device's haptic support.
        /// </summary>
        public static bool meetsAdvancedRequirements => false;
    }

    public static partial class HapticController
    {
        public static void Stop() { }
    }
}
