/*
 * Controls one AI-driven duck in the scene. SpawnDuck loads the duck's data and builds new
 * path-finding, movement and task-manager objects. After that, Update runs every frame: it sets
 * collider layers from the sleep state, forces sleep when sleepiness runs out, checks whether the
 * current task should be kept or replaced, and shows or hides the held-tool sprites. The task
 * check goes through HandleLiveDecisionMaking. It tests, in order, for a vanished target, a
 * different best choice from decisionMaking, and a target that is assigned or has dropped off the
 * utility list; each ends in Movement.StartMoving choosing new work. internalStop, set by
 * StopAnimation, pauses both the sleep check and live decision making, and AttemptToDropItems
 * hands carried tools and seeds back to sheds, janitor stations, seed boxes or the inventory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using Mivoza;
using static Mivoza.Co;
using Debug = UnityEngine.Debug;
[SuppressMessage("ReSharper", "Unity.PerformanceCriticalCodeInvocation")]
public class DuckAI : AIDuckInteractable {
    /// <summary>
    /// Caps how many utility entries the gizmo label lists. The limit is checked after an entry is
    /// added, so 3 shows three entries and 0 still shows one.
    /// </summary>
    [Range(0, 6)] public int debugTaskShow = 3;
    /// <summary>
    /// Kept in step with the shadow and render layers by SetDuckVisibility.
    /// </summary>
    public bool isDuckVisible;

    public Transform backHandItem;
    public Transform frontHandItem;

    /// <summary>
    /// The duck's current activity. ResetStates sets it to Stopped, and IsBusy, Update and
    /// TaskRubbishOrStolen read it.
    /// </summary>
    public State state;

    public GameObject shadow;

    public bool debugAiCalculator;
    public bool debugTaskSwitching;
    public bool debugTaskManager;
    public bool showPathCalculations;
    /// <summary>
    /// Copy of IsBusy(false) refreshed each Update so it can be watched in the inspector.
    /// </summary>
    public bool debugIsBusy;

    public DecisionMaking decisionMaking;
    public Movement movement;
    /// <summary>
    /// Created fresh in UpdateParts during SpawnDuck. Update reads taskManager, so the duck must be
    /// spawned before Update runs.
    /// </summary>
    internal PathFinding pathFinding;
    internal TaskManager taskManager;
    /// <summary>
    /// Update fills this each frame from the current task's target; it is null when that target has
    /// been destroyed.
    /// </summary>
    [Obsolete]
    public GameObject target;

    public GameObject sleepingCollider;
    public GameObject capsuleCollider;

    /// <summary>
    /// Debug data drawn by OnDrawGizmos when showPathCalculations is on. Each label prints Item4,
    /// Item3, Item2 and Item1 as T, D, H and C, and Item5 turns the label red instead of blue.
    /// </summary>
    public Dictionary<Vector3, (float, float, float, float, bool)> pathScore = new();
    internal Seed seed;
    [SerializeReference]
    internal Tool cropTool;
    
    internal Avatar avatar;
    internal DuckAISpeech duckAISpeech;
    [NonSerialized]
    protected internal Duck duck;
    /// <summary>
    /// Transform of the child rigidbody, not of this component. Position, facing and distance
    /// checks all use it.
    /// </summary>
    protected Transform duckTransform;
    NeedsManager needsManager;
    Rigidbody rigidbody;
    DuckAIMovementControl duckAIMovementControl;
    Routine waitRoutine = null;

    [Header("WaterCan")]
    public GameObject waterObjectFront;
    public GameObject waterObjectBack;
    public GameObject waterObjectFrontFront;
    public GameObject waterObjectBackBack;
    /// <summary>
    /// Watering-can animation frames, indexed by frame number and chosen by cropTool.level (0
    /// rotten, 1 normal, 2 gold).
    /// </summary>
    public Sprite[] rotten;
    public Sprite[] normal;
    public Sprite[] gold;
    
    [Header("Rake")]
    public GameObject rakeObjectFront;
    public GameObject rakeObjectBack;
    public GameObject rakeObjectFrontFront;
    public GameObject rakeObjectBackBack;
    
    [Header("Gloves")]
    public GameObject glovesObjectFront;
    public GameObject glovesObjectBack;
    public GameObject glovesObjectFrontFront;
    public GameObject glovesObjectBackBack;
    
    [Header("Plunger")]
    public GameObject plungerObjectFront;
    public GameObject plungerObjectBack;
    public GameObject plungerObjectFrontFront;
    public GameObject plungerObjectBackBack;
    
    [Header("Animation Items")]
    [Unity.VisualScripting.Serialize]
    public Tool pickaxe;
    [Unity.VisualScripting.Serialize]
    public Tool hatchet;
    [Unity.VisualScripting.Serialize]
    public Tool hammer;
    [Unity.VisualScripting.Serialize]
    public Tool gloves;
    
    /// <summary>
    /// The left sprite shows hatchet, pickaxe or hammer for work animations; the right sprite shows
    /// watering-can frames.
    /// </summary>
    public SpriteRenderer leftItemSprite;
    public SpriteRenderer rightItemSprite;

    public ParticleSystem sleepingParticleSystem;
    /// <summary>
    /// When true, Update skips the sleep check and live decision making, and IsBusy reports busy.
    /// </summary>
    internal bool internalStop;

    /// <summary>
    /// Caches sibling and child components. The rigidbody search includes inactive children, and
    /// its transform becomes the moving body.
    /// </summary>
    void Awake() {
        duckAIMovementControl = GetComponent<DuckAIMovementControl>();
        avatar = GetComponentInChildren<Avatar>();
        duckAISpeech = GetComponentInChildren<DuckAISpeech>();
        rigidbody = GetComponentInChildren<Rigidbody>(true);
        needsManager = GetComponent<NeedsManager>();
        duckTransform = rigidbody.transform;
        isDuckVisible = true;

    }
    /// <summary>
    /// Writes one sprite to all four facing variants so the tool looks the same whichever way the
    /// duck faces. The three setters below follow the same pattern.
    /// </summary>
    public void SetRakeSprite(Sprite sprite) {
        rakeObjectFront.GetComponent<SpriteRenderer>().sprite = sprite;
        rakeObjectBack.GetComponent<SpriteRenderer>().sprite = sprite;
        rakeObjectBackBack.GetComponent<SpriteRenderer>().sprite = sprite;
        rakeObjectFrontFront.GetComponent<SpriteRenderer>().sprite = sprite;
    }
    public void SetWaterCanSprite(Sprite sprite)
    {
        waterObjectFront.GetComponent<SpriteRenderer>().sprite = sprite;
        waterObjectBack.GetComponent<SpriteRenderer>().sprite = sprite;
        waterObjectBackBack.GetComponent<SpriteRenderer>().sprite = sprite;
        waterObjectFrontFront.GetComponent<SpriteRenderer>().sprite = sprite;
    }
    public void SetGlovesSprite(Sprite sprite)
    {
        glovesObjectFront.GetComponent<SpriteRenderer>().sprite = sprite;
        glovesObjectBack.GetComponent<SpriteRenderer>().sprite = sprite;
        glovesObjectBackBack.GetComponent<SpriteRenderer>().sprite = sprite;
        glovesObjectFrontFront.GetComponent<SpriteRenderer>().sprite = sprite;
    }
    
    public void SetPlungerSprite(Sprite sprite)
    {
        plungerObjectFront.GetComponent<SpriteRenderer>().sprite = sprite;
        plungerObjectBack.GetComponent<SpriteRenderer>().sprite = sprite;
        plungerObjectBackBack.GetComponent<SpriteRenderer>().sprite = sprite;
        plungerObjectFrontFront.GetComponent<SpriteRenderer>().sprite = sprite;
    }
    
    public void SetHammerSprite()
    {
        leftItemSprite.sprite = hammer.GetSprite();
    }
    
    public void SetHatchetSprite()
    {
        leftItemSprite.sprite = hatchet.GetSprite();
    }
    
    public void SetPickaxeSprite()
    {
        leftItemSprite.sprite = pickaxe.GetSprite();
    }
    /// <summary>
    /// Unlike the hatchet, pickaxe and hammer setters, this sets the four glove objects, not the
    /// left-hand sprite.
    /// </summary>
    public void SetGlovesSprite()
    {
        SetGlovesSprite(gloves.GetSprite());
    }
    /// <summary>
    /// value is a frame index into the array for the tool's level; for example level 2 and value 3
    /// gives gold[3]. Any other level keeps the current sprite. Needs cropTool to be set.
    /// </summary>
    public void SetWaterCanAnimationSprite(int value)
    {
        rightItemSprite.sprite = cropTool.level switch
        {
            0 =>rotten[value],
            1 => normal[value],
            2 => gold[value],
            _ => rightItemSprite.sprite
        };

    }
    public void SetCropTool(Tool inCropTool) {
        cropTool = inCropTool;
        
        RefreshCropToolSprite();
    }
    /// <summary>
    /// First sets the left-hand sprite for the chopping, mining, building or plucking animation.
    /// Then, if a tool is carried, reskins the four-object group that matches its type; other tool
    /// types change nothing here.
    /// </summary>
    public void RefreshCropToolSprite()
    {
            if (movement.duckAIMovementControl.aiAnimationControl.state == DuckAIAnimationControl.State.Chopping)
            {
                SetHatchetSprite();
            }
            else if (movement.duckAIMovementControl.aiAnimationControl.state == DuckAIAnimationControl.State.Mining)
            {
                SetPickaxeSprite();
            }
            else if (movement.duckAIMovementControl.aiAnimationControl.state == DuckAIAnimationControl.State.Building)
            {
                SetHammerSprite();
            }else if (movement.duckAIMovementControl.aiAnimationControl.state == DuckAIAnimationControl.State.Plucking)
            {
                SetGlovesSprite();
            }

            if (cropTool == null) return;

            switch (cropTool.type)
            {
                case Tool.ToolType.WateringCan:
                    SetWaterCanSprite(cropTool.GetSprite());
                    break;
                case Tool.ToolType.Gloves:
                    SetGlovesSprite(cropTool.GetSprite());
                    break;
                case Tool.ToolType.Rake:
                    SetRakeSprite(cropTool.GetSprite());
                    break;
                case Tool.ToolType.Plunger:
                    SetPlungerSprite(cropTool.GetSprite());
                    break;
            }
    }

    /// <summary>
    /// Toggles only the rake objects; Update uses it for both rake and plunger tools.
    /// </summary>
    void SetRakePlungerActive(bool value) {
        rakeObjectFront.SetActive(value);
        rakeObjectBack.SetActive(value);
        rakeObjectBackBack.SetActive(value);
        rakeObjectFrontFront.SetActive(value);
    }
    void SetWaterCanActive(bool value) {
        waterObjectFront.SetActive(value);
        waterObjectBack.SetActive(value);
        waterObjectBackBack.SetActive(value);
        waterObjectFrontFront.SetActive(value);
    }
    void SetGlovesActive(bool value)
    {
        glovesObjectFront.SetActive(value);
        glovesObjectBack.SetActive(value);
        glovesObjectBackBack.SetActive(value);
        glovesObjectFrontFront.SetActive(value);
    }

    
    protected virtual void Update() {
        // Counts the duck menu focus as busy, unlike the default IsBusy call.
        debugIsBusy = IsBusy(false);
        if (taskManager.currentTask != null) {
                target = taskManager.currentTask.target
                    ? taskManager.currentTask.target.gameObject
                    : null;
        }

        // Asleep indoors hides both colliders. Otherwise fellAsleepOutside decides: if true, the
        // sleeping collider goes on the Duck layer and the capsule is hidden; if false, the
        // reverse.
        if (state == State.Sleeping && !needsManager.fellAsleepOutside) {
            sleepingCollider.layer = LayerMask.NameToLayer("Hidden");
            capsuleCollider.layer = LayerMask.NameToLayer("Hidden");
        } else {
            sleepingCollider.layer = needsManager.fellAsleepOutside? LayerMask.NameToLayer("Duck") : LayerMask.NameToLayer("Hidden");
            capsuleCollider.layer = needsManager.fellAsleepOutside? LayerMask.NameToLayer("Hidden") : LayerMask.NameToLayer("Duck");
        }

        if (!internalStop) {
            // Sleepiness at or below 0.001 on an idle duck starts sleep where it stands. The
            // stricter IsTired threshold is 0.05.
            if (duck.attributes.sleepiness <= 0.001f && !IsBusy(false)) {
                needsManager.fellAsleepOutside = true;
                sleepingParticleSystem.Play();
                taskManager.StartAction(State.Sleeping, true, this, -1);
            }

            HandleLiveDecisionMaking();
        }

        // A carried tool is dropped once the task target is anything other than a farming patch,
        // gardener's shed, janitor station or toilet.
        if (cropTool != null && taskManager.currentTask != null && taskManager.currentTask.target &&
            taskManager.currentTask.target is not FarmingPatchFlockObject &&
            taskManager.currentTask.target is not GardenersShed && taskManager.currentTask.target is not JanitorStation && taskManager.currentTask.target is not ToiletFlockObject) {
            AttemptToDropItems();
        }

        // The watering can is hidden every frame and shown again below only while roaming, direct
        // or stopped.
        SetWaterCanActive(false);
        SetRakePlungerActive(cropTool != null && (cropTool.type == Tool.ToolType.Rake || cropTool.type == Tool.ToolType.Plunger));
        // This reads as (gloves carried) or (plucking), so gloves show while plucking even with no
        // tool.
        SetGlovesActive(cropTool != null && cropTool.type == Tool.ToolType.Gloves || state == State.Plucking);
        
        if (cropTool != null)
        {
            switch (state)
            {
                case State.Roaming:
                case State.Direct:
                case State.Stopped:
                    if (cropTool.type == Tool.ToolType.WateringCan)
                    {
                        SetWaterCanActive(true);
                    }

                    break;
            }
        }
    }
    /// <summary>
    /// Runs only in play mode. It labels the top utility choices and, optionally, the path scores
    /// above the duck.
    /// </summary>
    void OnDrawGizmos() {
        if (!Application.isPlaying) {
            return;
        }

        Gizmos.color = Color.red;
        var text = "";
        if (decisionMaking.state == DecisionMaking.AIState.Stopped) {
            text = "Stopped \n";
        }

        var showTotal = 0;
        var items = decisionMaking.GetUtilityItems();
        if (items.Count == 0) {
            text += "Nothing found";
        } else {
            foreach (var flockUtilityObject in items) {
                showTotal++;
                text +=
                    $"{flockUtilityObject.flockObject.gameObject.name} : {flockUtilityObject.score:F2} : {flockUtilityObject.flockObject.GetFlockNeed()} \n";
                if (showTotal >= debugTaskShow) {
                    break;
                }
            }
        }

        if (showPathCalculations) {
            foreach (var pair in pathScore) {
                    GizmosExtensions.DrawLabel(
                        $"T{pair.Value.Item4} D{pair.Value.Item3} H{pair.Value.Item2} C{pair.Value.Item1}", pair.Key + Vector3.up,
                        16, pair.Value.Item5 ? "red" : "blue");
                }
            }

        Gizmos.color = Color.white;
        GizmosExtensions.DrawLabel(text, GetTransform().transform.position + Vector3.up, 16, "white");
    }

    /// <summary>
    /// Returns early when there is no task or the duck is off the main grid. A running AI on an
    /// undirected task checks, in order, for a destroyed target, a better task, then an assigned or
    /// dropped target, and stops at the first one that acts. Otherwise, a target that can no longer
    /// be used forces a timed wait. A target whose HasAssignedDuck(this) returns true restarts
    /// movement.
    /// </summary>
    void HandleLiveDecisionMaking() {
        var bestInteractable = decisionMaking.GetBestInteractable();
        if (taskManager.currentTask == null || movement.isOffMainGrid) {
            return;
        }

        if (decisionMaking.state == DecisionMaking.AIState.Running && !taskManager.currentTask.wasDirected) {
            if (TargetDestroyed()) {
                return;
            }

            if (BetterTaskFound(bestInteractable)) {
                return;
            }

            TaskRubbishOrStolen();
            return;
        }

        // Stairs, paths, decorations, coin machines and enterable objects that can be entered now
        // are exempt. Any other target that cannot interact, or whose need differs from the need
        // at task start, triggers the wait.
        if (taskManager.currentTask.target &&
            taskManager.currentTask.target is not CastleStairs &&
            taskManager.currentTask.target is not FlockPath &&
            taskManager.currentTask.target is not InteractiveDecoration &&
            (!taskManager.currentTask.target.canInteract ||
             taskManager.currentTask.target.GetFlockNeed() != taskManager.originalFlockNeed) &&
            !(taskManager.currentTask.target is EnterableFlockObject enterable && enterable.CanEnter()) &&
            taskManager.currentTask.target is not JellyCoinMachine) {
            Debug.Log("Force wait start moving " + duck.name);
            movement.StartMoving(true);
            return;
        }

        if (taskManager.currentTask.target && taskManager.currentTask.target.HasAssignedDuck(this)) {
            Debug.Log("New start moving " + duck.name);
            movement.StartMoving();
        }
    }

    /// <summary>
    /// Returns true when it restarted movement; the caller returns either way. The task is kept
    /// while talking to a talkative duck, while listening, while the target is still in the utility
    /// list, or while on a stage chair when any stage is listed.
    /// </summary>
    bool TaskRubbishOrStolen() {
        if (taskManager.currentTask.target) {
            if (taskManager.currentTask.target.HasAssignedDuck(this)) {
                if (debugTaskSwitching) {
                    Debug.Log($"Stolen {name} previous {taskManager.currentTask.target.gameObject.name}", taskManager.currentTask.target.gameObject);
                }

                AttemptToDropItems();
                movement.StartMoving();
                return true;
            }

            if (state == State.Stopped && taskManager.currentTask != null) {
                if (taskManager.currentTask.target && taskManager.currentTask.target is TalkativeAIDuck) {
                    return false;
                }
            }

            if (state == State.Listening) {
                return false;
            }

            foreach (var flockUtilityObject in decisionMaking.utilityItems) {
                if (flockUtilityObject.flockObject == taskManager.currentTask.target) {
                    return false;
                }

                if (flockUtilityObject.flockObject is StageFlockObject &&
                    taskManager.currentTask.target is StageChair) {
                    return false;
                }
            }


            if (debugTaskSwitching) {
                decisionMaking.utilityItems.ForEach(x => SingularityGroup.HotReload.Log.Debug(x.flockObject.gameObject.name));
                Debug.Log($"No longer usable {name} target {taskManager.currentTask.target}" , gameObject);
            }

            movement.StartMoving();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Compares whether the target still exists with taskManager.hadTarget. For example, a task
    /// that had a target whose object is now destroyed gives false != true and restarts movement.
    /// </summary>
    bool TargetDestroyed() {
        if ((bool)taskManager.currentTask.target != taskManager.hadTarget) {
            if (debugTaskSwitching) {
                Debug.Log($"Destroyed {taskManager.currentTask.target} : {name}", gameObject);
            }
            movement.StartMoving();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Checks twice. If the best choice differs from the current task, utilities are recalculated
    /// and the best is fetched again, and the duck switches only if it still differs.
    /// </summary>
    bool BetterTaskFound(FlockUtilityObject bestInteractable) {
        if (bestInteractable != null &&
            IsCurrentChoiceBad(bestInteractable.flockObject, bestInteractable.extraData)) {
            decisionMaking.CalculateUtilities(ShouldWeUseTarget(bestInteractable.flockObject, bestInteractable.extraData));
            bestInteractable = decisionMaking.GetBestInteractable();
            if (bestInteractable != null &&
                IsCurrentChoiceBad(bestInteractable.flockObject, bestInteractable.extraData)) {
                if (debugTaskSwitching) {
                    Debug.Log(
                        $"Better task found: {bestInteractable.flockObject.name} | {bestInteractable.extraData} old {taskManager.currentTask.target} | {taskManager.currentTask.extraData} || {gameObject.name}");
                }

                bestInteractable.flockObject.AIDuckInteract(this, false, bestInteractable.extraData);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True when the best object differs, or when the target's need has changed and the extra data
    /// differs as well.
    /// </summary>
    bool ShouldWeUseTarget(AIDuckInteractable bestInteractable, int extraData) {
        var changed = bestInteractable != taskManager.currentTask.target;
        var differentFlock =
            taskManager.currentTask.target?.GetFlockNeed() !=
            taskManager.originalFlockNeed && taskManager.currentTask.extraData != extraData;
        return changed || differentFlock;
    }

    /// <summary>
    /// For a stage versus a current stage chair, only the sign of extraData matters; for example 2
    /// against -1 counts as bad, and 2 against 0 does not. Otherwise a directed task is never bad.
    /// An undirected one is bad if the object, the need or the extra data differs.
    /// </summary>
    bool IsCurrentChoiceBad(AIDuckInteractable bestInteractable, int extraData) {
        if (bestInteractable is StageFlockObject && taskManager.currentTask.target is StageChair) {
            return !((extraData > -1) == (taskManager.currentTask.extraData > -1));
        }
        
        if(taskManager.currentTask.wasDirected)
            return false;

        var changed = bestInteractable != taskManager.currentTask.target;
        var differentFlock =
            taskManager.currentTask.target?.GetFlockNeed() !=
            taskManager.originalFlockNeed || taskManager.currentTask.extraData != extraData;
        return changed || differentFlock;
    }

    /// <summary>
    /// Moves the rigidbody and every avatar child, including inactive ones, between the Duck and
    /// Hidden layers, and turns the shadow on or off to match.
    /// </summary>
    public void SetDuckVisibility(bool value) {
        isDuckVisible = value;
        shadow.SetActive(value);
        rigidbody.gameObject.layer = value ? LayerMask.NameToLayer("Duck") : LayerMask.NameToLayer("Hidden");
        foreach (var renderTransform in avatar.gameObject.GetComponentsInChildren<Transform>(true)) {
            renderTransform.gameObject.layer = value ? LayerMask.NameToLayer("Duck") : LayerMask.NameToLayer("Hidden");
        }
    }

    /// <summary>
    /// The steps run in order: set the grid, bind the duck to movement control and needs, set
    /// appearance and camera-facing, then UpdateParts builds the helpers. Tutorial or school ducks
    /// stop here.
    /// </summary>
    public void SpawnDuck(Vector3 position, Duck inDuck, AIGrid spawnedGrid, bool addedFromRecruit = false) {
        currentGrid = spawnedGrid;
        var vectorPosition = position.ConvertToVector2Int();
        duckAIMovementControl.SetDuck(inDuck, vectorPosition);
        needsManager.SetDuck(inDuck, this);
        duck = inDuck;
        avatar.SetAppearance(inDuck.appearance);
        LookAt(CameraFinder.main.transform.position);
        duckTransform.position =  duckTransform.position.WithY(5);
        UpdateParts();
        currentGrid.UpdateDuckGrid();
        if (Tutorial.showTutorial || duck.isTrainingInSchool) {
            return;
        }
        // Recruited ducks, or ducks that are not at night and have sleepiness above 0.25, start
        // moving next frame. All others go to sleep at their house. For example, day with
        // sleepiness 0.2 still goes to the house. This path needs the house to have at least one
        // work position.
        if(addedFromRecruit || (TimeManager.instance.currentTime != TimeManager.DayPart.Night && duck.attributes.sleepiness > 0.25f))
        {
            WaitOneFrame().Then(()=> {
                movement.AlignToNewGrid(GetTransform().transform.position);
                if(decisionMaking.state == DecisionMaking.AIState.Running)
                    movement.StartMoving();
            });
        } else {
            WaitOneFrame().Then(() => {
                var house = ConstructionManager.instance.FindAssignedHouse(this);
                Debug.Log("Night time set up");
                movement.AlignToNewGrid(house.GetWorkPositions()[0].worldPosition);
                house.SetDuckToFallAsleep();
            });
        }
    }

    /// <summary>
    /// decisionMaking starts first. The three helpers are then replaced and started in dependency
    /// order, states are reset through the new movement object, and the utility-score coroutine
    /// starts last.
    /// </summary>
    void UpdateParts() {
        decisionMaking.Start(this);

        pathFinding = new PathFinding();
        movement = new Movement();
        taskManager = new TaskManager();

        pathFinding.Start(duckAIMovementControl);
        movement.Start(this, duckAIMovementControl, duckTransform, decisionMaking, taskManager);
        taskManager.Start(this, movement, duckAISpeech);
        
        ResetStates();
        
        StartCoroutine(decisionMaking.FindUtilityScores());
    }

    /// <summary>
    /// Guarded by internalStop, so repeated calls do nothing and StartAnimation undoes it.
    /// </summary>
    public void StopAnimation() {
        if (internalStop) return;

        internalStop = true;
        movement.duckAIMovementControl.aiAnimationControl.forcedAnimation = true;
    }

    public void StartAnimation() {
        if (!internalStop) return;

        internalStop = false;
        movement.duckAIMovementControl.aiAnimationControl.forcedAnimation = false;
    }

    public bool IsTired() {
        return duck.attributes.sleepiness < 0.05f;
    }
    
    void ResetStates() {
        state = State.Stopped;
        movement.state = Movement.MoveState.Stopped;
    }

    /// <summary>
    /// Directed tasks and internalStop always count as busy, and so does menu focus unless it is
    /// ignored (the default). A Stopped duck is free, and so is a roaming duck that is stopped or
    /// walking. Roaming while running, or any other state, is busy.
    /// </summary>
    public bool IsBusy(bool ignoreDuckMenu = true) {
        if (taskManager.IsTaskDirected() || internalStop) {
            return true;
        }

        if (!ignoreDuckMenu && TheFlockManager.instance.focussedDuck == this) {
            return true;
        }

        if (state == State.Stopped) {
            return false;
        }

        if (state == State.Roaming && movement.state is Movement.MoveState.Stopped or Movement.MoveState.Walking) {
            return false;
        }

        return true;
    }
    public void UpdateAppearance()
    {
        avatar.SetAppearance(duck.appearance);
    }
    public Transform GetTransform() {
        return duckTransform;
    }

    public Duck GetDuck() {
        return duck;
    }

    /// <summary>
    /// Faces the position but keeps only yaw, so the body never tilts.
    /// </summary>
    public void LookAt(Vector3 position) {
        duckTransform.LookAt(position);
        var euler = duckTransform.eulerAngles;
        euler.x = 0f;
        euler.z = 0f;
        duckTransform.eulerAngles = euler;
    }

    /// <summary>
    /// Only a talkative duck voices thoughts; a plain DuckAI keeps them to itself.
    /// </summary>
    public virtual void HaveThought(TalkativeAIDuck.ThoughtType thoughtType, string customText = null, bool showBubble = true, bool checkCooldown = true) {
    }

    public void AddNeedData(FlockNeed flockNeed, float value) {
        needsManager.AddNeedData(flockNeed, value);
    }

    /// <summary>
    /// Opens the duck menu unless the tutorial or a context menu is showing.
    /// </summary>
    public override void Click() {
        if (Tutorial.showTutorial) {
            return;
        }
        if (ContextMenu.isShowing) { return; }
        TheFlockManager.instance.SetDuckMenuActive(true, this, false);
    }

    /// <summary>
    /// Collects sheds and janitor stations as tool buildings, plus seed boxes. A carried tool goes
    /// to the first building whose HasToolAvailable returns false for that type, and the method
    /// then returns before the cleanup and seed steps. If no building takes it, the tool is kept
    /// and an error is logged.
    /// </summary>
    public void AttemptToDropItems() {
        List<SeedBox> seedBoxes = new List<SeedBox>();
        List<ToolBuilding> toolBuildings = new List<ToolBuilding>();
        foreach (var flockObject in ConstructionManager.instance.spawnedFlockObjects) {
            if (flockObject is GardenersShed shed) {
                toolBuildings.Add(shed);
            }
            if (flockObject is SeedBox box) {
                seedBoxes.Add(box);
            }

            if (flockObject is JanitorStation janitorStation) {
                toolBuildings.Add(janitorStation);
            }
        }
        if(cropTool != null) {
            CanvasObjectSpawner.instance.SpawnInventoryIcon(cropTool.GetSprite(), 1, GetTransform(), 2f);
            foreach (var toolBuilding in toolBuildings) {
                if (!toolBuilding.HasToolAvailable(cropTool.type)) {
                    toolBuilding.ReturnTool(cropTool.type);
                    cropTool = null;
                    return;
                }
            }
            Debug.LogError("Some how we have a tool with no home, this should be impossible");
        }
        // This loop removes this duck from every building's pending returns before the seed
        // handling below.
        foreach (var toolBuilding in toolBuildings) {
            if (toolBuilding.returnObjects.ContainsKey(this)) {
                toolBuilding.returnObjects.Remove(this);
            }

            continue;
        }
        // The icon comes from a one-count copy. The original seed is offered to each box until one
        // accepts; if none does, the copy goes to the inventory.
        if(seed != null) {
            var seedCopy = new Seed(seed.id, 1);
            seedCopy.GetIcon(sprite => {
                CanvasObjectSpawner.instance.SpawnInventoryIcon(sprite, 1, GetTransform(), 2f);
            });
            foreach (var seedBox in seedBoxes) {
                if (seedBox.TryAddSeed(seed)) {
                    return;
                }
            }
            Inventory.AddItem(seedCopy, -1);
        }
    }

    public Transform GetThoughtLocation() {
        return duckAISpeech.GetThoughtLocation();
    }

    public override void MouseEnter() {
        if (Tutorial.showTutorial) {
            return;
        }
        avatar.SetHighlight(true);
    }

    public override void MouseExit() {
        if (Tutorial.showTutorial) {
            return;
        }
        avatar.SetHighlight(false);
    }

    /// <summary>
    /// Spawns a small smoke effect at seedTransform and plays a half-second happy reaction.
    /// </summary>
    public void EatSeed() {
        ResourcesCache.Instantiate("Smoke Particles Small").transform.position = seedTransform.position;
        avatar.Happy(0.5f);
    }
    public Transform seedTransform;

    public enum State
    {
        Roaming,
        Direct,
        Stopped,
        Building,
        Chopping,
        Mining,
        Sleeping,
        Talking,
        Watering,
        Speaking,
        Listening,
        Toilet,
        Waiting,
        Taking,
        Raking,
        Eating,
        Planting,
        Plucking,
        Seeding
    }
}
