/*
 * Ingredient whose info and counts come from CropInfo and whose icon name is IconCrop followed by
 * the id, for example IconCrop4.
 */
using UnityEngine;

public class Crop : Ingredient
{
    protected override ItemInfo GetInfo()
    {
        return GetInfo("CropInfo");
    }

    public override int GetCount()
    {
        return GetCount("CropInfo");
    }

    protected override string GetIconName()
    {
        return "IconCrop" + id;
    }

    public Crop(int id, int stackCount) : base(id, stackCount)
    {

    }

    public Crop(int id) : base(id, 1)
    {

    }
}
