using Mivoza;

/// <summary>
/// Switches the colour grading between the named swatches: SetSwatch at once, ChangeSwatchSmooth
/// as a blend from the swatch shown now.
/// </summary>
public static class ColourController
{
    public static SwatchName previousSwatch { get; private set; }
    public static SwatchName currentSwatch { get; private set; }

    /// <summary>
    /// How far the grading has blended from previousSwatch to currentSwatch (1 = all currentSwatch).
    /// </summary>
    public static float blend { get; private set; } = 1;

    public static void SetSwatch(SwatchName swatch)
    {
        previousSwatch = currentSwatch = swatch;
        blend = 1;
    }

    public static Co.Routine ChangeSwatchSmooth(SwatchName swatch, float duration)
    {
        previousSwatch = currentSwatch;
        currentSwatch = swatch;
        blend = 0;
        return Co.Animate(duration, f => blend = f);
    }
}
