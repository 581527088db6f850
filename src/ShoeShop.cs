/*
 * Shoe shop entrance that reuses the shared clothes shop scene. It sets the shoe shop type before
 * the transition, which starts at the entering duck or, with no duck, at the building.
 */
using UnityEngine;
using Mivoza;

public class ShoeShop : PlayerOnlyEnterable
{
    protected override SaveData.OverworldCharacter shopOwner => SaveData.OverworldCharacter.ShoeShopkeeper;
    
    protected override string sceneName => "ClothesShop";
    
    public override void EnterBuilding(DuckAI duckAI)
    {
        ClothesShopManager.SetShopType(ClothesShopManager.ClothesShopType.Shoe);
        if(duckAI)
            CookieTransition.ToScene(sceneName, duckAI.GetTransform().position);
        else
            CookieTransition.ToScene(sceneName, transform.position);
    }
}
