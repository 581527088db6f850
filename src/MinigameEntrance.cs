/*
 * Offers entry into a minigame scene from an overworld trigger. When the player enters the
 * trigger, a context menu opens whose button calls Enter; when the player leaves, the current
 * popup is destroyed. Pressing Select inside the trigger also calls Enter, unless NPC dialogue is
 * running. Enter caches the main duck's position before the scene transition.
 */
using UnityEngine;
using Mivoza;

public class MinigameEntrance : MonoBehaviour
{
    public string minigameSceneName;
    public string minigameLocationDisplayName;
    public string enterButtonLabel = "Enter";

    public Vector3 popupLocalPosition;
    
    public Transition.Type transitionType;

    protected bool insideTrigger;

    /// <summary>
    /// This resolves to whatever context menu instance exists at the moment it is read, not
    /// necessarily the one this entrance opened.
    /// </summary>
    private GameObject enterPopup => ContextMenuBase.instance.gameObject;

    private void Awake()
    {
        insideTrigger = false;

        CollisionHelper.OnTriggerEnter(gameObject, other => {
            if (other.gameObject.CompareTag("Player"))
            {
                // The popup sits at popupLocalPosition added to the world position, so the offset
                // ignores the object's rotation and scale. OnDrawGizmos draws a marker at the same
                // point.
                ContextMenu.Show(transform.position + popupLocalPosition, minigameLocationDisplayName, (enterButtonLabel, Enter));
                
                insideTrigger = true;
            }
        });
        CollisionHelper.OnTriggerExit(gameObject, other =>
        {
            // The popup may already be gone, for example after it was used, so it is
            // only destroyed when still present.
            if (other.gameObject.CompareTag("Player"))
            {
                insideTrigger = false;
                if (enterPopup)
                {
                    Destroy(enterPopup);
                }
            }
        });
    }

    protected virtual void Update()
    {
        if (insideTrigger && !Overworld.OverworldNpcManager.instance.dialogueInProgress && GameInputManager.GetKeyDown(GameInputManager.Control.Select))
        {
            Enter();
        }
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(transform.position + popupLocalPosition, 0.2f);
    }

    protected virtual void Enter()
    {
        Overworld.OverworldMainDuck.instance.CachePosition();
        Transition.ToScene(minigameSceneName, transitionType);
    }
}
