/*
 * Equippable costume item that maps its id to body and wing textures, their masks, an icon name
 * and a palette colour. No texture getter returns a value. Each passes onComplete to one
 * GraphicsCache call, chosen by view (front, back, forward or backward) and by layer (body or
 * wing, plain or mask). Every getter first checks for a negative id and in that case asks for the
 * clear texture instead, so an empty costume slot still answers the same callback.
 */
using System;
using UnityEngine;

[Serializable]
public class Costume : EquippableItem
{
    /// <summary>
    /// Public fields carried on the item beside id; no code in this class reads them.
    /// </summary>
    public int customTextureId = 0;
    public Color customTextureColour;

    protected override ItemInfo GetInfo() => GetInfo("CostumeInfo");

    public override int GetCount() => GetCount("CostumeInfo");

    protected override string GetIconName() => "IconCostume" + id;

    /// <summary>
    /// Compares id against one fixed value only; the texture getters ignore this flag and go by id
    /// alone.
    /// </summary>
    public bool isCustom => id == 33;

    public Costume(int id) : base(id)
    {
    }

    /// <summary>
    /// Id -1 makes every texture getter below answer with GraphicsCache.GetClearTexture instead of
    /// a costume lookup.
    /// </summary>
    public Costume() : base(-1)
    {
    }

    /// <summary>
    /// A negative id goes to the clear texture, so GraphicsCache is never asked for a costume at a
    /// negative id; for id 4 the call becomes GetCostumeBodyFront(4, onComplete). The fifteen
    /// getters that follow keep the same guard.
    /// </summary>
    public void GetFrontTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetCostumeBodyFront(id, onComplete);
        }
    }

    public void GetBackTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetCostumeBodyBack(id, onComplete);
        }
    }

    public void GetForwardTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetCostumeBodyForward(id, onComplete);
        }
    }

    public void GetBackwardTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetCostumeBodyBackward(id, onComplete);
        }
    }

    public void GetWingFrontTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetCostumeWingFront(id, onComplete);
        }
    }

    public void GetWingBackTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetCostumeWingBack(id, onComplete);
        }
    }

    public void GetWingForwardTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetCostumeWingForward(id, onComplete);
        }
    }

    public void GetWingBackwardTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetCostumeWingBackward(id, onComplete);
        }
    }

    /// <summary>
    /// The mask getters mirror the eight texture getters view for view, giving each body or wing
    /// image its mask under the same negative-id rule.
    /// </summary>
    public void GetFrontTextureMask(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetCostumeBodyFrontMask(id, onComplete);
        }
    }

    public void GetBackTextureMask(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetCostumeBodyBackMask(id, onComplete);
        }
    }

    public void GetForwardTextureMask(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetCostumeBodyForwardMask(id, onComplete);
        }
    }

    public void GetBackwardTextureMask(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetCostumeBodyBackwardMask(id, onComplete);
        }
    }

    public void GetWingFrontTextureMask(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetCostumeWingFrontMask(id, onComplete);
        }
    }

    public void GetWingBackTextureMask(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetCostumeWingBackMask(id, onComplete);
        }
    }

    public void GetWingForwardTextureMask(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetCostumeWingForwardMask(id, onComplete);
        }
    }

    public void GetWingBackwardTextureMask(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetCostumeWingBackwardMask(id, onComplete);
        }
    }

    /// <summary>
    /// Looks up the tint in the CostumeColours palette, passing the item id together with colourId.
    /// </summary>
    protected override Color GetColour()
    {
        return MultiColourPalette.GetColour(ColourPalette.Palette.CostumeColours, id, colourId);
    }
}
