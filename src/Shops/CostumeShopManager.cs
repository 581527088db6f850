/*
 * Supplies the costume parts of the equippable shop: the costume shop's level from building data,
 * a costume for each stock id with a seeded colour, its icon material, and shop state kept on the
 * saved profile.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Mivoza;

namespace Shops {
public class CostumeShopManager : EquippableShopManager<Costume> {
    protected override int GetBuildingUpgradeLevel() {
        return GetComponent<FlockBuildingDataFinder>()
            .FindShopLevel(FlockBuildingDataFinder.Shop.Costume);
    }

    protected override Costume GenerateShopItemFromId(int id) {
        // The same stock seed and id give the same starting colour.
        var costumeRandomizer = new System.Random(SaveData.profile.shopStockRandomSeed + id * 384);
        var paletteSize = MultiColourPalette.GetPaletteSize(ColourPalette.Palette.CostumeColours, id);
        var colourId = costumeRandomizer.Next(0, paletteSize);
        var attempts = paletteSize;
        // Steps through the palette with wraparound, skipping colours already owned for this id:
        // with size 4, a start of 2 and colours 2 and 3 owned, the result is 0. If every colour is
        // owned, the counter ends the loop.
        while (Inventory.GetItems<Costume>(id).ToList().Any(x => x.colourId == colourId)) {
            colourId = (colourId + 1) % paletteSize;
            attempts -= 1;
            if (attempts < 0) {
                break;
            }
        }
        return new Costume(id) {
            colourId = colourId
        };
    }

    protected override void GetIconMaterialFromItem(Costume item, System.Action<Material> then) {
        InventoryUIManager.TryCreateInventoryItemMaterial(item, (Material material) => {
            // Both textures get the same scale and offset so the colour mask stays aligned with
            // the costume art.
            material.SetTextureScale("_Costume", new Vector2(1, 1));
            material.SetTextureOffset("_Costume", new Vector2(0.03f, 0));
            material.SetTextureScale("_CostumeColourMask", new Vector2(1, 1));
            material.SetTextureOffset("_CostumeColourMask", new Vector2(0.03f, 0));

            then(material);
        });
    }

    protected override ShopData<Costume> GetShopData() {
        return SaveData.profile.costumeShopData;
    }

    protected override void SetShopData(ShopData<Costume> newShopData) {
        SaveData.profile.costumeShopData = newShopData;
    }
}
}
