/*
 * An animal inventory item. Its info and count are looked up under the "AnimalItemInfo" key, and
 * its icon is named "IconAnimal" plus its id. Both constructors build a stack of one.
 * FromOverworldCharacter turns a shopkeeper, trainer or other listed character into the matching
 * animal id, from 0 to 11.
 */
using System;
using UnityEngine;

[Serializable]
public class AnimalItem : StackableItem
{
    protected override ItemInfo GetInfo ()
    {
        return GetInfo("AnimalItemInfo");
    }

    public override int GetCount ()
    {
        return GetCount("AnimalItemInfo");
    }

    protected override string GetIconName ()
    {
        // For example, id 3 gives the icon name "IconAnimal3".
        return "IconAnimal" + id;
    }

    public AnimalItem (int id) : base(id, 1) { }
    /// <summary>
    /// The stackCount argument is ignored and the base receives 1.
    /// </summary>
    public AnimalItem (int id, int stackCount) : base(id, 1) { } // make sure this constructor is used for animals despite the serialization constructors. Because we need to make sure they have a valid regular constructor for FromOverworldCharacter.

    public static AnimalItem FromOverworldCharacter (SaveData.OverworldCharacter character)
    {
        // Characters not listed return null, so callers have to handle a null item.
        return character switch {
            SaveData.OverworldCharacter.CostumeShopkeeper => new AnimalItem(0),
            SaveData.OverworldCharacter.SalonShopkeeper => new AnimalItem(1),
            SaveData.OverworldCharacter.FoodShopkeeper => new AnimalItem(2),
            SaveData.OverworldCharacter.TattooShopkeeper => new AnimalItem(3),
            SaveData.OverworldCharacter.ShoeShopkeeper => new AnimalItem(4),
            SaveData.OverworldCharacter.JellyCoinDuck => new AnimalItem(5),
            SaveData.OverworldCharacter.SchoolHeadmaster => new AnimalItem(6),
            SaveData.OverworldCharacter.DyeShopkeeper => new AnimalItem(7),
            SaveData.OverworldCharacter.ClimbingTrainer => new AnimalItem(8),
            SaveData.OverworldCharacter.JumpingTrainer => new AnimalItem(9),
            SaveData.OverworldCharacter.BalancingTrainer => new AnimalItem(10),
            SaveData.OverworldCharacter.HatShopkeeper => new AnimalItem(11),
            _ => null
        };
    }

}
