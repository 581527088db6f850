/// <summary>
/// Special item ids named in code.
/// </summary>
public static class SpecialItemID
{
    public const int SunflowerCrowns = 11;
}
