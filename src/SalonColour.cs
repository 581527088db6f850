/*
 * Salon entry for a colour choice. It has empty info and an empty icon name, and it reports the
 * size of the BodyColours palette as its count.
 */
using System;
using UnityEngine;
using Shops;

public class SalonColour : SalonItem
{
    public SalonManager.ItemType type;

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

    public SalonColour(int id) : base(id)
    {
        type = SalonManager.ItemType.Colour;
    }

    public void GetFrontTexture(Action<Texture2D> onComplete)
    {
        GraphicsCache.GetEye(id, onComplete);
    }

    public void GetBackTexture(Action<Texture2D> onComplete)
    {
        // No back texture exists for this entry, so onComplete is invoked right away with null.
        onComplete.Invoke(null);
    }
}
