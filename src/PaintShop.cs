/*
 * Player-only shop, owned by the dye shopkeeper, that loads the "DyeShop" scene.
 */
using UnityEngine;

public class PaintShop : PlayerOnlyEnterable
{
    protected override SaveData.OverworldCharacter shopOwner => SaveData.OverworldCharacter.DyeShopkeeper;

    protected override string sceneName => "DyeShop";
}
