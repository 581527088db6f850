/*
 * An Ingredient whose info and count are looked up under "SeedInfo" and whose icon name is
 * "IconCropSeed" followed by the id.
 */
using UnityEngine;
using Mivoza;

public class Seed : Ingredient
{
    protected override ItemInfo GetInfo() => GetInfo("SeedInfo");
    public override int GetCount() => GetCount("SeedInfo");
    protected override string GetIconName() => "IconCropSeed" + id;

    public Seed(int id, int stackCount) : base(id, stackCount) { }
    public Seed(int id) : base(id, 1) { }
}
