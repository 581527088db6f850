/// <summary>
/// The currency ids MallardTasks names for its CurrencyItem rewards (see CurrencyItem.CrystalFeathers).
/// </summary>
public static class Currency
{
    public static class Type
    {
        public const int FeatherCrystals = 1;
    }
}
