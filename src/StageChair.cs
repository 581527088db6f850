/*
 * One seat on a stage that a duck sits on to listen while another duck performs. StageFlockObject
 * creates, numbers and activates the chairs, sets their stage and grid, and sends ducks to a chair
 * by its id. The chair jumps the duck on and off its seat and watches whether the stage has a
 * performer. If the duck is seated with no performer for long enough, the chair unassigns the
 * duck, which also jumps it back down to the ground.
 */
using UnityEngine;
using Mivoza;

/// <summary>
/// This represents a singular seat that a duck can interact with. If nobody is on the stage after a while the duck is unassigned
/// </summary>
public class StageChair : AIDuckInteractable
{
    /// <summary>
    /// The listening duck. It stays set while the duck walks here, so onStage is what tells a
    /// seated duck from an arriving one.
    /// </summary>
    [SerializeField] internal DuckAI assignedDuck;
    internal StageFlockObject stageFlockObject;

    /// <summary>
    /// Read by StageFlockObject.GetBestInteractable, which subtracts it from a candidate's score.
    /// </summary>
    internal float emptyTimer;
    bool onStage;
    /// <summary>
    /// Seat height above the chair's pivot, used as both the landing and the take-off point of the
    /// jump.
    /// </summary>
    Vector3 chairPosition => transform.position + Vector3.up * 1.298f;

    /// <summary>
    /// The timer only advances while a duck is seated and the stage has no performer, at twice real
    /// time. Any other case resets it, so a duck still walking here is never unassigned.
    /// </summary>
    protected void Update()
    {
        if (assignedDuck && onStage)
        {
            if (!stageFlockObject.assignedDuck)//There is no teacher currently on the stage
            {
                emptyTimer += Time.deltaTime * 2;
            }
            else
            {
                emptyTimer = 0;
            }
        }
        else
        {
            emptyTimer = 0;
        }
        if (emptyTimer >= 15)
        {
            UnAssignDuck();
        }
        emptyTimer = emptyTimer.Max(1);
        // Sanity check: an assigned duck whose current task targets something else means an
        // unassignment was missed elsewhere, and this is only logged.
        if (assignedDuck && assignedDuck.taskManager.currentTask.target != this)
        {
            if (assignedDuck.taskManager.currentTask.target)
            {
                Debug.LogError("Something has gone wrong with stage chair unassigning target" + assignedDuck.taskManager.currentTask.target.gameObject.name + " duck " + assignedDuck.name);
            }
            else
            {
                Debug.LogError("Something has gone wrong with stage chair unassigning no target duck " + assignedDuck.name);
            }
        }
    }

    /// <summary>
    /// Swapping in a different duck unassigns the old one first, so a seated duck is jumped off
    /// before it is replaced.
    /// </summary>
    public override void SetAssignedDuck(DuckAI duckAI)
    {
        if (assignedDuck != duckAI && assignedDuck)
        {
            UnAssignDuck();
        }
        assignedDuck = duckAI;
    }

    /// <summary>
    /// The action is started on assignedDuck with this chair's id, while the animation moves
    /// duckAI. The rotation fix runs only if the duck is still assigned once the jump ends.
    /// </summary>
    public void DuckInteract(DuckAI duckAI, bool direct)
    {
        assignedDuck.taskManager.StartAction(DuckAI.State.Listening, direct, this, id);
        AnimateOnStage(duckAI, () =>
        {
            if (assignedDuck)
            {
                assignedDuck.GetTransform().rotation = transform.rotation;
            }
        });
    }

    /// <summary>
    /// Answers "is this seat taken by someone else": the duck asking about itself gets false, so a
    /// duck already holding the chair can still choose it.
    /// </summary>
    public override bool HasAssignedDuck(DuckAI duckAI = null)
    {
        if (duckAI != null && assignedDuck == duckAI)
        {
            return false;
        }
        return assignedDuck != null;
    }

    /// <summary>
    /// A single work cell, the grid cell nearest the chair, so the duck walks next to it before
    /// jumping up. Needs currentGrid, which the stage sets in Start.
    /// </summary>
    public GridPosition[] GetWorkPositions()
    {
        return new GridPosition[1] { currentGrid.FindClosestGridPosition(transform.position) };
    }

    public override void UnAssignDuck()
    {
        if (!assignedDuck)
        {
            return;
        }

        // A seated duck is jumped down to the ground below its nearest grid cell. A duck still
        // walking here is just released.
        if (onStage)
        {
            // The duck is kept in a local because assignedDuck is cleared before the animation
            // starts.
            DuckAI duckAI = assignedDuck;
            assignedDuck = null;
            AnimateOffStage(duckAI, duckAI.movement.duckAIMovementControl.GetGroundPosition(duckAI.movement.GetClosestGridPosition().worldPosition + Vector3.up * 1.4f));
        }
        else
        {
            assignedDuck = null;
        }
    }

    public override FlockNeed GetFlockNeed()
    {
        return FlockNeed.Training;
    }

    public override void Click()
    {
        base.Click();
        stageFlockObject.Click();
    }

    /// <summary>
    /// Sends the duck chosen in the duck menu to the stage with this chair's id as extra data, so
    /// it goes to this seat rather than the performer spot.
    /// </summary>
    public override void DirectDuckClick()
    {
        base.DirectDuckClick();
        stageFlockObject.AIDuckInteract(TheFlockManager.instance.GetDuckMenu().currentDuckObject.GetComponent<DuckAI>(), true, id);
    }

    public override void MouseEnter()
    {
        GetComponentInChildren<DrawHighlight>()?.WhiteHighlight();
    }

    public override void MouseExit()
    {
        GetComponentInChildren<DrawHighlight>()?.RemoveWhiteHighlight();
    }

    /// <summary>
    /// The first 0.2 s phase repeatedly plays a south jump pose. The second 0.2 s moves the duck
    /// from where it stood to the seat, adding jumpArc as height. The after action then runs.
    /// onStage and the rotation are set at once, not when the jump ends.
    /// </summary>
    public void AnimateOnStage(DuckAI duckAI, System.Action after)
    {
        onStage = true;
        var originalPosition = duckAI.GetTransform().position;
        Co.Animate(0.2f, (f) =>
        {
            duckAI.avatar.duckAnimation.Jump(DuckAnimation.Direction.South);
        })
        .Animate(0.2f, (f) =>
        {
            duckAI.GetTransform().position = stageFlockObject.jumpArc.Evaluate(f) * Vector3.up + f.Lerp(originalPosition, chairPosition);
        })
        .Then(after);

        duckAI.GetTransform().rotation = transform.rotation;
    }

    /// <summary>
    /// Mirrors AnimateOnStage: it jumps from the seat toward newPosition, faces that way at once,
    /// then snaps the duck to the grid cell it lands on.
    /// </summary>
    public void AnimateOffStage(DuckAI duckAI, Vector3 newPosition)
    {
        onStage = false;
        var dir = (newPosition - transform.position).GetDirection();

        Co.Animate(0.2f, (f) =>
        {
            duckAI.avatar.duckAnimation.Jump(dir);
        })
        .Animate(0.2f, (f) =>
        {
            duckAI.GetTransform().position = stageFlockObject.jumpArc.Evaluate(f) * Vector3.up + f.Lerp(chairPosition, newPosition);

        })
        .Then(() =>
        {
            duckAI.movement.duckAIMovementControl.AlignToGrid(duckAI.GetTransform().position.ConvertToVector2Int());
        });

        duckAI.GetTransform().LookAt(newPosition);
    }
}
