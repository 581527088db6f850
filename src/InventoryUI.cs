/*
 * Loads the InventoryUI prefab, refreshes the coin and feather counts, and, if focusItem is set,
 * passes it to the manager for selection.
 */
using Highlighters;
using TMPro;
using UI;
using UnityEngine;
using Mivoza;

public class InventoryUI : PopupManager.Popup
{
    public InventoryItem focusItem;

    public override void Show()
    {
        prefabName = "InventoryUI";
        base.Show();
        window.GetComponent<InventoryUIManager>().UpdateUI();
        if (focusItem != null)
        {
            window.GetComponent<InventoryUIManager>().SelectItem(focusItem);
        }
        window.Update(delegate
        {
        });
    }
}
