/*
 * Salon hair item tagged ItemType.Hair. Each getter passes id and onComplete to the GraphicsCache
 * call for one view: front, back, forward or backward.
 */
using System;
using UnityEngine;
using Shops;

public class Hair : SalonItem
{
    protected override ItemInfo GetInfo() => GetInfo("HairInfo");

    public override int GetCount() => GetCount("HairInfo");
    
    protected override string GetIconName()
    {
        return "IconHair" + id;
    }
    
    public Hair(int id) : base(id)
    {
        itemType = SalonManager.ItemType.Hair;
    }

    /// <summary>
    /// Unlike Costume, these getters have no negative-id check, so id reaches GraphicsCache
    /// unchanged.
    /// </summary>
    public void GetFrontTexture(Action<Texture2D> onComplete)
    {
        GraphicsCache.GetHairFront(id, onComplete);
    }

    public void GetBackTexture(Action<Texture2D> onComplete)
    {
        GraphicsCache.GetHairBack(id, onComplete);
    }

    public void GetForwardTexture(Action<Texture2D> onComplete)
    {
        GraphicsCache.GetHairForward(id, onComplete);
    }

    public void GetBackwardTexture(Action<Texture2D> onComplete)
    {
        GraphicsCache.GetHairBackward(id, onComplete);
    }
}
