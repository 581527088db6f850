/*
 * Runs the overworld duck's control state as a singleton. It keeps a list of path steps, a
 * one-shot cancel flag and a disabled flag. It detects water under the duck and switches the
 * shared DuckMovement state and the main avatar's animation between swimming and running. It can
 * also tell whether the mouse pointer is over a UI element. Awake must run first, because it
 * registers the instance and creates the path list that the other methods replace or clear.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using System.Linq;
using Sirenix.OdinInspector;
using Overworld;
using Action = System.Action;

namespace Overworld;

public class DuckControl : MonoBehaviour
{
    public static DuckControl instance;
    public Vector2 slopeDirection = new Vector2(1, 0);
    public bool keyboardControl;
    public bool mouseControl;
    public bool useWaterChecking;
    [UnityEngine.HideInInspector] public bool disabledControls;
    [UnityEngine.HideInInspector] public bool inWater;
    public ParticleSystem clickParticleEffect;
    public ParticleSystem highlightTargetParticleEffect;
    float navMeshYOffset = 0.57f;

    DuckMovement duckMovement { get { return DuckMovement.instance; } }

    List<PathAction> path;
    bool cancelMovement;

    private void Awake()
    {
        // The first instance to wake becomes the singleton. Any later copy destroys only this
        // component, not its GameObject.
        if (instance == null)
            instance = this;
        if(instance != this)
            Destroy(this);

        path = new List<PathAction>();
    }

    private void Start()
    {
        if (useWaterChecking)
        {
            GetComponentInChildren<Avatar>().SetWaterLine(OverworldManager.instance.waterLevel);
        }
    }

    public void DisableAndResetControls()
    {
        disabledControls = true;
        // Clearing the list drops every queued step, so nothing already planned carries on after
        // controls are disabled.
        path.Clear();
    }

    public void CancelMovement()
    {
        // Only sets a flag. The next UpdatePath call consumes it by discarding that one incoming
        // path.
        cancelMovement = true;
    }

    void UpdatePath(List<Vector3> newPath)
    {
        // Example: CancelMovement, then UpdatePath(A), leaves the old path in place and clears the
        // flag. A later UpdatePath(B) then replaces the path with B.
        if (cancelMovement) { cancelMovement = false; return; }

        // The whole list is replaced, in the given order, with one Move step per point. The action
        // field stays null.
        path = newPath.Select(dest => new PathAction
        {
            type = PathAction.PathActionType.Move,
            destination = dest
        }).ToList();
    }

    /// <summary>
    /// One queued step. Move steps use destination, and Action steps carry a delegate in action.
    /// </summary>
    internal class PathAction
    {
        public enum PathActionType { Move, Action }
        public PathActionType type;
        public Vector3 destination;
        public Action action;
    }

    void CheckInWater()
    {
        if(!useWaterChecking) return;

        // The ray starts 1 unit above the rigidbody and reaches 1.8 down, so it ends 0.8 below it.
        // The Duck layer is masked out so the duck's own colliders are not hit. With no hit,
        // inWater and the state stay as they were.
        if (Physics.Raycast(GetComponentInChildren<Rigidbody>().position + Vector3.up, Vector3.down, out var hit, 1.8f, ~LayerMask.GetMask("Duck")))
        {
            inWater = hit.collider.gameObject.layer == 4;

            // The state is only written on a change, so each crossfade fires once per entry or
            // exit and not on every check.
            if (inWater && duckMovement.state != DuckMovement.State.Swimming)
            {
                duckMovement.state = DuckMovement.State.Swimming;
                Avatar.mainDuckAvatar.GetComponent<Animator>().CrossFadeInFixedTime("SwimBeginner", .1f);
            }
            else if (!inWater && duckMovement.state == DuckMovement.State.Swimming)
            {
                duckMovement.state = DuckMovement.State.Running;
                // Leaving water also resets the animator speed to 1 before the run animation
                // starts.
                Avatar.mainDuckAvatar.GetComponent<Animator>().speed = 1;
                Avatar.mainDuckAvatar.GetComponent<Animator>().CrossFadeInFixedTime("Run", .1f);
            }

            // A surface height of exactly 0 is treated as unset, and the overworld water level is
            // applied then.
            if (Avatar.mainDuckAvatar.waterSettings.surfaceYPosition == 0f)
            {
                Avatar.mainDuckAvatar.SetWaterLine(OverworldManager.instance.waterLevel);
            }
        }
    }

    bool IsMouseOverUI()
    {
        // Create a new pointer event data object
        PointerEventData pointerEventData = new PointerEventData(EventSystem.current);
        // Only hits whose GameObject is on the UI layer count. Raycast hits on any other layer
        // return false.
        pointerEventData.position = Input.mousePosition;

        // Create a list to store the raycast results
        List<RaycastResult> results = new List<RaycastResult>();

        // Perform the raycast
        EventSystem.current.RaycastAll(pointerEventData, results);

        // Check if any UI elements were hit
        return results.Any(result => result.gameObject.layer == LayerMask.NameToLayer("UI"));
    }
}
