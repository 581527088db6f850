/*
 * Player-only shop that switches the clothes shop to hat mode and then loads the "ClothesShop"
 * scene with a curtain transition. The transition is centred on the entering duck or, when no duck
 * is given, on the building.
 */
using UnityEngine;
using Mivoza;

public class HatShop : PlayerOnlyEnterable
{
    protected override SaveData.OverworldCharacter shopOwner => SaveData.OverworldCharacter.HatShopkeeper;

    protected override string sceneName => "ClothesShop";

    public override void EnterBuilding(DuckAI duckAI)
    {
        // The shop type is set before the scene transition is started.
        ClothesShopManager.SetShopType(ClothesShopManager.ClothesShopType.Hat);

        if (duckAI)
        {
            CookieTransition.ToScene(sceneName, duckAI.GetTransform().position, CookieTransition.Cookie.Race,
                Transition.Type.curtains);
        }
        else
        {
            CookieTransition.ToScene(sceneName, transform.position, CookieTransition.Cookie.Race, Transition.Type.curtains);
        }
    }
}
