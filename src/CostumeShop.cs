/*
 * Costume shop entrance that loads the shared ClothesShop scene and sets the shop type to Costume
 * before the curtain transition starts.
 */
using UnityEngine;

public class CostumeShop : PlayerOnlyEnterable
{
    protected override SaveData.OverworldCharacter shopOwner => SaveData.OverworldCharacter.CostumeShopkeeper;
    protected override string sceneName => "ClothesShop";

    public override void EnterBuilding(DuckAI duckAI)
    {
        ClothesShopManager.SetShopType(ClothesShopManager.ClothesShopType.Costume);
        // When a duck is given, the transition starts from the duck's position, otherwise from the
        // building's.
        if (duckAI)
        {
            Mivoza.CookieTransition.ToScene(sceneName, duckAI.GetTransform().position, Mivoza.CookieTransition.Cookie.Race,
                Mivoza.Transition.Type.curtains);
            return;
        }
        Mivoza.CookieTransition.ToScene(sceneName, transform.position, Mivoza.CookieTransition.Cookie.Race, Mivoza.Transition.Type.curtains);
    }
}
