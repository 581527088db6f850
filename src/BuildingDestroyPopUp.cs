/*
 * A two-button popup that confirms demolishing an item or cancelling an upgrade, with a message
 * that states whether a refund is given.
 */
using UnityEngine;
using UnityEngine.UI;
using Mivoza;
using TMPro;
using static Mivoza.PopupManager;

public class BuildingDestroyPopUp : TwoButtonTitle
{
    public BuildingDestroyPopUp(bool refund = false, bool cancelBuild = false)
    {
        title = cancelBuild ? "Demolish Upgrade?" : "Demolish?";
        message = cancelBuild ? "Are you sure you want to cancel the upgrade?" + 
            (refund ? " You will get a refund." : " You will not get a refund") : 
            "Are you sure you want to demolish this item?" + 
            (refund ? " You will get a refund." : " You will not get a refund");
        // The right button confirms and the left cancels; their actions are left for the caller to
        // set.
        rightButtonLabel = "Demolish";
        leftButtonLabel = "Cancel";
    }
}
