/*
 * Debug helper that fills the inventory with a fixed set of seeds, fish, materials, clothes,
 * crops, meals, ability items, special items and currency, and adds randomly styled ducks to the
 * save profile. Each helper writes directly into Inventory.AddItem or SaveData.profile.flockDucks,
 * so the results land in the shared inventory and profile.
 */
using UnityEngine;

public class DebugDuckInventoryCreation : MonoBehaviour
{
    /// <summary>
    /// The inspector slider keeps the duck count between 1 and 20.
    /// </summary>
    [Range(1,20)]
    public int duckCount;
    
    
    void Awake()
    {
    }

    //inventory seeds
    private void CreateSeeds()
    {
        // Adds seed ids 0 to 4, each built with 20 as its second argument.
        Inventory.AddItem(new Seed(0, 20));
        Inventory.AddItem(new Seed(1, 20));
        Inventory.AddItem(new Seed(2, 20));
        Inventory.AddItem(new Seed(3, 20));
        Inventory.AddItem(new Seed(4, 20));
    }

    // filling inventory
    private void CreateInventoryItems()
    {
        //Fish
        Inventory.AddItem(new Fish(0, 5));
        Inventory.AddItem(new Fish(1, 5));
        Inventory.AddItem(new Fish(2, 5));
        Inventory.AddItem(new Fish(3, 5));
        
        //Materials
        Inventory.AddItem(new MaterialItem(0, 5));
        Inventory.AddItem(new MaterialItem(1, 5));
        Inventory.AddItem(new MaterialItem(2, 5));
        Inventory.AddItem(new MaterialItem(3, 1));
        
        // Clothes
        Inventory.AddItem(new Hat(0));

        //Crops
        Inventory.AddItem(new Crop(0, 5));
        Inventory.AddItem(new Crop(1, 5));
        
        // Meals
        Inventory.AddItem(new Meal(1));
        Inventory.AddItem(new Meal(0));
        
        // Items for using magic
        Inventory.AddItem(new AbilityItem(0, 1));
        Inventory.AddItem(new AbilityItem(1, 1));
        Inventory.AddItem(new AbilityItem(2, 1));
        Inventory.AddItem(new AbilityItem(3, 1));
        
        //Special Items
        Inventory.AddItem(new SpecialItem(0));
        Inventory.AddItem(new SpecialItem(1));
        Inventory.AddItem(new SpecialItem(2));
        Inventory.AddItem(new SpecialItem(3));
        Inventory.AddItem(new SpecialItem(4));
        Inventory.AddItem(new SpecialItem(5));
        Inventory.AddItem(new SpecialItem(6));
        Inventory.AddItem(new SpecialItem(7));
        Inventory.AddItem(new SpecialItem(8));
        Inventory.AddItem(new SpecialItem(9));
        Inventory.AddItem(new SpecialItem(10));
        Inventory.AddItem(new SpecialItem(11));
        Inventory.AddItem(new SpecialItem(12));
        Inventory.AddItem(new SpecialItem(13));
        Inventory.AddItem(new SpecialItem(14));
        Inventory.AddItem(new SpecialItem(15));
        Inventory.AddItem(new SpecialItem(16));
        Inventory.AddItem(new SpecialItem(17));
        Inventory.AddItem(new SpecialItem(18));
        
        //Currency
        Inventory.AddItem(new CurrencyItem(0, 103));
        Inventory.AddItem(new CurrencyItem(1, 103));
    }

    /// <summary>
    /// Each duck gets id i and the name Duck_i, so an amount of 3 gives Duck_0, Duck_1 and Duck_2.
    /// </summary>
    private void CreateRandomDucks(int amount)
    {
        for (int i = 0; i < amount; i++)
        {
            SaveData.profile.flockDucks.Add(new Duck
            {
                id = i, appearance = Duck.Appearance.RandomAppearance(), name = $"Duck_{i}"
            });
            // Indexing by i assumes flockDucks was empty before the loop. Otherwise this resets an
            // earlier duck's attributes, not those of the duck just added.
            SaveData.profile.flockDucks[i].attributes.ResetAttributes();
        }
        // Duck 0 gets level 10 swimming and running. With amount 0 and an empty list, this index
        // throws.
        SaveData.profile.flockDucks[0].stats.swimming.level = 10;
        SaveData.profile.flockDucks[0].stats.running.level = 10;
    }
}
