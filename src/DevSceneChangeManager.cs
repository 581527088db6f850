/*
 * Button handlers for a scene picker: ChangePage flips between pages 0 and 1 only, Cancel closes
 * the popup, and ChangeScene moves to a named scene.
 */
using UnityEngine;
using Mivoza;


public class DevSceneChangeManager : MonoBehaviour
{
    public GameObject[] pages;

    private int pageId = 0;

    public void ChangePage()
    {
        pages[pageId].Deactivate();
        pageId = 1 - pageId;
        pages[pageId].Activate();
    }

    public void Cancel()
    {
        PopupManager.Close(false);
    }

    public void ChangeScene(string sceneName)
    {
        Transition.ToScene(sceneName);
    }
}
