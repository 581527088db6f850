/*
 * Removes this minigame entrance at start if item 19 is held or the Archery desert key is already
 * recorded.
 */
using UnityEngine;

public class CrystalArcheryCaveMinigameEntrance : MinigameEntrance
{
    void Start()
    {
        if (Inventory.ContainsItem(new SpecialItem(19)) || SaveData.HasCollectedCrystalDesertKey(SaveData.Profile.CrystalDesertKeyType.Archery))
        {
            // this area is unlocked
            Destroy(gameObject);
        }
    }
}
