/*
 * Player-only tattoo shop entrance naming its shopkeeper and the TattooShop scene.
 */
using UnityEngine;
using Mivoza;

public class TattoShop : PlayerOnlyEnterable
{
    protected override SaveData.OverworldCharacter shopOwner => SaveData.OverworldCharacter.TattooShopkeeper;
    
    protected override string sceneName => "TattooShop";
}
