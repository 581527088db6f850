/*
 * Hat shop on the equippable shop base: its level comes from the flock building data, each
 * generated hat gets a random colour from its palette, icons are made as inventory materials, and
 * the stock is read from and written to the save profile.
 */
using System;

namespace Shops
{
    public class HatShopManager : EquippableShopManager<Hat>
    {
        protected override int GetBuildingUpgradeLevel()
        {
            return GetComponent<FlockBuildingDataFinder>().FindShopLevel(FlockBuildingDataFinder.Shop.Hats);
        }

        protected override Hat GenerateShopItemFromId(int id)
        {
            // The integer Random.Range excludes its upper bound, so colourId runs from 0 to
            // palette size minus 1.
            return new Hat(id) { colourId = UnityEngine.Random.Range(0, MultiColourPalette.GetPaletteSize(ColourPalette.Palette.HatColours, id)) };
        }

        protected override void GetIconMaterialFromItem(Hat item, Action<UnityEngine.Material> then)
        {
            InventoryUIManager.TryCreateInventoryItemMaterial(item, then);
        }

        protected override ShopData<Hat> GetShopData()
        {
            return SaveData.profile.hatShopData;
        }

        protected override void SetShopData(ShopData<Hat> newShopData)
        {
            SaveData.profile.hatShopData = newShopData;
        }
    }
}
