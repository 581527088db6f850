/*
 * Popup that shows the Countdown prefab without a background.
 */
using UnityEngine;
using Mivoza;
using System;
using static Mivoza.PopupManager;

public class Countdown : Popup
{
    public Action goAction;

    public override void Show()
    {
        this.prefabName = "Countdown";
        this.noBackground = true;
        base.Show();
    }
}
