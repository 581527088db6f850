/*
 * Shoe version of the equippable shop. The tier unlock level comes from the Shoes entry of a
 * FlockBuildingDataFinder on the same GameObject. Each generated shoe gets a random colour from
 * its palette. Icon materials have their foot textures zoomed horizontally, and the stock is kept
 * in the profile's shoeShopData.
 */
using UnityEngine;
using System;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;
using Mivoza;

namespace Shops
{
    public class ShoeShopManager : EquippableShopManager<Shoe>
    {
        
        protected override int GetBuildingUpgradeLevel()
        {
            return GetComponent<FlockBuildingDataFinder>().FindShopLevel(FlockBuildingDataFinder.Shop.Shoes);
        }

        protected override Shoe GenerateShopItemFromId(int id)
        {
            // Random.Range with ints excludes the maximum, so a palette of 4 colours gives a
            // colourId from 0 to 3.
            return new Shoe(id) { colourId = UnityEngine.Random.Range(0, MultiColourPalette.GetPaletteSize(ColourPalette.Palette.ShoeColours, id)) };
        }

        protected override void GetIconMaterialFromItem(Shoe item, Action<Material> then)
        {
            InventoryUIManager.TryCreateInventoryItemMaterial(item, newMaterial =>
            {
                // Scale 0.8 with offset 0.1 samples the middle 80% of the texture width (0.1 to
                // 0.9), centred because 0.1 is half of the 0.2 removed. The same pair is set on
                // every foot layer and mask so they stay aligned.
                newMaterial.SetTextureScale("_FrontFoot", new Vector2(0.8f, 1f));
                newMaterial.SetTextureOffset("_FrontFoot", new Vector2(0.1f, 0f));

                newMaterial.SetTextureScale("_FrontFootColourMask", new Vector2(0.8f, 1f));
                newMaterial.SetTextureOffset("_FrontFootColourMask", new Vector2(0.1f, 0f));

                newMaterial.SetTextureScale("_BackFoot", new Vector2(0.8f, 1f));
                newMaterial.SetTextureOffset("_BackFoot", new Vector2(0.1f, 0f));

                newMaterial.SetTextureScale("_BackFootColourMask", new Vector2(0.8f, 1f));
                newMaterial.SetTextureOffset("_BackFootColourMask", new Vector2(0.1f, 0f));

                newMaterial.SetTextureScale("_MannequinFeet", new Vector2(0.8f, 1f));
                newMaterial.SetTextureOffset("_MannequinFeet", new Vector2(0.1f, 0f));

                then(newMaterial);
            });
        }

        protected override ShopData<Shoe> GetShopData()
        {
            // The base shopData property reads and writes through these two methods, so this
            // profile field holds the saved stock.
            return SaveData.profile.shoeShopData;
        }

        protected override void SetShopData(ShopData<Shoe> newShopData)
        {
            SaveData.profile.shoeShopData = newShopData;
        }
    }
}
