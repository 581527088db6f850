/*
 * Base for inventory items held as a count; the constructor sets stackCount, replacing the default
 * of 1.
 */
using UnityEngine.UI;
using Mivoza;

public abstract class StackableItem : InventoryItem
{
    public int stackCount = 1;
    
    protected StackableItem(int id, int stackCount) : base(id) => this.stackCount = stackCount;
}
