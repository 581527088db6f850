/*
 * An inventory item that records the id of the duck equipping it, where -1 means unequipped, and
 * gets its colour and stats from subclasses.
 */
using UnityEngine;

public abstract class EquippableItem : InventoryItem
{
    public bool isEquipped => equippedDuckId > -1;
    public Color colour => GetColour();
    public ItemStats stats => GetInfo().stats;
    
    internal int equippedDuckId = -1;

    public EquippableItem(int id) : base(id)
    {
    }

    protected abstract Color GetColour();

    public int colourId = 0;
}
