/*
 * Player-only shop, owned by the salon shopkeeper, that loads the "Salon" scene.
 */
using UnityEngine;

public class SalonShop : PlayerOnlyEnterable
{
    protected override SaveData.OverworldCharacter shopOwner => SaveData.OverworldCharacter.SalonShopkeeper;

    protected override string sceneName => "Salon";
}
