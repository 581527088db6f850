/*
 * Equippable hat item that supplies an icon name, a palette colour, and front, back, forward and
 * backward textures with matching masks. Every texture getter forwards id and onComplete to one
 * GraphicsCache call and returns nothing, so the texture arrives only through the callback.
 */
using System;
using UnityEngine;

[Serializable]
public class Hat : EquippableItem
{
    protected override ItemInfo GetInfo() => GetInfo("HatInfo");

    public override int GetCount() => GetCount("HatInfo");

    protected override string GetIconName() => "IconHat" + id;

    public Hat(int id) : base(id)
    {
    }

    /// <summary>
    /// Builds a hat with id -1. Unlike Costume and Shoe, the getters below have no negative-id
    /// branch, so -1 goes on to GraphicsCache as is.
    /// </summary>
    public Hat() : base(-1)
    {
    }

    public void GetFrontTexture(Action<Texture2D> onComplete)
    {
        GraphicsCache.GetHatFront(id, onComplete);
    }

    public void GetBackTexture(Action<Texture2D> onComplete)
    {
        GraphicsCache.GetHatBack(id, onComplete);
    }

    public void GetForwardTexture(Action<Texture2D> onComplete)
    {
        GraphicsCache.GetHatForward(id, onComplete);
    }

    public void GetBackwardTexture(Action<Texture2D> onComplete)
    {
        GraphicsCache.GetHatBackward(id, onComplete);
    }

    //Hat mask textures
    public void GetFrontTextureMask(Action<Texture2D> onComplete)
    {
        GraphicsCache.GetHatFrontMask(id, onComplete);
    }

    public void GetBackTextureMask(Action<Texture2D> onComplete)
    {
        GraphicsCache.GetHatBackMask(id, onComplete);
    }

    public void GetForwardTextureMask(Action<Texture2D> onComplete)
    {
        GraphicsCache.GetHatForwardMask(id, onComplete);
    }

    public void GetBackwardTextureMask(Action<Texture2D> onComplete)
    {
        GraphicsCache.GetHatBackwardMask(id, onComplete);
    }

    protected override Color GetColour()
    {
        // Colour comes from the HatColours palette, looked up by id and colourId.
        return MultiColourPalette.GetColour(ColourPalette.Palette.HatColours, id, colourId);
    }
}
