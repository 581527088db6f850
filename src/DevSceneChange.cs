/*
 * A popup that shows the DevSceneChange prefab with no extra setup.
 */
using UnityEngine;
using Mivoza;
using static Mivoza.PopupManager;

public class DevSceneChange : Popup
{
    public override void Show()
    {
        prefabName = "DevSceneChange";
        base.Show();
    }
}
