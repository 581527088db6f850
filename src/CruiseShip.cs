/*
 * Handles clicks on the cruise ship by opening a context menu whose Retirement option queues a
 * Retirement popup, and toggles its white highlight through DrawHighlight.
 */
using UnityEngine;
using Overworld;
using static Mivoza.Co;
using Mivoza;

public class CruiseShip : MonoBehaviour
{
    public void Click()
    {
        ContextMenu.Show(transform.position + Vector3.up * 3, "Cruise ship", ("Retirement", () => {
			PopupManager.AddToQueue(new Retirement());
		}));
    }
    public void ShowHighlight()
    {
        GetComponent<DrawHighlight>().WhiteHighlight();
    }
    public void HideHighlight()
    {
        GetComponent<DrawHighlight>().RemoveWhiteHighlight();
    }
}
