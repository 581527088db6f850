/*
 * Makes an overworld cooking pot usable once the cooking tutorial is complete. Each frame it
 * checks whether the player duck is within interactRadius or the cursor is over the pot, and
 * outlines the pot when hovered. Clicking walks the duck to the pot. A context menu with a Cook
 * option that queues CookingUI opens once each time the duck enters the radius.
 */
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class CookingPotOverworld : MonoBehaviour
{
    private bool isEnabled => SaveData.profile.cookingTutorialComplete;
    private void Start()
    {

    }

    bool hovered;
    /// <summary>
    /// Hovering and proximity are ignored while a popup, context menu or dialogue is open, or while
    /// the pointer is over UI.
    /// </summary>
    private bool allowHover => !PopupManager.popupShowing && !ContextMenu.isShowing && !Overworld.OverworldNpcManager.instance.dialogueInProgress && !Overworld.OverworldDuckMovement.instance.IsMouseOverUI();
    public float interactRadius = 2;
    bool withinDistance;
    /// <summary>
    /// Makes the menu open only once per approach. It resets when the duck is outside the radius
    /// while hovering is allowed.
    /// </summary>
    bool hasShownPopupWithinDistance;
    void Update()
    {
        if(!isEnabled) return;
        hovered = false;
        withinDistance = false;
        // An open context menu makes allowHover false, so the flag reset below cannot run. If the
        // duck has walked away, this line closes the menu first; the flag resets on the next
        // frame.
        if(Vector3.Distance(Overworld.OverworldDuckMovement.instance.rb.position, transform.position) > interactRadius && hasShownPopupWithinDistance && ContextMenu.isShowing) ContextMenuBase.CloseMenu();
        if (allowHover)
        {
            if(Vector3.Distance(Overworld.OverworldDuckMovement.instance.rb.position, transform.position) < interactRadius)
            {
                hovered = true;
                withinDistance = true;
            }
            else hasShownPopupWithinDistance = false;

            var rays = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition));
            foreach (var ray in rays)
            {
                if (ray.transform == transform)
                {
                    hovered = true;
                    break;
                }
            }
        }
        // The shader's _ShowBorder is set every frame, so the outline follows hovered with no
        // extra state.
        GetComponent<SpriteRenderer>().material.SetInt("_ShowBorder", hovered ? 1 : 0);
        if (GameInputManager.GetKeyDown(GameInputManager.Control.LeftMouse) && hovered)
        {
            // The destination is offset one unit along negative z from the pot.
            Overworld.OverworldDuckMovement.instance.SetDestination(transform.position - Vector3.forward);
        }
        // withinDistance is only set while hovering is allowed, so the menu never opens over
        // another popup or dialogue.
        if (withinDistance && !hasShownPopupWithinDistance)
        {
            hasShownPopupWithinDistance = true;
            ContextMenu.Show(transform.position + Vector3.up, "Mona's cooking pot", ("Cook", () =>
            {
                PopupManager.AddToQueue(new CookingUI());
            }));
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, interactRadius);
    }
}
