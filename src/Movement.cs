/*
 * Handles one duck's movement requests. Each way of starting, stopping or wandering ends either in
 * TaskManager.CreateTask, with a grid target, a DuckAI.State to enter and a MoveState speed, or in
 * handing the duck to DecisionMaking's best interactable. Start must run before any other member,
 * since it supplies the references the rest use. StartMoving without a goal does the re-planning:
 * it cancels a pending wait and the current move, then picks work at once or pauses the AI for 3
 * to 6 seconds before wandering.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using static Mivoza.ExtensionMethods;

[Serializable]
public class Movement
{
    /// <summary>
    /// Movement speed state; DuckAI.IsBusy treats Stopped and Walking as idle when roaming.
    /// </summary>
    public MoveState state;
    public DuckAIMovementControl duckAIMovementControl { get; private set; }
    /// <summary>
    /// When true, StartMoving always waits, random walks skip decision making, and DuckAI skips
    /// live re-evaluation.
    /// </summary>
    public bool isOffMainGrid { get; set; }

    DuckAI duckAi;
    Transform duckTransform;
    TaskManager taskManager;
    DecisionMaking decisionMaking;
    /// <summary>
    /// Pending delayed resume created by StartMoving; StopDuckWaitRoutine cancels it.
    /// </summary>
    Mivoza.Co.Routine duckWaitRoutine;
    public float oldYPosition => duckAIMovementControl.oldYPosition;

    public void Start(DuckAI inDuckAI, DuckAIMovementControl inDuckAIMovementControl, Transform inDuckTransform,
        DecisionMaking inDecisionMaking, TaskManager inTaskManager)
    {
        duckAi = inDuckAI;
        duckAIMovementControl = inDuckAIMovementControl;
        duckTransform = inDuckTransform;
        decisionMaking = inDecisionMaking;
        taskManager = inTaskManager;
    }

    public void AlignToNewGrid(Vector3 position)
    {
        duckAIMovementControl.AlignToGrid(position.ConvertToVector2Int());
    }

    /// <summary>
    /// Acts only while the wait is running, and sets the AI back to Running because the wait had
    /// set it to Stopped.
    /// </summary>
    public void StopDuckWaitRoutine()
    {
        if (duckWaitRoutine is { running: true })
        {
            duckAi.decisionMaking.state = DecisionMaking.AIState.Running;
            duckWaitRoutine.Stop();
        }
    }

    /// <summary>
    /// Always cancels any wait and issues a stop task at the current position first. A duck focused
    /// in the duck menu stays stopped there.
    /// </summary>
    public void StartMoving(bool forceWait = false)
    {
        StopDuckWaitRoutine();
        StopMoving();
        if (TheFlockManager.instance.focussedDuck && TheFlockManager.instance.focussedDuck == duckAi)
        {
            return;
        }
        if (!isOffMainGrid && !forceWait)
        {
            // Recalculates utilities before choosing; with no candidate the duck wanders instead.
            decisionMaking.CalculateUtilities(true);
            var bestInteractable = decisionMaking.GetBestInteractable();
            if (bestInteractable != null)
            {
                bestInteractable.flockObject.AIDuckInteract(duckAi, false, bestInteractable.extraData);
            }
            else
            {
                WalkToRandomPosition();
            }

            return;
        }

        // Forced or off-grid: the AI pauses, then after a random 3 to 6 seconds resumes and
        // wanders, unless the flock manager is gone.
        duckAi.decisionMaking.state = DecisionMaking.AIState.Stopped;
        duckWaitRoutine = Mivoza.Co.Wait(UnityEngine.Random.Range(3f, 6f)).Then(() =>
        {
            if(!TheFlockManager.instance) return;
            duckAi.decisionMaking.state = DecisionMaking.AIState.Running;
            WalkToRandomPosition();
        });
    }
    
    public void StartMoving(GridPosition[] newGoal, bool direct, Action destinationAction = null,
        AIDuckInteractable target = null, int extraData = -1)
    {
        // Goals are sorted nearest-first by world distance, so a goal 2 units away comes before
        // one 5 units away. Direct requests run and others walk.
        var orderedGrids = newGoal.OrderBy(x => Vector3.Distance(duckTransform.position, x.worldPosition)).ToArray();
        taskManager.CreateTask(orderedGrids, DuckAI.State.Stopped, direct ? MoveState.Running : MoveState.Walking,
            direct, target, destinationAction, extraData);
    }

    public void StartMoving(Vector3 newGoal, MoveState moveSpeed, bool direct, bool shouldStopAfter = false,
        Action destinationAction = null, AIDuckInteractable target = null)
    {
        var grid = duckAIMovementControl.FindGridPosition(newGoal.ConvertToVector2Int());
        // The goal snaps to a grid position; shouldStopAfter ends the task as Stopped, otherwise
        // Roaming.
        taskManager.CreateTask(grid, shouldStopAfter ? DuckAI.State.Stopped : DuckAI.State.Roaming, moveSpeed, direct,
            target, destinationAction);
    }

    /// <summary>
    /// Off the main grid, the duck goes to a random cell of its current grid. Otherwise it takes
    /// the best interactable if one exists, or else a random cell.
    /// </summary>
    internal void WalkToRandomPosition()
    {
        if(isOffMainGrid) {
            taskManager.CreateTask(duckAi.currentGrid.GetGrid().Random(), DuckAI.State.Roaming, MoveState.Walking, false);
            return;
        }
        var bestInteractable = decisionMaking.GetBestInteractable();
        if (bestInteractable != null)
        {
            bestInteractable.flockObject.AIDuckInteract(duckAi, false, bestInteractable.extraData);
        }
        else
        {
            taskManager.CreateTask(duckAi.currentGrid.GetGrid().Random(), DuckAI.State.Roaming, MoveState.Walking, false);
        }
    }

    /// <summary>
    /// Issues a zero-speed task at the duck's grid position. Waiting on a direct click marks the
    /// state Direct and the task direct.
    /// </summary>
    public void StopMoving(bool inWaitingOnDirectClick = false)
    {
        taskManager.CreateTask(duckAIMovementControl.GetNewGridPosition(),
            inWaitingOnDirectClick ? DuckAI.State.Direct : DuckAI.State.Stopped, MoveState.Stopped,
            inWaitingOnDirectClick);
    }
    /// <summary>
    /// Runs directly and stops at the entrance, then invokes the callback.
    /// </summary>
    public void MoveToEntrance(Vector3 position, Action then, AIDuckInteractable target)
    {
        StartMoving(position, MoveState.Running, true, true, then, target);
    }

    public (Vector2Int, Vector2Int) GetPositions()
    {
        return duckAIMovementControl.GetPositions();
    }

    public GridPosition GetOldGridPosition()
    {
        return duckAIMovementControl.GetOldGridPosition();
    }

    /// <summary>
    /// Snaps the body position to a grid cell, then asks movement control for the closest valid
    /// one.
    /// </summary>
    public GridPosition GetClosestGridPosition()
    {
        var currentPos = duckAIMovementControl.FindGridPosition(duckTransform.position.ConvertToVector2Int());
        return duckAIMovementControl.GetClosestValidGridPosition(currentPos);
    }

    public enum MoveState
    {
        Walking,
        Running,
        Stopped
    }
}
