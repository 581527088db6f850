/*
 * Minigame entrance whose trigger and key object follow save flags. The trigger works only after
 * the hot air balloon is unlocked and while item 21 isn't held, and the key object shows until the
 * balloon unlocks. Start wires hover highlighting and a click menu unless item 21 is already held.
 * Update then keeps the trigger and key in line.
 */
using System.Collections.Generic;
using UnityEngine;
using Mivoza;

public class CrystalBalloonMinigameEntrance : MinigameEntrance
{
    public GameObject key;
    public Rigidbody rb;
    public List<DrawHighlight> highlighters;
    Collider enterTrigger;
    bool collectedKey;
    bool hovered;
    protected void Start()
    {
        enterTrigger = GetComponent<Collider>();
        collectedKey = Inventory.ContainsItem(new SpecialItem(21));
        enterTrigger.enabled = SaveData.profile.hasUnlockedHotAirBalloon && !collectedKey;
        key.SetActive(!SaveData.profile.hasUnlockedHotAirBalloon);
        // With item 21 held at start, no mouse handlers are registered, so the entrance can't be
        // hovered or clicked in this scene.
        if (collectedKey) return;

        MouseEvents.OnMouseEnter(rb, () =>
        {
            if (SaveData.HasCollectedCrystalDesertKey(SaveData.Profile.CrystalDesertKeyType.HotAirBalloon) || Overworld.OverworldNpcManager.instance.dialogueInProgress) return;
            hovered = true;
            highlighters.ForEach(h => h.WhiteHighlight());
        }, LayerExtensions.GetLayerMask("NPC"));
        MouseEvents.OnMouseExit(rb, () =>
        {
            hovered = false;
            highlighters.ForEach(h => h.RemoveWhiteHighlight());
        }, LayerExtensions.GetLayerMask("NPC"));
        MouseEvents.OnMouseUpAsAButton(rb, () =>
        {
            if (SaveData.HasCollectedCrystalDesertKey(SaveData.Profile.CrystalDesertKeyType.HotAirBalloon) || Overworld.OverworldNpcManager.instance.dialogueInProgress) return;
            ContextMenu.Show(transform.position + popupLocalPosition, minigameLocationDisplayName, (enterButtonLabel, Enter));
        }, LayerExtensions.GetLayerMask("NPC"));
    }
    protected override void Update()
    {
        base.Update();
        // collectedKey is only set in Start, so the branch taken here stays fixed for the scene.
        if (collectedKey)
        {
            enterTrigger.enabled = false;
            key.SetActive(false);
        }
        else
        {
            // This only switches the trigger on, so a balloon unlock during the scene enables
            // entry.
            if (!enterTrigger.enabled && SaveData.profile.hasUnlockedHotAirBalloon) enterTrigger.enabled = true;
        }
    }
}
