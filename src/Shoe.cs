/*
 * Equippable shoe item whose textures are split by shoe and by view. The front and back views each
 * use two shoes (front and back), while forward, backward and an extended backward view use a
 * single shoe, each with a mask. Every working getter checks for a negative id and then passes
 * onComplete either to GraphicsCache.GetClearTexture or to the matching shoe lookup. The two
 * obsolete whole-view getters only log, and colour comes from the ShoeColours palette.
 */
using System;
using UnityEngine;

[Serializable]
public class Shoe : EquippableItem
{
    protected override ItemInfo GetInfo() => GetInfo("ShoeInfo");

    public override int GetCount() => GetCount("ShoeInfo");
    

    protected override string GetIconName() => "IconShoe" + id;

    public Shoe(int id) : base(id)
    {
    }

    /// <summary>
    /// Id -1 sends every non-obsolete getter to the clear texture.
    /// </summary>
    public Shoe() : base(-1)
    {
    }

    /// <summary>
    /// Only writes a log line; onComplete is never called, so anything waiting on it gets no
    /// texture. The per-shoe getters below cover the front view.
    /// </summary>
    [Obsolete]
    public void GetFrontTexture(Action<Texture2D> onComplete)
    {
        Debug.Log("Don't use this method!");
    }

    [Obsolete]
    public void GetBackTexture(Action<Texture2D> onComplete)
    {
        Debug.Log("Don't use this method!");
    }

    /// <summary>
    /// The front view fetches two shoes separately: this one and GetBackShoeFrontTexture, each with
    /// its own mask getter. With id 2 this calls GetFrontShoeFront(2, onComplete).
    /// </summary>
    public void GetFrontShoeFrontTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetFrontShoeFront(id, onComplete);
        }
    }

    public void GetBackShoeFrontTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetBackShoeFront(id, onComplete);
        }
    }

    public void GetFrontShoeFrontMaskTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetFrontShoeFrontMask(id, onComplete);
        }
    }

    public void GetBackShoeFrontMaskTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetBackShoeFrontMask(id, onComplete);
        }
    }

    public void GetFrontShoeBackTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetFrontShoeBack(id, onComplete);
        }
    }

    public void GetBackShoeBackTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetBackShoeBack(id, onComplete);
        }
    }

    public void GetFrontShoeBackMaskTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetFrontShoeBackMask(id, onComplete);
        }
    }

    public void GetBackShoeBackMaskTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetBackShoeBackMask(id, onComplete);
        }
    }

    /// <summary>
    /// The forward and backward views use one shoe texture plus a mask instead of a front and back
    /// pair.
    /// </summary>
    public void GetShoeForwardTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetShoeForward(id, onComplete);
        }
    }

    public void GetShoeForwardMaskTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetShoeForwardMask(id, onComplete);
        }
    }

    public void GetShoeBackwardTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetShoeBackward(id, onComplete);
        }
    }

    public void GetShoeBackwardMaskTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetShoeBackwardMask(id, onComplete);
        }
    }

    /// <summary>
    /// An extended backward texture and mask exist beside the plain backward pair; like the rest,
    /// both fall back to the clear texture for a negative id.
    /// </summary>
    public void GetShoeBackwardExtendedTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetShoeBackwardExtended(id, onComplete);
        }
    }

    public void GetShoeBackwardExtendedMaskTexture(Action<Texture2D> onComplete)
    {
        if (id < 0)
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetShoeBackwardExtendedMask(id, onComplete);
        }
    }

    /// <summary>
    /// Looks up the colour in ShoeColours using id and colourId.
    /// </summary>
    protected override Color GetColour()
    {
        return MultiColourPalette.GetColour(ColourPalette.Palette.ShoeColours, id, colourId);
    }
}
