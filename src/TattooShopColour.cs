/*
 * Tattoo shop colour entry that holds a Color value. Like SalonColour, it has empty info and an
 * empty icon name, and it reports the BodyColours palette size as its count.
 */
using UnityEngine;
using Shops;

public class TattooShopColour : TattooShopItem
{
    public TattooShopManager.ItemType type;
    public Color colour;

    protected override ItemInfo GetInfo()
    {
        return new ItemInfo();
    }

    public override int GetCount()
    {
        return ColourPalette.GetPaletteSize(ColourPalette.Palette.BodyColours);
    }

    protected override string GetIconName()
    {
        return "";
    }

    public TattooShopColour(Color colour)
    {
        type = TattooShopManager.ItemType.Colour;
        this.colour = colour;
    }
}
