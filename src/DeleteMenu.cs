/*
 * Confirmation panel that is hidden on Awake. Open stores the yes and close callbacks and shows
 * the panel.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;
using Object = UnityEngine.Object;

public class DeleteMenu : MonoBehaviour
{
    private System.Action yesClicked;
    private System.Action close;
    private void Awake()
    {
        gameObject.SetActive(false);
    }

    public void Open(System.Action yesAction, System.Action either)
    {
        yesClicked = yesAction;
        close = either;
        gameObject.SetActive(true);
    }
    
    public void Close()
    {
        gameObject.SetActive(false);
        close();
    }
    
    public void YesClicked()
    {
        // The yes action runs first, then Close hides the panel and calls the close callback,
        // which Open must already have set.
        yesClicked();
        Close();
    }
    
    public void NoClicked()
    {
        Close();
    }
}
