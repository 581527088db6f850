/*
 * A stage where one talkative duck performs and up to six listeners sit on chairs. Its level sets
 * how many child chairs are used. Ducks are routed either to the performer spot (extra data -1) or
 * to a chair index. When the performer finishes talking, it teaches every seated listening duck.
 * The stage keeps an empty-chairs timer, and GetBestInteractable uses it together with skill
 * differences to score whether a duck should perform or sit. While a building site is active,
 * assignment, need and occupancy defer to the base construction behaviour.
 */
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using Mivoza;

/// <summary>
/// This represents the stage. It has a variable number of chairs depending on how it has been upgraded
/// </summary>
public class StageFlockObject : InteractiveFlockObject
{
    [Space(20)]
    public Transform performerLocation;

    internal StageChair[] stageChairs;
    /// <summary>
    /// Id of the duck that last jumped off the stage. GetBestInteractable refuses that duck, and it
    /// is cleared when a performer leaves before reaching the stage.
    /// </summary>
    private int oldDuckId = -1;
    /// <summary>
    /// Rises at twice real time while a performer stands on stage with every chair empty, and is
    /// reset when a chair is used. GetBestInteractable subtracts it from a candidate performer's
    /// score.
    /// </summary>
    [SerializeField] private float emptyTimer;
    public AnimationCurve jumpArc;

    static readonly int onStageAnimationInt = Animator.StringToHash("OnStage");

    Animator animator;
    bool onStage;
    protected override void Awake()
    {
        base.Awake();
        animator = GetComponentInChildren<Animator>();
        // Chairs start inactive until UpdateBuildingData knows the level and switches on the ones
        // in use.
        stageChairs = GetComponentsInChildren<StageChair>();
        stageChairs.ForEach(
            stageChair => { stageChair.gameObject.SetActive(false); }
        );
    }

    public override void UpdateBuildingData(Vector3Int inPosition, int inLevel, int inId, AIGrid newGrid, bool inIsPickedUp)
    {
        base.UpdateBuildingData(inPosition, inLevel, inId, newGrid, inIsPickedUp);

        // Seats per level: 1 gives 2, 2 gives 3, 3 gives 4 and 4 gives 6. Any other level throws.
        var numOfSeats = level switch
        {
            1 => 2,
            2 => 3,
            3 => 4,
            4 => 6,
            _ => throw new System.ArgumentOutOfRangeException()
        };

        // The array is cut to the first numOfSeats chairs. Each chair's id is then its array
        // index, which DuckInteractionSetup relies on when it indexes stageChairs with extra data.
        stageChairs = stageChairs.Take(numOfSeats).ToArray();

        int count = 0;
        stageChairs.ForEach(
            stageChair => { stageChair.stageFlockObject = this; stageChair.id = count; stageChair.gameObject.SetActive(true); count++; }
        );
    }

    protected void Update()
    {
        // A performer whose task now targets something else is logged and dropped, without any
        // off-stage animation.
        if (assignedDuck && assignedDuck.taskManager.currentTask.target != this)
        {
            Debug.LogError($"Something has gone wrong with stage unassigning. Actual target {assignedDuck.taskManager.currentTask.target} duck {assignedDuck.name}", assignedDuck);
            assignedDuck = null;
        }

        // Drives the stage animator only while a performer is assigned and has finished climbing
        // on.
        var onStage1 = assignedDuck && onStage;
        animator.SetBool(onStageAnimationInt, onStage1);
        if (onStage1)
        {
            bool allChairsAreEmpty = true;
            foreach (var stageChair in stageChairs)
            {
                if (stageChair.HasAssignedDuck())
                {
                    allChairsAreEmpty = false;
                }
            }
            if (allChairsAreEmpty)
            {
                emptyTimer += 2 * Time.deltaTime;
            }
            else
            {
                emptyTimer = 0;
            }
        }
        else
        {
            // With no performer on stage, the timer drains at real time instead of being reset.
            emptyTimer -= Time.deltaTime;
        }
        emptyTimer = emptyTimer.Max(1);
    }

    protected override void Start()
    {
        base.Start();

        // Chairs need the stage's grid to find their work positions.
        stageChairs.ForEach(x => { x.currentGrid = currentGrid; });
    }

    protected override void DuckInteractionSetup(DuckAI duckAI, bool directed, int extraData = -1)
    {
        if (isBuildingSiteActive)
        {
            AssignDuckToConstruction(duckAI, directed);
            return;
        }

        // Extra data -1 sends the duck to the performer spot. Any other value is a chair index,
        // and the duck walks to that chair, which then handles the interaction.
        if (extraData == -1)
        {
            duckAI.movement.StartMoving(GetWorkPositions(), directed, () =>
            {
                DuckInteract(duckAI, directed, extraData);
            }, this, extraData);
            return;
        }

        var stageChair = stageChairs[extraData];
        duckAI.movement.StartMoving(stageChair.GetWorkPositions(), directed, () =>
        {
            stageChair.DuckInteract(duckAI, directed);
        }, stageChair, extraData);


    }

    protected override void DuckInteract(DuckAI duckAI, bool directed, int extraData = -1)
    {
        base.DuckInteract(duckAI, directed, extraData);
        emptyTimer = 0;
        // Only a TalkativeAIDuck can perform. Any other duck is interacted with by the base and
        // goes no further.
        if (assignedDuck is not TalkativeAIDuck duck)
        {
            return;
        }

        duck.taskManager.StartAction(DuckAI.State.Speaking, directed, this);
        // After the jump, talking starts. Its callback gets the thought positivity and teaches
        // every chair duck that is a TalkativeAIDuck in the Listening state. The callback does
        // nothing if the performer has been destroyed or no such listener exists.
        AnimateOnStage(duckAI, () => duck.StartTalking(thoughPositivity =>
        {
            if (!duck)
            {
                return;
            }

            var speakableDucks = stageChairs
                .Where(x => x.assignedDuck && x.assignedDuck.state == DuckAI.State.Listening && x.assignedDuck is TalkativeAIDuck)
                .Select(x => x.assignedDuck as TalkativeAIDuck)
                .ToList();
            if (speakableDucks.Count == 0)
            {
                return;
            }

            duck.Teach(speakableDucks, thoughPositivity);
        }));
    }

    public void AnimateOnStage(DuckAI duckAI, System.Action after)
    {
        var originalPosition = duckAI.GetTransform().position;
        Co.Animate(0.2f, (f) =>
        {
            duckAI.avatar.GetComponent<DuckAnimation>().Jump(DuckAnimation.Direction.South);
        })
        .Animate(0.2f, (f) =>
        {
            duckAI.GetTransform().position = jumpArc.Evaluate(f) * Vector3.up + f.Lerp(originalPosition, performerLocation.position);
        })
        .Then(after);

        // The facing is set at once, while onStage only becomes true after the animation has been
        // scheduled.
        duckAI.GetTransform().rotation = performerLocation.transform.rotation;
        onStage = true;
    }

    public void AnimateOffStage(DuckAI duckAI, Vector3 newPosition)
    {
        onStage = false;
        // Records the leaving performer so GetBestInteractable does not pick it again straight
        // away.
        oldDuckId = duckAI.GetDuck().id;
        var dir = (newPosition - performerLocation.position).GetDirection();

        Co.Animate(0.2f, (f) =>
        {
            duckAI.avatar.GetComponent<DuckAnimation>().Jump(dir);
        })
        .Animate(0.2f, (f) =>
        {
            duckAI.GetTransform().position = jumpArc.Evaluate(f) * Vector3.up + f.Lerp(performerLocation.position, newPosition);

        })
        .Then(() =>
        {
            duckAI.movement.duckAIMovementControl.AlignToGrid(duckAI.GetTransform().position.ConvertToVector2Int());
        });

        duckAI.GetTransform().LookAt(newPosition);
    }

    public override void UnAssignDuck()
    {
        // During construction, or while a building-site duck exists, the construction duck is
        // released by the base.
        if (isBuildingSiteActive || (buildingSite && buildingSite.buildingSiteDuck))
        {
            base.UnAssignDuck();
            return;
        }
        // This path assumes a performer is assigned, because assignedDuck is used without a null
        // check.
        assignedDuck.duckAISpeech.StopTalking();
        if (onStage)
        {
            // The duck is kept in a local because assignedDuck is cleared before the off-stage
            // animation runs.
            DuckAI duckAI = assignedDuck;
            assignedDuck = null;
            AnimateOffStage(duckAI, duckAI.movement.duckAIMovementControl.GetGroundPosition(duckAI.movement.GetClosestGridPosition().worldPosition));

        }
        else
        {
            oldDuckId = -1;
            assignedDuck = null;
        }
    }

    public override void SetAssignedDuck(DuckAI duckAI)
    {
        if (assignedDuck != duckAI && assignedDuck)
        {
            UnAssignDuck();
        }

        base.SetAssignedDuck(duckAI);
    }

    public override bool HasAssignedDuck(DuckAI duckAI = null)
    {
        if (isBuildingSiteActive)
        {
            return base.HasAssignedDuck(duckAI);
        }

        // Reports the stage as full only when every chair is held by a duck other than duckAI. A
        // duck that is already the performer gets false.
        if (duckAI != null && assignedDuck == duckAI)
        {
            return false;
        }

        foreach (var seat in stageChairs)
        {
            if (!seat.HasAssignedDuck(duckAI))
            {
                return false;
            }
        }
        return true;
    }

    public override FlockNeed GetFlockNeed()
    {
        if (isBuildingSiteActive)
        {
            return base.GetFlockNeed();
        }

        return FlockNeed.Speaking;
    }

    public bool GetBestInteractable(DuckAI duckAI, out int extraData, out float statDifference)
    {
        extraData = -1;
        statDifference = 0;

        // The duck may perform if the performer spot is empty or already holds this duck.
        var equalDuck = !assignedDuck || assignedDuck == duckAI;
        if (oldDuckId != -1)
        {
            if (duckAI.GetDuck().id == oldDuckId)
            {
                return false;
            }
        }
        if (equalDuck)
        {
            // Performer score: the value from CanDuckTeach minus emptyTimer, so a stage left with
            // empty chairs for longer scores lower.
            bool canTeach = TheFlockManager.instance.CanDuckTeach(duckAI, out statDifference);
            statDifference -= emptyTimer;
            return canTeach;
        }

        // With another performer present, the candidate is scored as a listener by its skill
        // difference against the performer. It must be positive: for example, a difference of 2
        // with a chair whose emptyTimer is 0.5 gives 1.5.
        statDifference = GetAssignedDuck().GetDuck().stats.GetSkillDifference(duckAI.GetDuck().stats);
        if (statDifference <= 0) //If duck is worse than assigned duck, don't bother
        {
            return false;
        }
        // The first chair not held by another duck is returned as extra data. If every chair is
        // taken, the duck is not placed.
        foreach (var stageChair in stageChairs)
        {
            if (!stageChair.HasAssignedDuck(duckAI))
            {
                statDifference -= stageChair.emptyTimer;
                extraData = stageChair.id;
                return true;
            }
        }
        return false;
    }
}
