/*
 * Salon eye item tagged ItemType.Eyes. GraphicsCache supplies its front and forward textures by
 * id, and it has no back texture.
 */
using System;
using UnityEngine;
using Shops;

public class Eye : SalonItem
{
    protected override ItemInfo GetInfo() => GetInfo("EyeInfo");

    public override int GetCount() => GetCount("EyeInfo");
    
    protected override string GetIconName()
    {
        return "IconEye" + id;
    }
    
    public Eye(int id) : base(id)
    {
        itemType = SalonManager.ItemType.Eyes;
    }

    public void GetFrontTexture(Action<Texture2D> onComplete)
    {
        GraphicsCache.GetEye(id, onComplete);
    }

    public void GetForwardsTexture(Action<Texture2D> onComplete)
    {
        GraphicsCache.GetEyeForwards(id, onComplete);
    }

    public void GetBackTexture(Action<Texture2D> onComplete)
    {
        // Eyes have no back view, so onComplete is invoked at once with null; callers must accept
        // a null texture.
        onComplete.Invoke(null);
    }
}
