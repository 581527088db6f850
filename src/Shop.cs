/*
 * Each read of items rebuilds the list, creating one T for every id below the count that a T with
 * id 0 reports; a count of 3 gives ids 0, 1 and 2.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Shop<T> where T : ShopItem, new()
{
    public List<T> items => GetItems();
    List<T> GetItems()
    {
        List<T> items = new List<T>();
        for (int i = 0; i < new T() { id = 0 }.GetCount(); i++)
        {
            items.Add(new T() { id = i });
        }
        return items;
    }
}
