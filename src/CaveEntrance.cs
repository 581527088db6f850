/*
 * Turns a collider into a clickable, proximity-triggered cave entrance. Start registers NPC-layer
 * mouse callbacks that set the hovered flag or open the menu. LateUpdate measures whether the
 * overworld duck is within 2 units, highlights the entrance when it is hovered or nearby, and
 * handles the mouse and Select inputs. ButtonAction loads the tower scene, and only the top
 * variant caches a return location first.
 */
using UnityEngine;
using Mivoza;

public class CaveEntrance : MonoBehaviour
{
    public bool top;
    public bool overrideEntrance;
    public Vector3 entrancePosition;
    bool hovered, nearby;

    void Start()
    {
        Collider collider = GetComponent<Collider>();

        collider.OnMouseEnter(() => {
            // Dialogue blocks hovering, but exit always clears the flag so the highlight cannot
            // stick.
            if (Overworld.OverworldNpcManager.instance.dialogueInProgress) return;
            hovered = true;
            print("ENTER");
        }, LayerExtensions.GetLayerMask("NPC"));
        collider.OnMouseExit(() => {
            hovered = false;
            print("EXIT");
        }, LayerExtensions.GetLayerMask("NPC"));
        collider.OnMouseUpAsAButton(() => {
            if (Overworld.OverworldNpcManager.instance.dialogueInProgress) return;
            OpenMenu();
        }, LayerExtensions.GetLayerMask("NPC"));
    }

    void OpenMenu()
    {
        ContextMenu.Show(transform.position + Vector3.up * 2, "Tower Cave", ("Enter", ButtonAction));
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        if (overrideEntrance)
            Gizmos.DrawSphere(entrancePosition, 0.1f);
    }

    void LateUpdate()
    {
        // With overrideEntrance, proximity is measured from entrancePosition in world space, shown
        // as a yellow gizmo, instead of from this object.
        var position = overrideEntrance ? entrancePosition : transform.position;
        // Compared to the duck's rigidbody position; under 2 units counts as nearby.
        nearby = Vector3.Distance(Overworld.OverworldDuckMovement.instance.rb.position, position) < 2;

        if (hovered || nearby)
        {
            GetComponent<DrawHighlight>().WhiteHighlight();
        }
        else
        {
            GetComponent<DrawHighlight>().RemoveWhiteHighlight();
        }

        if (hovered && GameInputManager.GetKeyDown(GameInputManager.Control.LeftMouse))
        {
            OpenMenu();
        }

        // The Select key enters straight away without the menu, but not during dialogue.
        if (nearby && !Overworld.OverworldNpcManager.instance.dialogueInProgress && GameInputManager.GetKeyDown(GameInputManager.Control.Select))
        {
            ButtonAction();
        }
    }

    void ButtonAction()
    {
        if (top)
        {
            // Only the top entrance stores where the duck reappears in Toadstool Towers.
            Overworld.OverworldMainDuck.CacheLocation(new Vector3(-23.34f, -4.74f, -9.04f), "Toadstool Towers", DuckAnimation.Direction.SouthEast);
            Transition.ToScene("Toadstool Towers");
        }
        else
            Transition.ToScene("Toadstool Tower");
    }
}
