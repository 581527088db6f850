/*
 * Opens the cookbook popup prefab with a vertical slide; both settings are made before the base
 * Show runs.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Mivoza;
using static Mivoza.PopupManager;

public class CookbookPopup : Popup
{
    public override void Show()
    {
        animationType = AnimationType.slideVertical;
        prefabName = "CookbookPopup";

        base.Show();

        window.Update(delegate { });
    }
}
