/*
 * Shows the popup built from the "UpgradeMenu" prefab and registers an empty window update
 * callback.
 */
using Mivoza;
using UnityEngine;

public class UpgradeMenu : Mivoza.PopupManager.Popup
{
    public override void Show()
    {
        prefabName = "UpgradeMenu";
        base.Show();

        window.Update(() =>
        {

        });
    }
}
