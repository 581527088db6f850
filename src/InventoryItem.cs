using System;
using Mivoza;

[Serializable]
public abstract class InventoryItem : ShopItem
{
    /// <summary>
    /// Type hash plus id, so the same id in different item types usually gives a different value.
    /// </summary>
    public int hashCode => GetType().GetHashCode() + id;
    protected InventoryItem(int id) : base(id)
    {
    }
}
