/*
 * An ingredient whose info and counts are looked up under "FishInfo" and whose icon name is
 * "IconFish" plus its id, so id 3 gives IconFish3. The one-argument constructor makes a stack of
 * one.
 */
using Sirenix.OdinInspector;
using UnityEngine;

public class Fish : Ingredient
{
    protected override ItemInfo GetInfo()
    {
        return GetInfo("FishInfo");
    }

    public override int GetCount()
    {
        return GetCount("FishInfo");
    }

    protected override string GetIconName()
    {
        return $"IconFish{id}";
    }

    public Fish(int id, int stackCount) : base(id, stackCount)
    {
    }

    public Fish(int id) : base(id, 1)
    {
    }
}
