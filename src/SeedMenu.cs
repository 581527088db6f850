/*
 * Opens the SeedMenu popup prefab. LinkSeedBox waits until Show has found the window's
 * SeedMenuManager before it hands the seed box over.
 */
using UnityEngine;
using Mivoza;
using Sirenix.Utilities;
using TMPro;
using Lofelt.NiceVibrations;

public class SeedMenu : PopupManager.Popup
{
    SeedMenuManager seedMenuManager;

    public override void Show()
    {
        prefabName = "SeedMenu";
        base.Show();

        seedMenuManager = window.GetComponent<SeedMenuManager>();
        window.Update(() =>
        {
        });
    }

    public void LinkSeedBox(SeedBox seedBox)
    {
        Co.WaitUntil(() => seedMenuManager).Then(() => seedMenuManager.LinkSeedBox(seedBox));
    }
}
