/// <summary>
/// The currency ids the jelly coin machine pays out as CurrencyItems: coins 0, crystal feathers 1,
/// jelly coins 2 (see CurrencyItem.Coins/CrystalFeathers/JellyCoins).
/// </summary>
public static class CurrencyType
{
    public const int DuckDollars = 0;
    public const int UpgradePoints = 1;
    public const int ArcadeCoins = 2;
}
