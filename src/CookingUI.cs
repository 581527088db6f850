/*
 * Opens the cooking popup. When tutorial is set, it also starts the cooking tutorial and flags the
 * window's CookingUIManager, which needs the window that the base Show provides.
 */
using UnityEngine;
using UnityEngine.Assertions;
using TMPro;
using Mivoza;
using Cooking;
using static Mivoza.PopupManager;

public class CookingUI : Popup
{
    public bool tutorial;

    public override void Show()
    {
        prefabName = "CookingUI";

        base.Show();

        Debug.Log("tutorial:" + tutorial);
        if (tutorial)
        {
            MonaTutorial.instance.OpenCookingTutorial();
            this.window.GetComponent<CookingUIManager>().tutorial = true;
        }
        this.window.Update(delegate { });
    }
}
