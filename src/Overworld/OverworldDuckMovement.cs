/*
 * Controls the player duck in the overworld through a singleton that other scripts use to pause or
 * resume it. Keys or stick give direct camera-relative movement in Update. A mouse click instead
 * asks the NavMeshAgent for a route; its corners become a queue of Move waypoints, optionally
 * ending in an Action callback, and the agent's own path is then cleared. FixedUpdate drives the
 * agent's velocity, either from direct input or toward the front waypoint. It runs queued actions
 * and picks run or swim animations. State moves between Running and Swimming based on a downward
 * water probe. Auto and Disabled stop input handling, and Disabled also stops all movement work.
 */
namespace Overworld;

using System;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;

using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using Mivoza;

using PathActionType = OverworldDuckMovement.PathAction.PathActionType;

public class OverworldDuckMovement : MonoBehaviour
{
    public static OverworldDuckMovement instance;

    public HUD hud;
    public DuckAnimation duckAnimation;
    public Rigidbody rb;
    public NavMeshAgent agent;
    public Avatar avatar;
    public float movementSpeed;
    public ParticleSystem clickParticleEffect;
    public ParticleSystem highlightTargetParticleEffect;
    public ParticleSystem splashParticleEffect;
    public UnityEngine.VFX.VisualEffect splashTrail;
    public AnimationCurve accelerationCurve;
    public AudioClip splashSound;

    [HideInInspector]
    public State state;

    /// <summary>
    /// Queue consumed from the front in FixedUpdate: Move entries are waypoints, Action entries run
    /// once when they reach the front.
    /// </summary>
    List<PathAction> path;
    Vector3 movementDirection;
    bool hopInProgress;
    public bool inWater { get; private set; }
    Vector3 avatarVelocity;
    OverworldNpc targetNpc;
    /// <summary>
    /// Running or Swimming as it was before AutoMovement, so speed and animation still fit the
    /// terrain during Auto.
    /// </summary>
    State preAutoMovementState;
    /// <summary>
    /// Start of the current movement; the acceleration curve is sampled from this time.
    /// </summary>
    float timeStartedRunning;
    bool isMoving;

    internal class PathAction
    {
        public enum PathActionType { Move, Action }
        public PathActionType type;
        public Vector3 destination;
        public Action action;
    }

    public enum State
    {
        Running,
        Swimming,
        Auto,
        Disabled
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // Hop flags come from animation events; click paths and obstacle probing wait while a hop
        // plays.
        duckAnimation.hopStartedAction += () => { hopInProgress = true; };
        duckAnimation.hopCompleteAction += () => { hopInProgress = false; };
        state = State.Running;
        path = new List<PathAction>();
        hopInProgress = false;
        inWater = false;
    }

    void Update()
    {
        CheckInWater();
        // Only the visual avatar is smoothed toward the rigidbody, with a 0.05 s smooth time and a
        // very high speed cap. Physics movement stays unsmoothed.
        avatar.transform.position = Vector3.SmoothDamp(avatar.transform.position, rb.position, ref avatarVelocity, 0.05f, 999);
        if (state == State.Disabled || state == State.Auto)
        {
            return;
        }
        var camera = CameraFinder.main.transform;
        var desiredDirection = CollisionHelper.WithY(GameInputManager.HorizontalMain() * camera.right + GameInputManager.VerticalMain() * camera.forward, 0).normalized;
        if (HUD.isMenuOpen || PopupManager.popupShowing)
        {
            desiredDirection = Vector3.zero;
        }
        movementDirection = desiredDirection;

        if (!hopInProgress && movementDirection != Vector3.zero)
        {
            // Probes points a third of a unit ahead: one 0.6 below the body, one a third above
            // that and one a third below it. With the body at y 1 these are at y 0.4, 0.733 and
            // 0.067. If none lies within 0.75 of the navmesh, the step is cancelled so the duck
            // does not walk off an edge.
            var target = rb.position + movementDirection / 3 - Vector3.up * 0.6f;
            var middle = target + Vector3.up / 3;
            var middle2 = middle - Vector3.up * 2 / 3;
            if (new[] { target, middle, middle2 }.All(point => !NavMesh.SamplePosition(point, out var _, 0.75f, -1)))
            {
                Debug.Log("ZERO");
                movementDirection = Vector3.zero;
            }
            // Direct input cancels any NPC target and clicked path; the return also skips click
            // handling while a direction is held.
            if (targetNpc)
            {
                targetNpc.StopHoldingHighlight();
                targetNpc = null;
            }
            UpdatePath(new List<Vector3>());
            highlightTargetParticleEffect.Stop();
            return;
        }

        if (GameInputManager.GetKeyDown(GameInputManager.Control.LeftMouse) && !IsMouseOverUI() && !ContextMenu.isShowing)
        {
            var ray = CameraFinder.main.ScreenPointToRay(Input.mousePosition);

            if (Physics.Raycast(ray, out var hit, 100, LayerMask.GetMask("Terrain", "Water", "NPC", "FishingSpot", "Enviroment")))
            {
                if (HUD.isMenuOpen)
                {
                    hud.CloseButton();
                }

                if (hit.collider.gameObject.CompareTag("Floor") || hit.collider.gameObject.CompareTag("Water"))
                {
                    clickParticleEffect.transform.forward = hit.normal;
                    clickParticleEffect.transform.position = hit.point + hit.normal * 0.1f;
                    clickParticleEffect.Play();
                    if (targetNpc)
                    {
                        targetNpc.StopHoldingHighlight();
                        targetNpc = null;
                    }
                    // Pathing waits a frame and for any hop to end, since hops drive the hop flag
                    // that stops probing and pathing from running mid-hop.
                    Mivoza.Co.
                    WaitOneFrame().
                    WaitUntil(() => !hopInProgress).
                    Then(() => SetDestination(hit.point));
                }

                if (hit.collider.gameObject.layer == LayerMask.NameToLayer("NPC"))
                {
                    var npc = hit.collider.GetComponentInParent<OverworldNpc>();
                    // IsUnityNull also treats an already-destroyed component as null.
                    if (Unity.VisualScripting.UnityObjectUtility.IsUnityNull(npc))
                    {
                        return;
                    }
                    // Casts from 2 units behind and above the NPC, 60 degrees downward, back
                    // through the NPC's position, to find the ground below it where the target
                    // marker is placed.
                    Physics.Raycast(
                        npc.transform.position + new Vector3(0, Mathf.Sqrt(3), 1),
                        new Vector3(0, -Mathf.Sqrt(3), -1),
                        out var y,
                        5,
                        LayerMask.GetMask("Floor", "Water", "Terrain")
                    );
                    highlightTargetParticleEffect.transform.position = y.point + Vector3.up * 0.1f;
                    highlightTargetParticleEffect.Play();
                    targetNpc = npc;
                    npc.HoldHighlight();

                    // The route to the NPC replaces the queue and ends in an Action that starts
                    // dialogue only if the duck arrived within 2 units.
                    npc.MovePlayerToTalkingPosition(newPath =>
                    {
                        path.Clear();
                        UpdatePath(newPath);
                        path.Add(new PathAction()
                        {
                            type = PathActionType.Action,
                            action = () =>
                            {
                                highlightTargetParticleEffect.Stop();
                                Debug.Log(Vector3.Distance(rb.position, npc.transform.position));
                                if (Vector3.Distance(rb.position, npc.transform.position) > 2)
                                {
                                    return;
                                }
                                OverworldMainDuck.instance.ResetInteractableNpc();
                                OverworldMainDuck.instance.TrySetInteractableNpc(npc);
                                npc.StopHoldingHighlight();

                                OverworldNpcManager.instance.dialogueInProgress = true;
                                npc.StartDialogue();
                            }
                        });
                    });
                }

                if (
                    hit.collider.gameObject.layer == LayerMask.NameToLayer("FishingSpot") &&
                    !FishingBeach.FishingManager.instance.fishing)
                {
                    var fishingSpot = hit.collider.gameObject.GetComponent<FishingBeach.FishingSpot>();
                    if (fishingSpot.useable)
                    {
                        SetDestinationAndPerformAction(
                            fishingSpot.GetFishingPosition(),
                            () =>
                            {
                                FishingBeach.FishingManager.instance.Register(fishingSpot);
                                FishingBeach.FishingManager.instance.StartFishing();
                            }
                        );
                    }
                }
                else if (hit.collider.gameObject.layer != LayerMask.NameToLayer("NPC"))
                {
                    highlightTargetParticleEffect.Stop();
                }
            }

        }
    }

    void FixedUpdate()
    {
        if (state == State.Disabled)
        {
            return;
        }

        // movementDirection is normalized or zero, so the 0.1 threshold just splits moving from
        // still. timeStartedRunning is reset on each start.
        if (isMoving && movementDirection.sqrMagnitude < 0.1f)
        {
            isMoving = false;
        }
        else if (!isMoving && movementDirection.sqrMagnitude > 0.1f)
        {
            isMoving = true;
            timeStartedRunning = Time.time;
        }

        var movementState = state == State.Auto ? preAutoMovementState : state;
        var velocity = movementDirection;
        var speed = movementState == State.Running ? movementSpeed * duckAnimation.GetRunSpeedMultiplier() : movementSpeed * 0.5f;
        // The curve is sampled over the first half second of movement. 0.25 s after starting it
        // reads the curve at 0.5, and from 0.5 s on at 1.
        speed *= accelerationCurve.Evaluate(ExtensionMethods.Min((Time.time - timeStartedRunning) * 2, 1));
        if (path.Count == 0)
        {
            agent.velocity = movementDirection * speed;
        }
        else if (path[0].type == PathActionType.Action)
        {
            // The action may itself clear the queue, for example through ToggleMovement, so
            // removal is guarded.
            path[0].action();
            if (path.Any())
            {
                path.RemoveAt(0);
            }
        }
        else
        {
            NavMesh.SamplePosition(agent.transform.position, out var closestNavMeshPoint, 1, -1);
            // A waypoint counts as reached when the agent's nearest navmesh point is within 0.5 of
            // it. The next waypoint is then steered toward in the same step.
            if (Vector3.Distance(closestNavMeshPoint.position, path[0].destination) < 0.5f)
            {
                path.RemoveAt(0);
            }
            if (path.Any() && path[0].type == PathActionType.Move)
            {
                var desiredMovementDirection = path[0].destination - closestNavMeshPoint.position;
                velocity = desiredMovementDirection.normalized;
                agent.velocity = velocity * speed;
            }
        }

        if (movementState == State.Running)
        {
            duckAnimation.speed = 1;
            duckAnimation.Run(velocity, DuckAnimation.IdleType.Breathe, 2);
        }
        else
        {
            hopInProgress = false;
            // Idle swimming plays at 0.2 speed. Swim is not restarted while idle and already
            // swimming.
            duckAnimation.speed = velocity == Vector3.zero ? 0.2f : 1;
            if (duckAnimation.currentAnimationType != DuckAnimation.AnimationType.Swim || velocity != Vector3.zero)
            {
                duckAnimation.Swim(velocity);
            }
        }

        if (agent.velocity.sqrMagnitude < 0.01f || movementState == State.Swimming)
        {
            hopInProgress = false;
        }
    }

    public void ToggleMovement(bool on, bool idle = true, bool instantAnim = false)
    {
        agent.enabled = on;
        if (agent.enabled)
        {
            agent.ResetPath();
        }
        // The null check covers calls made before Start has built the queue.
        path?.Clear();
        if (!on)
        {
            if (state != State.Swimming && idle)
            {
                duckAnimation.Run(Vector3.zero, DuckAnimation.IdleType.Breathe, 2);
            }
            else if (idle)
            {
                duckAnimation.Idle(duckAnimation.currentDirection, DuckAnimation.IdleType.Swim);
            }
            state = State.Disabled;
            hopInProgress = false;
        }
        else
        {
            if (state == State.Disabled)
            {
                // Resuming picks Swimming or Running from the last water probe; Running and
                // Swimming are left unchanged.
                state = inWater ? State.Swimming : State.Running;
            }
            hopInProgress = false;
            movementDirection = Vector3.zero;
        }
    }

    public void AutoMovement()
    {
        // Repeated calls keep the first saved state instead of overwriting it with Auto.
        if (state != State.Auto)
        {
            preAutoMovementState = state;
        }
        state = State.Auto;
        movementDirection = Vector3.zero;
    }

    /// <summary>
    /// Uses the agent only to compute a route. After the path is ready its corners become the Move
    /// queue and ResetPath stops the agent from steering itself, leaving FixedUpdate to move it. If
    /// the route ends more than 1 unit from the goal, a final Action plays a think animation facing
    /// the goal's screen side, then runs that way if still in Running.
    /// </summary>
    public void SetDestination(Vector3 destination, Action<List<Vector3>> onPathCreated = null)
    {
        if (ContextMenu.isShowing)
        {
            return;
        }
        agent.SetDestination(destination);
        Debug.Log("setting destination");
        Mivoza.Co.
        WaitUntil(() => !agent.pathPending).
        Then(() =>
        {
            var corners = agent.path.corners.ToList();

            Debug.Log("path has " + corners.Count + " elements");
            UpdatePath(corners);

            if (Vector3.Distance(agent.pathEndPosition, destination) > 1)
            {
                path.Add(new PathAction()
                {
                    type = PathActionType.Action,
                    action = () =>
                    {
                        // Sign of the dot product with the camera's right vector gives the screen
                        // side of the goal relative to the duck.
                        var direction = Vector3.Dot(CameraFinder.main.transform.right, destination - rb.position) > 0 ?
                                        DuckAnimation.Direction.Right :
                                        DuckAnimation.Direction.Left;
                        Mivoza.Co.
                        Wait(0.2f).
                        Then(() => duckAnimation.Think(direction)).
                        Wait(2.5f).
                        Then(() =>
                        {
                            if (state == State.Running)
                            {
                                duckAnimation.Run(direction);
                            }
                        });
                    }
                });
            }
            onPathCreated?.Invoke(corners);
            agent.ResetPath();
        });
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawSphere(agent.destination, 0.1f);
    }

    /// <summary>
    /// The action is queued only when the route ends within 0.5 of the goal. Otherwise the queue is
    /// emptied.
    /// </summary>
    public void SetDestinationAndPerformAction(Vector3 destination, Action onArrive)
    {
        var pathFound = agent.SetDestination(destination);
        Mivoza.Co.
        WaitUntil(() => !agent.pathPending).
        Then(() =>
        {
            if (pathFound && Vector3.Distance(agent.pathEndPosition, destination) < 0.5f)
            {
                var corners = agent.path.corners.ToList();
                // The first corner of a NavMesh path is the start position, so it is dropped. If
                // nothing remains the method returns without queuing the action.
                corners.RemoveAt(0);
                if (corners.Count == 0)
                {
                    return;
                }
                UpdatePath(corners);
                path.Add(new PathAction
                {
                    type = PathActionType.Action,
                    action = onArrive
                });
            }
            else
            {
                UpdatePath(new List<Vector3>());
            }
            agent.ResetPath();
        });
    }

    void UpdatePath(List<Vector3> newPath)
    {
        if (state == State.Disabled)
        {
            path.Clear();
            return;
        }
        // Replaces the whole queue; a queued action at the end is added by the caller after this
        // call.
        path = newPath.Select(dest => new PathAction { type = PathActionType.Move, destination = dest }).ToList();
    }

    public bool IsMouseOverUI()
    {
        PointerEventData pointer = new PointerEventData(EventSystem.current);
        pointer.position = Input.mousePosition;

        List<RaycastResult> raycastResults = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointer, raycastResults);

        // Only hits on the UI layer count as the pointer being over UI.
        return raycastResults.Any(result => result.gameObject.layer == LayerMask.NameToLayer("UI"));
    }

    void CheckInWater()
    {
        // Casts 2 units down from 1 unit above the body, so ground or water within one unit above
        // or below is found. A miss leaves the state as it is.
        if (Physics.Raycast(rb.position + Vector3.up, Vector3.down, out var hit, 2, LayerMask.GetMask("Water", "Terrain")))
        {
            inWater = hit.collider.gameObject.layer == LayerMask.NameToLayer("Water");
            // Splash effects play only on the change from Running to Swimming. Auto and Disabled
            // never switch here.
            if (inWater && state == State.Running)
            {
                state = State.Swimming;
                splashParticleEffect.Play();
                splashTrail.Play();
                SFX.PlayClip(new SFX.Clip { clip = splashSound, pitch = UnityEngine.Random.Range(0.9f, 1.1f), volume = 0.5f });
            }
            else if (!inWater)
            {
                splashTrail.Stop();
                if (state == State.Swimming)
                {
                    state = State.Running;
                }
            }
            // A water line still at 0 is set from the manager's water level.
            if (avatar.waterSettings.surfaceYPosition == 0)
            {
                avatar.SetWaterLine(OverworldManager.instance.waterLevel);
            }
        }
    }
}
