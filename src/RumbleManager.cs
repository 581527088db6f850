/*
 * Plays haptic rumbles through Custom. It zeroes the amplitude when rumble is off, or when the
 * device lacks advanced capabilities and the amplitude is below 0.1. It ignores any request not
 * stronger than the one playing and clears that level after the duration. The presets pair three
 * amplitudes with three durations in seconds.
 */
using Lofelt.NiceVibrations;
using Mivoza;

public static class RumbleManager
{
	public static float quiet = 0.05f;
	public static float regularVolume = 0.3f;
	public static float loud = 0.7f;

	public static float fast = 0.2f;
	public static float regularSpeed = 0.5f;
	public static float slow = 1;

   	static Co.Routine rumbleCoroutine;
    static float currentRumbleAmplitude = 0;

    public static void Custom(float amplitude, float duration)
    {
		UnityEngine.Debug.Log("rumbling: "+SaveData.settings.rumble);

		if (!DeviceCapabilities.meetsAdvancedRequirements)
		{
			if (amplitude < 0.1f)
			{
				amplitude = 0;
			}
		}

		if (!SaveData.settings.rumble)
		{
			amplitude = 0;
		}
		

		//if we're rumbling too much already, don't do this rumble
		if (currentRumbleAmplitude >= amplitude)
		{
			return;
		}

		currentRumbleAmplitude = amplitude;

		HapticController.Stop();
		HapticPatterns.PlayConstant(amplitude, 1, duration);

		// Example: during Loud at 0.7, a Buzz at 0.3 is dropped until this unscaled timer resets
		// the level 0.1 s after Loud ends.
		rumbleCoroutine?.Stop();
		rumbleCoroutine = Co.Wait(duration + 0.1f).Then(() =>
		{
			currentRumbleAmplitude = 0;
		}).Unscaled();
    }


	public static void QuietBuzz()
    {
		Custom(quiet, 0.05f);
	}

    public static void Buzz()
    {
		Custom(regularVolume, 0.05f);
	}

    public static void LoudBuzz()
    {
	    Custom(loud, 0.05f);
    }


	public static void QuietFast()
    {
		Custom(quiet, fast);
	}

	public static void Quiet()
	{
		Custom(quiet, regularSpeed);
	}
	public static void QuietSlow()
    {
		Custom(quiet, slow);
	}

	public static void Fast()
    {
		Custom(regularVolume, fast);
	}

	public static void Regular()
	{
		Custom(regularVolume, regularSpeed);
	}

	public static void Slow()
	{
		Custom(regularVolume, slow);
	}

	public static void LoudFast()
    {
		Custom(loud, fast);
	}

	public static void Loud()
	{
		Custom(loud, regularSpeed);
	}

	public static void LoudSlow()
	{
		Custom(loud, slow);
	}
}
