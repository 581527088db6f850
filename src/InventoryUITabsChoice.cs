/*
 * Marks a GameObject with the inventory tab it stands for.
 */
using UnityEngine;

[System.Serializable]
public class InventoryUITabsChoice : MonoBehaviour
{
    public InventoryTabsManager.InventoryUITab tab;
}
