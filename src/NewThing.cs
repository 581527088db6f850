/*
 * A popup announces a gain: a skill, levels, a recruit, an item, a resource or an area unlock.
 * Each Init method stores a deferred call into NewThingManager and returns this, so it can chain
 * onto construction. Show sets the prefab and sort order, builds the window, runs the stored call
 * against the window's NewThingManager, then selects its button. An Init method must be called
 * before Show, because initAction is invoked unconditionally.
 */
using System;
using UnityEngine;
using Mivoza;

public class NewThing : PopupManager.Popup
{
    public override void Show()
    {
        // A sort order well above the 10 and 11 used by tutorial popups and dialogue.
        canvasSortOrder = 32002;
        prefabName = "NewThing";
        base.Show();
        initAction();
        window.GetComponentInChildren<ButtonMivoza>().Select();
    }

    /// <summary>
    /// Deferred because the window, and the NewThingManager inside it, only exist after base.Show.
    /// </summary>
    private Action initAction;

    public NewThing InitSkill(Duck.Skill skill) { initAction = () => window.GetComponentInChildren<NewThingManager>().InitSkill(skill); return this; }
    public NewThing InitLevels(Duck.Skill skill, int levelCount) { initAction = () => window.GetComponentInChildren<NewThingManager>().InitLevels(skill, levelCount); return this; }
    public NewThing InitRecruit(Duck duck) { initAction = () => window.GetComponentInChildren<NewThingManager>().InitRecruit(duck); return this; }
    public NewThing InitItem(InventoryItem item) { initAction = () => window.GetComponentInChildren<NewThingManager>().InitItem(item); return this; }
    public NewThing InitResource(SaveData.OverworldResource resource) { initAction = () => window.GetComponentInChildren<NewThingManager>().InitResource(resource); return this; }
    public NewThing InitFishingBeachUnlock() { initAction = () => window.GetComponentInChildren<NewThingManager>().InitFishingBeachUnlock(); return this; }
    /// <summary>
    /// isVines picks the vines unlock. Otherwise the water unlock is shown.
    /// </summary>
    public NewThing InitFlockUnlock(bool isVines)
    {
        if (isVines) { initAction = () => window.GetComponentInChildren<NewThingManager>().InitUnlockVinesFlock(); }
        else { initAction = () => window.GetComponentInChildren<NewThingManager>().InitUnlockWaterFlock(); }

        return this;
    }
}
