/*
 * Tattoo shop item that decides, for each body region, whether the tattoo has artwork there at
 * all. Four static id lists name the tattoos with front body, back body, wing and head textures.
 * Every getter checks its region's list with a linear Contains, then asks GraphicsCache for either
 * the tattoo texture or the clear texture and passes onComplete along in both cases. The front and
 * forward body views share the front list, back and backward share the back list, and the four
 * wing views and four head views each share one list.
 */
using System;
using UnityEngine;
using Shops;
using System.Linq;

public class Tattoo : TattooShopItem
{
    /// <summary>
    /// An id may appear in several lists. Id 13 is in the front, back and wing lists, so it loads
    /// body and wing textures, while ids 19 to 21 appear only in the head list. Editing these
    /// arrays changes which getters load art for an id.
    /// </summary>
    public static int[] tattoosWithFrontBodies = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18 };
    public static int[] tattoosWithBackBodies = { 3, 4, 5, 6, 7, 8, 9, 11, 12, 13, 14, 16, 17 };
    public static int[] tattoosWithWings = { 13, 14, 16, 22, 23, 24, 25, 26 };
    public static int[] tattoosWithHeads = { 19, 20, 21 };

    protected override ItemInfo GetInfo() => GetInfo("TattooInfo");

    public override int GetCount() => GetCount("TattooInfo");

    protected override string GetIconName() => "IconTattoo" + id;

    public Tattoo(int id) : base(id)
    {
        itemType = TattooShopManager.ItemType.Tattoo;
    }

    /// <summary>
    /// Id 0 is in none of the four lists, so every getter on this default tattoo returns the clear
    /// texture.
    /// </summary>
    public Tattoo() : base(0)
    {
        itemType = TattooShopManager.ItemType.Tattoo;
    }

    //Body tattoo textures
    public void GetFrontBodyTexture(Action<Texture2D> onComplete)
    {
        if (!tattoosWithFrontBodies.Contains(id))
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetTattooFront(id, onComplete);
        }
    }

    /// <summary>
    /// Example: id 10 is in the front list but not the back list, so the front and forward getters
    /// load art while this one and the backward getter give the clear texture.
    /// </summary>
    public void GetBackBodyTexture(Action<Texture2D> onComplete)
    {
        if (!tattoosWithBackBodies.Contains(id))
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetTattooBack(id, onComplete);
        }
    }

    public void GetForwardBodyTexture(Action<Texture2D> onComplete)
    {
        if (!tattoosWithFrontBodies.Contains(id))
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetTattooForward(id, onComplete);
        }
    }

    public void GetBackwardBodyTexture(Action<Texture2D> onComplete)
    {
        if (!tattoosWithBackBodies.Contains(id))
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetTattooBackward(id, onComplete);
        }
    }

    //Wing tattoo textures
    public void GetFrontWingTexture(Action<Texture2D> onComplete)
    {
        // Wing ids 22 to 26 have no body or head entries, so only the wing getters load art for
        // them.
        if (!tattoosWithWings.Contains(id))
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetTattooWingFront(id, onComplete);
        }
    }

    public void GetBackWingTexture(Action<Texture2D> onComplete)
    {
        if (!tattoosWithWings.Contains(id))
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetTattooWingBack(id, onComplete);
        }
    }

    public void GetForwardWingTexture(Action<Texture2D> onComplete)
    {
        if (!tattoosWithWings.Contains(id))
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetTattooWingForward(id, onComplete);
        }
    }

    public void GetBackwardWingTexture(Action<Texture2D> onComplete)
    {
        if (!tattoosWithWings.Contains(id))
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetTattooWingBackward(id, onComplete);
        }
    }

    //Head tattoo textures
    public void GetFrontHeadTexture(Action<Texture2D> onComplete)
    {
        if (!tattoosWithHeads.Contains(id))
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetTattooHeadFront(id, onComplete);
        }
    }

    public void GetBackHeadTexture(Action<Texture2D> onComplete)
    {
        if (!tattoosWithHeads.Contains(id))
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetTattooHeadBack(id, onComplete);
        }
    }

    public void GetForwardHeadTexture(Action<Texture2D> onComplete)
    {
        if (!tattoosWithHeads.Contains(id))
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetTattooHeadForward(id, onComplete);
        }
    }

    public void GetBackwardHeadTexture(Action<Texture2D> onComplete)
    {
        if (!tattoosWithHeads.Contains(id))
        {
            GraphicsCache.GetClearTexture(onComplete);
        }
        else
        {
            GraphicsCache.GetTattooHeadBackward(id, onComplete);
        }
    }
}
