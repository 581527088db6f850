using Mivoza;

/// <summary>
/// Switches the colour grading between the named swatches: SetSwatch at once, ChangeSwatchSmooth
/// as a blend over duration seconds. Nothing is drawn here, so neither keeps a swatch.
/// </summary>
public static class ColourController
{
    public static void SetSwatch(SwatchName swatch)
    {
    }

    public static Co.Routine ChangeSwatchSmooth(SwatchName swatch, float duration)
    {
        return Co.Wait(duration);
    }
}
