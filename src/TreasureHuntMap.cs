using Sirenix.OdinInspector;
using UnityEngine;
using Mivoza.PopupManager;
using Mivoza;
using Mivoza.Migration;
using Mivoza.UI.Unipills;

public class TreasureHuntMap : Popup
{
    public override void Show()
    {
        prefabName = "TreasureHuntMap";
        base.Show();
        // The map's only button closes it.
        window.GetComponentInChildren<ButtonMivoza>().onClick.AddListener(() => PopupManager.Close());
    }
}
