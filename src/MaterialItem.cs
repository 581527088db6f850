/*
 * Defines stackable material items whose info and owned count are looked up through the base class
 * under the "MaterialItemInfo" key. MaterialType names six ItemType ids.
 */
using UnityEngine;

[System.Serializable]
public class MaterialItem : StackableItem
{
    public static class MaterialType
    {
        public const int Lumber = ItemType.Lumber, Flower = ItemType.Flower, Hardwood = ItemType.Hardwood,
            Gold = ItemType.Gold, Sunflower = ItemType.Sunflower, Ruby = ItemType.Ruby;
    }

    protected override ItemInfo GetInfo()
    {
        return GetInfo("MaterialItemInfo");
    }

    public override int GetCount()
    {
        return GetCount("MaterialItemInfo");
    }

    protected override string GetIconName()
    {
        // The icon name is the prefix followed by the numeric id, for example id 3 gives
        // "IconMaterial3".
        return "IconMaterial" + id.ToString();
    }

    public MaterialItem(int id, int stackCount) 
        : base(id, stackCount)
    {
    }

    public MaterialItem(int id) : base(id, 1)
    {
    }
}
