using System;

/// <summary>
/// Runs one duck's current task: walks it to the task's grid positions, gives the arrival state and
/// action, and keeps the target assigned to this duck until a new task replaces it.
/// </summary>
public class TaskManager
{
    public DuckTask currentTask { get; private set; }
    public FlockNeed originalFlockNeed { get; private set; }
    public bool hadTarget { get; private set; }

    DuckAI duckAI;
    Movement movement;
    DuckAISpeech duckAISpeech;

    public void Start(DuckAI inDuckAI, Movement inMovement, DuckAISpeech inDuckAISpeech)
    {
        duckAI = inDuckAI;
        movement = inMovement;
        duckAISpeech = inDuckAISpeech;
    }

    public bool IsTaskDirected()
    {
        return currentTask != null && currentTask.wasDirected;
    }

    public void CreateTask(GridPosition destination, DuckAI.State state, Movement.MoveState moveState, bool directed,
        AIDuckInteractable target = null, Action destinationAction = null, int extraData = -1)
    {
        CreateTask(new[] { destination }, state, moveState, directed, target, destinationAction, extraData);
    }

    /// <summary>
    /// A Stopped move arrives at once; any other move walks or runs there first, roaming on the way.
    /// </summary>
    public void CreateTask(GridPosition[] destinations, DuckAI.State state, Movement.MoveState moveState, bool directed,
        AIDuckInteractable target = null, Action destinationAction = null, int extraData = -1)
    {
        DuckTask task = null;
        task = new DuckTask(destinations, state, moveState, () => DestinationReached(task, destinationAction), null,
            () => PathFindingFailed(task), directed, target, extraData);

        var stopped = moveState == Movement.MoveState.Stopped;
        movement.state = moveState;
        SetTask(task, stopped ? state : DuckAI.State.Roaming);

        if (stopped)
        {
            movement.duckAIMovementControl.StopMoving();
            DestinationReached(task, destinationAction);
            return;
        }

        movement.duckAIMovementControl.StartMoving(task);
    }

    /// <summary>
    /// The duck starts an action where it stands, on the target it acts on.
    /// </summary>
    public void StartAction(DuckAI.State state, bool directed, AIDuckInteractable target, int extraData = -1)
    {
        var here = movement.duckAIMovementControl.GetNewGridPosition();
        movement.duckAIMovementControl.StopMoving();
        movement.state = Movement.MoveState.Stopped;
        SetTask(new DuckTask(new[] { here }, state, Movement.MoveState.Stopped, null, null, null, directed, target, extraData), state);
    }

    /// <summary>
    /// The old target is released only when it still belongs to this duck and the new task leaves it.
    /// </summary>
    void SetTask(DuckTask task, DuckAI.State state)
    {
        var oldTask = currentTask;
        currentTask = task;
        hadTarget = task.target;
        originalFlockNeed = task.target ? task.target.GetFlockNeed() : FlockNeed.Other;
        duckAI.state = state;

        if (oldTask is { state: DuckAI.State.Speaking } && state != DuckAI.State.Speaking)
        {
            duckAISpeech.StopTalking();
        }

        if (oldTask != null && oldTask.target && oldTask.target != task.target && IsAssignedToThisDuck(oldTask.target))
        {
            oldTask.target.UnAssignDuck();
        }

        if (task.target && task.target != duckAI)
        {
            task.target.SetAssignedDuck(duckAI);
        }

        oldTask?.taskFinished?.Invoke();
    }

    bool IsAssignedToThisDuck(AIDuckInteractable target)
    {
        if (target == duckAI)
        {
            return false;
        }

        // HasAssignedDuck(duck) answers false for the duck that holds the target.
        return target.GetAssignedDuck() == duckAI || (target.HasAssignedDuck() && !target.HasAssignedDuck(duckAI));
    }

    /// <summary>
    /// A roaming move with nothing to do on arrival waits, then picks the next thing to do.
    /// </summary>
    void DestinationReached(DuckTask task, Action destinationAction)
    {
        if (task != currentTask)
        {
            return;
        }

        duckAI.state = task.state;
        movement.state = Movement.MoveState.Stopped;

        if (destinationAction != null)
        {
            destinationAction();
            return;
        }

        if (task.state == DuckAI.State.Roaming)
        {
            movement.StartMoving(true);
        }
    }

    void PathFindingFailed(DuckTask task)
    {
        if (task != currentTask)
        {
            return;
        }

        if (task.target)
        {
            duckAI.HaveThought(TalkativeAIDuck.ThoughtType.Inaccessible, null);
        }

        movement.StartMoving(true);
    }
}
