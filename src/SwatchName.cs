/// <summary>
/// The colour grading swatches ColourController can blend to.
/// </summary>
public enum SwatchName
{
    Default,
    SpringMeadowsSunset,
    TestNight
}
