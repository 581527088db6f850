/*
 * A toilet building that hides a duck inside, counts it as a toilet use after toiletLength
 * seconds, and can break. From the fifth use on, each finished use has a breakChance of breaking
 * it. A duck arriving at a broken toilet without a plunger triggers a search: it sends the duck to
 * a janitor station that has a plunger, or makes another duck drop its plunger. A duck carrying a
 * plunger uses the broken toilet, and finishing that visit repairs it. The state and door position
 * are saved and restored through GetObjectState and SetObjectState.
 */
using System;
using System.Linq;
using UI;
using UI.Notifications;
using UnityEngine;
using Mivoza;

public class ToiletFlockObject : InteractiveFlockObject
{
    /// <summary>
    /// The aliases share Working's value, so they save as the same number and compare equal to it.
    /// </summary>
    public enum State
    {
        Working,
        Broken,
        // the names the janitor and the AI use for a working toilet
        Open = Working,
        Fine = Working
    }

    [Space(10)] public float toiletLength = 0;
    public Animator buildingAnimator;
    public AnimationCurve toiletDoorOpen;
    public AnimationCurve toiletDoorClose;
    public GameObject toiletDoor;

    /// <summary>
    /// Seconds the current duck has been inside. It is reset whenever no duck is on the toilet and
    /// after each finished use.
    /// </summary>
    [SerializeField] private float toiletTimer = 0;
    [SerializeField] private bool duckOnToilet;
    /// <summary>
    /// Probability per finished use, once usesCount has reached 5, that the toilet breaks.
    /// </summary>
    private readonly float breakChance = 0.2f;
    private int usesCount = 0;
    /// <summary>
    /// Guards the door animations so repeated open or close calls do not restart them.
    /// </summary>
    private bool doorOpen;

    public ParticleSystem brokenParticleSystem;
    public State state;

    protected override void DuckInteract(DuckAI duckAI, bool directed, int extraData = -1)
    {
        base.DuckInteract(duckAI, directed, extraData);
        // A broken toilet turns away any duck not holding a plunger and starts a plunger search
        // for it instead.
        if (state == State.Broken && duckAI.cropTool?.type != Tool.ToolType.Plunger)
        {
            HandleJanitorSearch(directed);
            return;
        }

        assignedDuck.taskManager.StartAction(DuckAI.State.Toilet, directed, this);
        // The duck is hidden and the door closed for the visit. Update then times the visit
        // through duckOnToilet.
        assignedDuck.SetDuckVisibility(false);
        duckOnToilet = true;
        buildingAnimator.CrossFadeInFixedTime("Wiggle", 0.2f);
        CloseDoor();
    }

    public override void ConstructionFinished()
    {
        base.ConstructionFinished();
        OpenDoor();
    }

    public override void UnAssignDuck()
    {
        if (isBuildingSiteActive || (buildingSite && buildingSite.buildingSiteDuck))
        {
            base.UnAssignDuck();
            return;
        }

        // The cast assumes a duck on the toilet is a TalkativeAIDuck.
        if (duckOnToilet)
        {
            ((TalkativeAIDuck)assignedDuck).SetIsBusy(1);
        }

        assignedDuck.SetDuckVisibility(true);
        duckOnToilet = false;
        // A broken toilet keeps its door shut when the duck leaves.
        if (state == State.Working)
        {
            OpenDoor();
        }

        buildingAnimator.CrossFadeInFixedTime("Still", 0.2f);
        base.UnAssignDuck();
    }

    private void OpenDoor()
    {
        if (doorOpen)
        {
            return;
        }

        doorOpen = true;

        Co.Animate(0.3f, (f) =>
        {
            // The door yaw is 360 minus the curve times 160, so a curve value of 0 gives 360
            // degrees and 1 gives 200.
            toiletDoor.transform.localEulerAngles = new Vector3(0, 360 - toiletDoorOpen.Evaluate(f) * 160, 0);
        });
    }

    private void CloseDoor()
    {
        if (!doorOpen)
        {
            return;
        }

        doorOpen = false;
        Co.Animate(0.3f, (f) =>
        {
            toiletDoor.transform.localEulerAngles = new Vector3(0, 360 - toiletDoorClose.Evaluate(f) * 160, 0);
        });
    }

    /// <summary>
    /// Saves the state as its integer together with the current game time.
    /// </summary>
    public override (int, float) GetObjectState() => ((int)state, SaveData.profile.gameTime);

    public override int GetUses()
    {
        return usesCount;
    }

    protected void Update()
    {
        // The broken particles are kept in step with the state every frame.
        if (state == State.Broken && !brokenParticleSystem.isPlaying)
        {
            brokenParticleSystem.Play();
        }

        if (state == State.Working && brokenParticleSystem.isPlaying)
        {
            brokenParticleSystem.Stop();
        }

        // All visit timing below needs a duck inside. Otherwise the timer stays at zero.
        if (!duckOnToilet)
        {
            toiletTimer = 0;
            return;
        }

        // Sanity checks: a visit with no duck, or a duck whose task targets something else, is
        // ended without counting a use.
        if (duckOnToilet && !assignedDuck)
        {
            Debug.LogError("Missing duck assigned duck missing");
            duckOnToilet = false;
            buildingAnimator.CrossFadeInFixedTime("Still", 0.2f);
            return;
        }

        if (assignedDuck && assignedDuck.taskManager.currentTask.target && assignedDuck.taskManager.currentTask.target != this)
        {
            Debug.LogError($"Something went wrong un-assigning duck from toilet. Duck {assignedDuck.name} target {assignedDuck.taskManager.currentTask.target}");
            if (duckOnToilet)
            {
                duckOnToilet = false;
                buildingAnimator.CrossFadeInFixedTime("Still", 0.2f);
                return;
            }
        }

        toiletTimer += Time.deltaTime;
        if (toiletTimer < toiletLength)
        {
            return;
        }

        // A finished visit adds one toilet to the duck's attributes and makes the toilet unusable
        // for one second. The duck stays inside, so the timer starts a new visit.
        toiletTimer = 0;
        assignedDuck.GetDuck().attributes.AddToilet(1);
        isUsable = false;
        Co.Wait(1).Then(() => { isUsable = true; });
        // This branch is reached only by a plunger-carrying duck, so the visit repairs the toilet
        // and restarts the use count.
        if (state == State.Broken)
        {
            state = State.Working;
            usesCount = 0;
            SaveFlockObject();
            return;
        }

        usesCount++;
        // Uses 1 to 4 never break the toilet. usesCount is not reset on a normal use, so every use
        // from the fifth on rolls the 20% chance until a break and repair reset it.
        if (usesCount < 5)
        {
            return;
        }

        if (UnityEngine.Random.Range(0f, 1f) < breakChance)
        {
            CloseDoor();
            state = State.Broken;

            // The no-janitor notification is pushed only when no saved flock object has the Misc
            // category and id 1.
            if (!SaveData.profile.theFlock.serialisedFlockObjects.Any(obj => obj.category == UpgradeManager.UpgradeUICategory.Misc && obj.id == 1))
            {
                NotificationsManager.instance.PushNotificationImmediately(NotificationData.NotificationType.ToiletBrokenNoJanitor);
            }
        }

        SaveFlockObject();
    }

    public void Break()
    {
        state = State.Broken;
        CloseDoor();
        SaveFlockObject();
    }

    public override void SetObjectState(int value, float timeSinceLastOpen)
    {
        base.SetObjectState(value, timeSinceLastOpen);
        // Restoring a saved state also sets the door: shut when broken, open otherwise.
        state = (State)value;
        if (state == State.Broken)
        {
            CloseDoor();
        }
        else
        {
            OpenDoor();
        }
    }

    /// <summary>
    /// Blocks new ducks for the given number of seconds, used when no plunger can be found.
    /// </summary>
    void SetUnusableTimer(float time)
    {
        Debug.Log("SEt unusable");
        isUsable = false;
        Co.Wait(time).Then(() => { isUsable = true; });
    }

    private void HandleJanitorSearch(bool directed)
    {
        //Are there any janitor station buildings with plunger available
        if (!UpgradeManager.TryFindSpawnedBuildings(out System.Collections.Generic.List<JanitorStation> janitorStations, false))
        {
            SetUnusableTimer(5);
            return;
        }

        foreach (var janitorStation in janitorStations)
        {
            if (!janitorStation.HasToolAvailable(Tool.ToolType.Plunger))
            {
                continue;
            }
            var _assignedDuck = assignedDuck; //Need to hang on to it, cus UnAssign being called currently
            // The duck is sent to the station with extra data 4 after 0.5 s, and the station is
            // told to return it to this toilet.
            _ = Co.Wait(0.5f).Then(() =>
            {
                janitorStation.SetReturnObject(this, _assignedDuck);
                janitorStation.AIDuckInteract(_assignedDuck, directed, 4);
            });
            return;
        }

        //Otherwise can we steal a plunger from a duck
        foreach (var duckAI in TheFlockManager.instance.duckAIs)
        {
            // Only a non-directed duck, other than this toilet's own duck, that holds a plunger is
            // made to drop it. The search then runs again.
            if (duckAI == assignedDuck || duckAI.cropTool == null || duckAI.taskManager.currentTask.wasDirected || duckAI.cropTool.type != Tool.ToolType.Plunger)
            {
                continue;
            }

            duckAI.AttemptToDropItems();
            HandleJanitorSearch(directed);
            return;
        }

        SetUnusableTimer(5);
    }

    public override FlockNeed GetFlockNeed()
    {
        if (!isBuildingSiteActive)
        {
            return FlockNeed.Toilet;
        }

        return FlockNeed.Construction;
    }

    public override void Click()
    {
        // While directing a duck, the base click is skipped unless construction is active. The
        // context menu is still shown.
        if (TheFlockManager.instance.state != TheFlockManager.State.Directing || isBuildingSiteActive)
        {
            base.Click();
        }

        // An empty toilet offers Edit. An occupied one offers Kick Out, which sends the duck
        // moving on a directed order. Each menu gets a condition on the occupancy.
        if (!duckOnToilet)
        {
            ContextMenu.Show(transform.position + Vector3.up, name, () => duckOnToilet, ("Edit", () => OpenEditMenu(transform.position + Vector3.up, true)));
            return;
        }

        ContextMenu.Show(transform.position + Vector3.up, name, () => !duckOnToilet || !assignedDuck, ("Kick Out", () =>
        {
            assignedDuck.movement.StartMoving(true);
        }));
    }

    public override void MouseEnter()
    {
        GetComponentInChildren<DrawHighlight>().WhiteHighlight();
    }

    public override void MouseExit()
    {
        GetComponentInChildren<DrawHighlight>().RemoveWhiteHighlight();
    }
}
