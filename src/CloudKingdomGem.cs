/*
 * Special item that takes item id 22 and the golden sprite once three or more cloud elevators are
 * unlocked; OnCollect sets the storm-cloud key flag that HideIf returns.
 */
using UnityEngine;

public class CloudKingdomGem : OverworldSpecialItem
{
    public Sprite goldenGemSprite;

    protected override void Awake()
    {
        if (SaveData.profile.cloudElevatorsUnlocked.Count >= 3)
        {
            itemId = 22;
            GetComponent<SpriteRenderer>().sprite = goldenGemSprite;
        }
        // The swap above runs first, so the base Awake sees the updated itemId and sprite.
        base.Awake();
    }

    protected override bool HideIf() => SaveData.profile.collectedStormCloudKey;
    protected override void OnCollect() => SaveData.profile.collectedStormCloudKey = true;
}
