/*
 * A signpost for the Quackbeard's Cove treasure hunt. Its icon tracks hunt progress, and ShowSign
 * hides it while any dialogue, popup, menu or context menu is up. It is also hidden until duck 6
 * of the area is defeated and once progress reaches 6. OpenMap queues the riddle or map that
 * matches the current progress.
 */
using UnityEngine;
using UI;
using UnityEngine.UI;
using Mivoza;

public class MapSign : SignUI
{

    public Image icon;
    public Sprite[] itemSprites;

    void LateUpdate()
    {
        // Progress 0–1 uses sprite 0, 2–3 uses sprite 1, and 4 or more uses sprite 2. For example,
        // progress 3 ends on sprite 1. itemSprites needs at least three entries.
        icon.sprite = itemSprites[0];
        if (SaveData.profile.quackbeardsCoveTreasureHuntProgress >= 2)
            icon.sprite = itemSprites[1];
        if (SaveData.profile.quackbeardsCoveTreasureHuntProgress >= 4)
            icon.sprite = itemSprites[2];
    }

    public override bool ShowSign()
    {
        if (Dialogue.showing) { return false; }
        if (PopupManager.popupShowing) { return false; }
        if (HUD.isMenuOpen) { return false; }
        if (ContextMenuBase.showing) { return false; }
        if (!SaveData.HasDefeatedDuck(WorldMap.Area.QuackbeardsCove, 6)) { return false; }
        if (SaveData.profile.quackbeardsCoveTreasureHuntProgress >= 6) { return false; }
        if (Overworld.OverworldNpcManager.instance.dialogueInProgress) { return false; }

        return true;
    }

    public void OpenMap()
    {
        // Reuses the visibility checks, so the map can't open while the sign itself would be
        // hidden.
        if (PopupManager.popupShowing || !ShowSign()) { return; }


        if (SaveData.profile.quackbeardsCoveTreasureHuntProgress >= 4)
            PopupManager.AddToQueue(new TreasureHuntMap());
        else if (SaveData.profile.quackbeardsCoveTreasureHuntProgress >= 2)
            PopupManager.AddToQueue(new TreasureHuntRiddle(1));
        else
            PopupManager.AddToQueue(new TreasureHuntRiddle(0));
    }
}
