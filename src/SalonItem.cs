/*
 * Base for salon shop items, with a price that only SetPrice can change.
 */
using Shops;
using UnityEngine;

public abstract class SalonItem : ShopItem
{
    protected Shops.SalonManager.ItemType itemType;
    public int price { get; private set; }

    protected SalonItem(int id) : base(id)
    {
    }

    protected SalonItem() : base(0)
    {
    }

    public void SetPrice(int newPrice)
    {
        price = newPrice;
    }
}
