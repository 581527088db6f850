/*
 * Opens the "TreasureHuntMap" prefab and closes it when its button is clicked.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using static Mivoza.PopupManager;
using Mivoza;

public class TreasureHuntMap : Popup
{
    public override void Show()
    {
        prefabName = "TreasureHuntMap";
        base.Show();
        window.GetComponentInChildren<ButtonMivoza>().onClick.AddListener(() => PopupManager.Close());
    }
}
