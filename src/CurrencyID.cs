/// <summary>
/// The currency id TheFlockManager names for a CurrencyItem (see CurrencyItem.CrystalFeathers).
/// </summary>
public static class CurrencyID
{
    public const int CrystalFeathers = 1;
}
