/// <summary>
/// Abstract shop item that holds a price set through SetPrice and an item type for subclasses; the
/// parameterless constructor passes id 0.
/// </summary>
public abstract class TattooShopItem : ShopItem
{
    public int price { get; private set; }

    protected Shops.TattooShopManager.ItemType itemType;
    protected TattooShopItem(int id) : base(id)
    {
    }

    protected TattooShopItem() : base(0)
    {
    }

    public void SetPrice(int newPrice)
    {
        price = newPrice;
    }
}
