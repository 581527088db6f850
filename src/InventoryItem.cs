using System;
using Mivoza;

[Serializable]
public abstract class InventoryItem : ShopItem
{
    /// <summary>
    /// Type hash plus id, so the same id in different item types usually gives a different value.
    /// </summary>
    public int hashCode => GetType().GetHashCode() + id;

    /// <summary>
    /// Material item ids, compared with a material item's id.
    /// </summary>
    public static class ItemType
    {
        public const int Lumber = 0, Flower = 1, Hardwood = 2, Ruby = 3, Sunflower = 4, Gold = 5;
    }

    protected InventoryItem(int id) : base(id)
    {
    }
}
