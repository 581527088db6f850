/*
 * Runs the duck-flock scene: it turns pointer and gamepad input into hovers, clicks and
 * direct-move orders for ducks, and keeps the shared state flag that decides which of these run
 * each frame. Awake publishes the component through the static instance and fetches sibling
 * components. Start defers SpawnFlock until the construction manager has finished, and SpawnFlock
 * builds the DuckAI agents from the saved profile and then sets spawnedDucks, which GetDuckAI
 * waits on. Update does housekeeping every frame, then stops early while a popup, a blocking state
 * or the camera holds the controls. Popup helpers route through SetState, which hides or shows the
 * HUD, and closedPopupRan makes the close handling run once after each popup that OpenPopUp
 * opened.
 */
using System;
using System.Collections.Generic;
using Cooking;
using Introducktion;
using Lofelt.NiceVibrations;
using Recruitment;
using UI;
using UI.OnScreenMenu;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Mivoza;
using Unity.VisualScripting;
using PopupManager = Mivoza.PopupManager;
using System.Linq;

/// <summary>
/// the flock manager manages the UX of the scene and ensures that they are added to the grid
/// </summary>
public class TheFlockManager : MonoBehaviour
{
    /// <summary>
    /// Goes through the static instance rather than this component, and yields null when there is
    /// no duck menu or the menu holds no duck, so callers must null-check it.
    /// </summary>
    public DuckAI focussedDuck
    {
        get
        {
            if (!instance.GetDuckMenu()) return null;
            if (!instance.GetDuckMenu().currentDuckObject) return null;

            return instance.GetDuckMenu().currentDuckObject.GetComponent<DuckAI>();
        }
    }

    /// <summary>
    /// Counts finished houses only, because GetFlockObjectCount skips objects whose building site
    /// is still active, then subtracts the saved flock size. For example, 5 built houses and 3
    /// ducks give 2. The result goes negative when there are more ducks than houses.
    /// </summary>
    public int emptyHouseCount => GetFlockObjectCount<HouseFlockObject>() - SaveData.profile.flockDucks.Count;
    
    
    /// <summary>
    /// Current state of the system - used for controlling the correct behaviour in update
    /// </summary>
    public enum State
    {
        /// <summary>
        /// Update and the popup helpers compare against this value, so Idle is the state in which
        /// world input and the Build key work.
        /// </summary>
        Idle,
        DuckMenuOpen,
        ConstructionMode,
        UpgradeMenuOpen,
        DirectMode,
        InventoryOpen,
        MenuOpen,
        SeedMenuOpen,
        HudOpen,
        Animating,
        // the names the flock objects' clicks use for these states
        Flock = Idle,
        Regular = Idle,
        Normal = Idle,
        Overworld = Idle,
        FlockMenu = Idle,
        Starting = Idle,
        Constructing = Idle,
        /// <summary>
        /// Equal to DirectMode, so code that uses this name triggers the direct-mode preview,
        /// desaturation and direct clicks.
        /// </summary>
        Directing = DirectMode
    }

    // the name the flock path's click uses for these states
    public static class FlockManagerState
    {
        /// <summary>
        /// Resolves to Idle, so it takes part in every Idle check.
        /// </summary>
        public const State ActiveGame = State.Idle;
    }

    /// <summary>
    /// Assigned in Awake. The static lookup methods and focussedDuck read it, so they need Awake to
    /// have run.
    /// </summary>
    public static TheFlockManager instance;

    /// <summary>
    /// Changed through SetState, MenuOpened and SetDuckMenuActive. HandleControlState,
    /// HandleDuckPathHighlight and ProcessClickActions branch on it every frame.
    /// </summary>
    public State state;

    public GameObject duckAIPrefab;
    public GameObject recruitHouseCanvas;

    /// <summary>
    /// Fetched from the same GameObject in Awake. Its finishedConstruction flag gates SpawnFlock,
    /// and its spawnedFlockObjects list backs all the object counts and house lookups.
    /// </summary>
    internal ConstructionManager constructionManager;

    [SerializeField] DuckMenu duckMenu;
    FlockAIGrid flockAIGrid;
    GameObject flockAIObject;
    /// <summary>
    /// Stays null until SpawnFlock runs, so anything that iterates it before the flock spawns
    /// fails.
    /// </summary>
    public List<DuckAI> duckAIs;

    public GameObject runningTrainerAlert;
    public GameObject schoolAlert;

    bool hideUI = false;
    /// <summary>
    /// False once a popup opened through OpenPopUp has actually appeared. ClosePopUpIfNeeded then
    /// runs the close handling when it disappears and sets the flag back to true.
    /// </summary>
    bool closedPopupRan;
    Co.Routine hideUIRoutine;
    internal bool spawnedDucks = false;
    public Image newWellItemAlert;
    public Transform environmentContainer;
    public ParticleSystem clickParticleEffect;
    public AllFlockObjectsScriptable allFlockObjectsScriptables;
    AIPathfinder aiPathfinder;
    public GameObject directFlag;
    public ParticleSystem bramblesSmoke;
    public GameObject jellyCoinMachineAlert;
    public GameObject backgroundClicker;
    public LineRenderer directDuckHover;
    /// <summary>
    /// Every distinct shared material under environmentContainer, collected in Start. Because the
    /// materials are shared, setting saturation on them changes every renderer that uses them.
    /// </summary>
    Material[] environmentMaterials;
    public Material pathMaterial;
    /// <summary>
    /// Kept within 0 to 1 by UpdateEnvironmentSaturation and written into each environment material
    /// and the path material.
    /// </summary>
    internal float environmentSaturation;
    /// <summary>
    /// The interactable that last got MouseEnter. It has to get MouseExit before another object
    /// replaces it, so that only one object looks hovered at a time.
    /// </summary>
    FlockInteractable mouseHoveredObject;
    public GameObject terrain;
    public AudioClip wellUpgradeSound;
    public GameObject vineChopTutorialPrefab;
    public GameObject waterTutorialPrefab;

    /// <summary>
    /// Returns the first scriptable with a matching menu category and id, or null when none
    /// matches.
    /// </summary>
    public static FlockObjectScriptable GetFlockObjectScriptable(UpgradeManager.UpgradeUICategory category, int id)
    {
        return instance.allFlockObjectsScriptables.flockObjectScriptables.FirstOrDefault(x => x.menuCategory == category && x.id == id);
    }

    public static FlockObjectScriptable GetFlockObjectScriptable(FlockObject flockObject)
    {
        // Looks at each scriptable's prefab for this object's current level: GetLevel(true) minus
        // one is the index, so level 1 reads itemLevels[0]. It matches on the runtime type and id
        // of that prefab's FlockObject. Every scriptable checked before a match is indexed at this
        // level, so each one needs at least that many levels.
        return instance.allFlockObjectsScriptables.flockObjectScriptables.FirstOrDefault(x =>
        {
            var candidate = x.itemLevels[flockObject.GetLevel(true) - 1].flockObjectPrefab.GetComponent<FlockObject>();
            return candidate.GetType() == flockObject.GetType() && candidate.id == flockObject.id;
        });
    }

    void Awake()
    {
        // The direct-move flag starts hidden. HandleDuckPathHighlight switches it on only while
        // the direct-mode preview points at a valid target.
        directFlag.gameObject.SetActive(false);
        instance = this;
        // Starts true so that ClosePopUpIfNeeded does nothing until a popup opened through
        // OpenPopUp has been shown.
        closedPopupRan = true;

        state = State.Idle;

        spawnedDucks = false;

        constructionManager = GetComponent<ConstructionManager>();

        flockAIGrid = GetComponent<FlockAIGrid>();

        jellyCoinMachineAlert.SetActive(false);

        // Added at runtime. It is used only to compute the preview route in direct mode.
        aiPathfinder = transform.AddComponent<AIPathfinder>();
    }

    void Start()
    {
        print(SaveData.ChampionsBeatenCount() + "..." + (SaveData.GetWellLevel() - 2));
        
        Inventory.IntegrityCheck();

        TimeManager.instance.pauseVisuals = false;
        OutlineHelper.RenderBehindTransparents();

        // On a tutorial run the flock is reduced to one random duck when there are no saved ducks
        // or no egg grades were chosen. Otherwise the first saved duck keeps its identity, gets
        // its running level reset to 0, and receives the seven chosen grades in a fixed order:
        // running, swimming, flying, climbing, jumping, balancing, energy. This means duckGrades
        // must hold at least seven entries.
        if (Tutorial.showTutorial)
        {
            //start with onely the first duck the first time, but with the right grades
            if (SaveData.profile.flockDucks.Count == 0 || IntroEggSelectionManager.duckGrades == null)
            {
                SaveData.profile.flockDucks = new List<Duck>
                {
                    Duck.RandomDuck(0),
                };

            }
            else
            {
                SaveData.profile.flockDucks[0].stats.running.level = 0;
                SaveData.profile.flockDucks[0].stats.running.grade = IntroEggSelectionManager.duckGrades[0];
                SaveData.profile.flockDucks[0].stats.swimming.grade = IntroEggSelectionManager.duckGrades[1];
                SaveData.profile.flockDucks[0].stats.flying.grade = IntroEggSelectionManager.duckGrades[2];
                SaveData.profile.flockDucks[0].stats.climbing.grade = IntroEggSelectionManager.duckGrades[3];
                SaveData.profile.flockDucks[0].stats.jumping.grade = IntroEggSelectionManager.duckGrades[4];
                SaveData.profile.flockDucks[0].stats.balancing.grade = IntroEggSelectionManager.duckGrades[5];
                SaveData.profile.flockDucks[0].stats.energy.grade = IntroEggSelectionManager.duckGrades[6];
            }
        }

        // Spawning waits for finishedConstruction. Until then duckAIs is null and spawnedDucks is
        // false, so GetDuckAI callers keep waiting.
        Co.WaitUntil(() => constructionManager.finishedConstruction)
        .Then(SpawnFlock);

        backgroundClicker.Deactivate();

        // Distinct removes materials shared by several renderers, so each material is written once
        // per frame.
        environmentMaterials = environmentContainer.GetComponentsInChildren<Renderer>().SelectMany(r => r.sharedMaterials).Distinct().ToArray();
    }

    void Update()
    {
        // These four steps run every frame, even while input is blocked, so saturation fades and
        // popup-close handling keep going during popups and menus.
        HandleFailedSpawns();
        UpdateEnvironmentSaturation();
        ClosePopUpIfNeeded();
        CheckWellUpgrade();

        // A true result means the controls are blocked. Hover, key, path-preview and click
        // handling are then skipped for this frame.
        if (HandleControlState())
            return;

        CheckInventoryAndUpgradeKeys();
        HandleMouseHovering();
        HandleDuckPathHighlight();

        if (!CheckForMouseAction())
        {
            return;
        }

        ProcessClickActions();
    }

    void HandleFailedSpawns()
    {
        // Grants one crystal feather for each failed path spawn; for example, 3 failures give 3
        // feathers. The apology popup is queued before the reward popup. Resetting the counter to
        // zero makes this run once per batch of failures.
        if (FlockObjectSpawner.failedSpawns > 0)
        {
            PopupManager.AddToQueue(new SingleButtonNoTitle()
            {
                message = "Sorry, we've had to delete all your paths! To make up for it, here's some crystal feathers",
                buttonLabel = "Okay",
            });

            CurrencyItem crystalFeathers = new( CurrencyID.CrystalFeathers, FlockObjectSpawner.failedSpawns);
            Inventory.AddItem(crystalFeathers);
            
            PopupManager.AddToQueue(new NewThing().InitItem(crystalFeathers));

            FlockObjectSpawner.failedSpawns = 0;
        }
    }

    void UpdateEnvironmentSaturation()
    {
        // Moves saturation toward 0 in direct mode and toward 1 otherwise, at 5 per second, so a
        // full fade takes about 0.2 s. At 60 fps each step is about 0.083, which is roughly 12
        // frames.
        environmentSaturation = Mathf.Clamp(environmentSaturation + (state == State.DirectMode ? -5 : 5) * Time.deltaTime, 0, 1);
        foreach (var material in environmentMaterials)
        {
            // The check skips material entries that evaluate as false.
            if (material)
                material.SetFloat("_Base_Saturation", environmentSaturation);
        }

        pathMaterial.SetFloat("_Base_Saturation", environmentSaturation);
    }

    void ClosePopUpIfNeeded()
    {
        // Fires on the first frame the popup is gone, whatever closed it. It passes false so the
        // state set by whoever closed the popup is kept, and only duck appearances are refreshed.
        // ClosePopUp does not set the flag, so its close is also caught here on the next frame.
        if (!PopupManager.popupShowing && !closedPopupRan)
        {
            ClosedPopUp(false);
            closedPopupRan = true;
        }
    }

    void CheckWellUpgrade()
    {
        // Outside the tutorial, a well still at level 1 is upgraded as soon as any spawned duck
        // has a running level of 0 or more. The break makes it one upgrade call per frame, however
        // many ducks qualify.
        if (Well.instance && Well.instance.GetLevel(true) == 1 && !Tutorial.showTutorial)
        {
            foreach (DuckAI duck in duckAIs)
            {
                if (duck.GetDuck().stats.running.level >= 0)
                {
                    Debug.Log("Well Upgraded");
                    
                    UpgradeManager.UpgradeFlockObject(Well.instance);
                    break;
                }
            }
        }
    }

    bool HandleControlState()
    {
        // Blocks input while any popup shows, the camera disables controls or is on the stairs, or
        // the state is DuckMenuOpen, ConstructionMode, HudOpen or Animating. MenuOpen,
        // UpgradeMenuOpen, InventoryOpen, SeedMenuOpen and DirectMode are not in this list.
        if (PopupManager.popupShowing || FlockCamera.instance.disableControls || FlockCamera.instance.state == FlockCamera.State.Stairs ||
            state == State.DuckMenuOpen || state == State.ConstructionMode || state == State.HudOpen || state == State.Animating)
        {
            // The hovered object gets MouseExit, but the reference is kept. MouseExit is therefore
            // sent again on each blocked frame.
            if (mouseHoveredObject) mouseHoveredObject.MouseExit();
            return true;
        }
        return false;
    }

    void CheckInventoryAndUpgradeKeys()
    {
        if (Tutorial.showTutorial) return;
        // The Build key opens the upgrade menu only outside the tutorial, outside interior camera
        // mode, and in the Idle state or one of its aliases.
        if (GameInputManager.GetKeyDown(GameInputManager.Control.Build) 
            && FlockCamera.instance.state != FlockCamera.State.Interior 
            && state == State.Idle)
            OpenUpgradeMenu();
    }

    void HandleMouseHovering()
    {
        var hit = FlockCamera.instance.MousePositionRaycast(LayerMask.GetMask("FlockObject", "Duck"));
        var isHoveringObject = false;
        if (hit.rigidbody)
        {
            // The interactable is looked up in three places, in order: on the rigidbody, then on
            // the hit collider's transform, then on the rigidbody's parent. This covers ducks,
            // whose rigidbody sits under the DuckAI object.
            if (!hit.rigidbody.TryGetComponent(out FlockInteractable component))
                component = hit.transform.GetComponent<FlockInteractable>();

            if (!component && hit.rigidbody.transform.parent)
                hit.rigidbody.transform.parent.TryGetComponent(out component);

            if (component)
            {
                // A hit on a stage's chair collider hovers that chair instead of the stage,
                // matching how ProcessClickActions routes clicks.
                if (component is StageFlockObject && hit.collider.TryGetComponent(out StageChair chair))
                    component = chair;

                if (mouseHoveredObject != component)
                {
                    if (mouseHoveredObject)
                        mouseHoveredObject.MouseExit();

                    mouseHoveredObject = component;
                    component.MouseEnter();

                    // On a gamepad, moving onto a new object gives a quiet rumble, except on paths
                    // or while a context menu is open.
                    if (GameInputManager.usingGamepad && !ContextMenuBase.showing && component is not FlockPath)
                        RumbleManager.QuietBuzz();
                }

                isHoveringObject = true;
            }
        }

        // An open context menu counts as hovering nothing, so the hovered object is exited.
        if (ContextMenuBase.showing)
            isHoveringObject = false;

        if (!isHoveringObject && mouseHoveredObject)
        {
            mouseHoveredObject.MouseExit();
            mouseHoveredObject = null;
        }
    }

    void HandleDuckPathHighlight()
    {
        // Outside direct mode the flag and the route line are hidden and nothing else runs.
        if (state != State.DirectMode)
        {
            directFlag.SetActive(false);
            directDuckHover.gameObject.SetActive(false);
            return;
        }

        directDuckHover.gameObject.SetActive(true);
        var terrainHit = FlockCamera.instance.MousePositionRaycast(LayerMask.GetMask("Terrain"));
        var objectHit = FlockCamera.instance.MousePositionRaycast(LayerMask.GetMask("Duck", "FlockObject"));
        // Assumes the duck menu still holds the duck being directed. SetDuckMenuActive keeps
        // currentDuckObject when closing with directionClicked.
        var duckAI = instance.GetDuckMenu().currentDuckObject.GetComponent<DuckAI>();

        // Pointing at the duck being directed hides both the flag and the line, since there is no
        // route to draw.
        if (objectHit.rigidbody && objectHit.rigidbody.transform.parent && objectHit.rigidbody.transform.parent.TryGetComponent(out DuckAI hoveringAI) && hoveringAI == duckAI)
        {
            directFlag.SetActive(false);
            directDuckHover.gameObject.SetActive(false);
            return;
        }
        
        // The route starts at the grid cell nearest the duck and ends at whichever cell
        // FindEndGridPositions offers for the current target.
        var gridPos = flockAIGrid.FindClosestGridPosition(duckAI.GetTransform().position.ConvertToVector2Int());
        DuckAIMovementControl.CalculatePath(FindEndGridPositions(objectHit, terrainHit, duckAI), aiPathfinder, gridPos, duckAI, out var route);

        if (objectHit.rigidbody)
        {
            var isFlockObject = objectHit.rigidbody.TryGetComponent(out FlockObject flockObject);

            var isFlockBuildingAndEnterable = isFlockObject && flockObject is FlockBuilding flockBuilding && flockBuilding.CanEnter();

            var hasInteractionAvailable = isFlockObject && flockObject.canInteract;
            
            var isJelly = isFlockObject && flockObject is JellyCoinMachine;

            var isDuckPlaceholder = objectHit.rigidbody.transform.parent && objectHit.rigidbody.transform.parent.TryGetComponent<DuckAI>(out _);

            var isBuildingSite = objectHit.rigidbody.TryGetComponent<BuildingSite>(out _);
            
            var isStageObject = isFlockObject && flockObject is StageFlockObject;

            // The flag appears for enterable buildings, objects that can interact, building sites,
            // the jelly coin machine and other ducks. Plain terrain or idle objects get only the
            // line.
            if ((isFlockObject && (isFlockBuildingAndEnterable || hasInteractionAvailable)) || isBuildingSite || isJelly || isDuckPlaceholder)
            {
                directFlag.SetActive(true);
                // Child 0 is the icon for objects and child 1 the icon for ducks, so exactly one
                // of the two is shown.
                directFlag.GetChild(0).SetActive(!isDuckPlaceholder);
                directFlag.GetChild(1).SetActive(isDuckPlaceholder);
                
                directFlag.transform.GetChild(1).GetChild(0).Float3D(Vector3.zero);
                
                if (isDuckPlaceholder)
                {
                    // Over a duck, the flag is placed 0.75 up and 0.5 along world z from the
                    // duck's rigidbody.
                    directFlag.transform.position = objectHit.rigidbody.position + new Vector3(0,0.75f, 0.5f);
                } else if (isStageObject)
                {
                    Vector3 location;
                    if (objectHit.collider.TryGetComponent(out StageChair stageChair))
                        location = stageChair.transform.position + Vector3.up * 0.35f;
                    else
                        location = ((StageFlockObject) flockObject).transform.position + Vector3.up * 0.75f;
                        
                    
                    // On a stage, the flag sits 0.35 above the chair or 0.75 above the stage, and
                    // is then pulled 1.5 units toward the camera like the line points. Other
                    // targets use the route's final cell.
                    directFlag.transform.position = location + location.DirectionToCamera() * 1.5f;
                } else
                    directFlag.transform.position = route.Last().worldPosition + route.Last().worldPosition.DirectionToCamera() * 1.5f;
            }
            else
            {
                directFlag.SetActive(false);
            }
        }
        else
        {
            directFlag.SetActive(false);
        }

        // The first route point is the duck's own cell and is skipped. For example, a 5-cell route
        // draws 4 points. Each point is offset 1.5 toward the camera so the line renders in front
        // of the ground.
        directDuckHover.positionCount = route.Count-1;
        directDuckHover.SetPositions(route.Skip(1).Select(x => x.worldPosition + x.worldPosition.DirectionToCamera() * 1.5f).ToArray());
    }

    GridPosition[] FindEndGridPositions(RaycastHit objectHit, RaycastHit terrainHit, DuckAI duckAi)
    {
        GridPosition[] endOptions;
        // Targets are resolved in priority order: a flock object, then a duck, then a building
        // site, then bare terrain. Chairs, ducks, terrain and buildings without work positions or
        // entrances all fall back to the grid cell nearest the terrain hit.
        if (objectHit.rigidbody && objectHit.rigidbody.TryGetComponent(out FlockObject flockObject))
        {
            if (flockObject is StageFlockObject && objectHit.collider.TryGetComponent(out StageChair _))
            {
                endOptions = new[]
                {
                    flockAIGrid.FindClosestGridPosition(terrainHit.point.ConvertToVector2Int()),
                };
            }
            else
            {
                // An object's own work positions take precedence. Only when it reports null does
                // the code fall back to a building entrance or the terrain point.
                endOptions = flockObject.GetWorkPositions();
                if (endOptions != null)
                    return endOptions;

                if (flockObject is FlockBuilding flockBuilding)
                {
                    endOptions = new[]
                    {
                        flockAIGrid.FindClosestGridPosition(flockBuilding.entrance.position.ConvertToVector2Int()),
                    };
                }
                else
                {
                    endOptions = new[]
                    {
                        flockAIGrid.FindClosestGridPosition(terrainHit.point.ConvertToVector2Int()),
                    };
                }
            }
        }
        else if (objectHit.rigidbody && objectHit.rigidbody.GetComponentInParent<DuckAI>())
        {
            endOptions = new[]
            {
                flockAIGrid.FindClosestGridPosition(terrainHit.point.ConvertToVector2Int()),
            };
        }
        else if (objectHit.rigidbody && objectHit.rigidbody.TryGetComponent(out BuildingSite buildingSite))
        {
            // A building site supplies its own cells for the duck's current grid, so the route can
            // end at any of them.
            endOptions = buildingSite.GetGridPositions(duckAi.currentGrid);
        }
        else
        {
            endOptions = new[]
            {
                flockAIGrid.FindClosestGridPosition(terrainHit.point.ConvertToVector2Int()),
            };
        }

        return endOptions;
    }

    bool CheckForMouseAction()
    {
        // A click is a mouse click reported by MenuControlHelper or, on a gamepad, a Select key
        // press.
        return MenuControlHelper.instance.MouseClicked() || (GameInputManager.usingGamepad && GameInputManager.GetKeyDown(GameInputManager.Control.Select));
    }

    void ProcessClickActions()
    {
        var raydashPositions = FlockCamera.instance.MousePositionRaycast(LayerMask.GetMask("Duck", "FlockObject", "Terrain"));
        // The click particle plays at any duck, object or terrain hit, except while the camera's
        // zoom is locked.
        if (raydashPositions.collider && !FlockCamera.instance.lockZoom)
        {
            ClickedParticle(raydashPositions);
        }

        var isInDirectMode = state == State.DirectMode;
        if (isInDirectMode)
        {
            // In direct mode the duck menu state is reset before the click is routed.
            instance.GetDuckMenu().ResetDuckMenuState();
        }
        
        var hit = FlockCamera.instance.MousePositionRaycast(LayerMask.GetMask("Duck"));
        // A visible duck hit on the Duck layer is handled here. A duck that is hidden, for example
        // while training in school, falls through to the flock-object raycast, as does a miss.
        if (!(hit.rigidbody && hit.rigidbody.transform.parent && hit.rigidbody.transform.parent.TryGetComponent(out DuckAI duckAI)
            && !duckAI.isDuckVisible) && hit.collider)
        {
            // Objects tagged Trainer carry their interactable on the hit transform itself, so they
            // get a plain Click even in direct mode.
            if (hit.transform.gameObject.CompareTag("Trainer"))
            {
                hit.transform.GetComponent<FlockInteractable>().Click();
            }
            else if (hit.transform.parent.TryGetComponent(out FlockInteractable flockInteractable))
            {
                if (isInDirectMode)
                {
                    flockInteractable.DirectDuckClick();
                }
                else
                {
                    flockInteractable.Click();
                }
            }
        }
        else
        {
            RaycastHit hit2;
            // Resolves the interactable on the rigidbody or the hit transform, with the same chair
            // substitution used for hover.
            if ((hit2 = FlockCamera.instance.MousePositionRaycast(LayerMask.GetMask("FlockObject"))).rigidbody)
            {
                if (!hit2.rigidbody.TryGetComponent(out FlockInteractable flockInteractable))
                    flockInteractable = hit2.transform.GetComponent<FlockInteractable>();

                if (flockInteractable)
                {
                    if (flockInteractable is StageFlockObject && hit2.collider.TryGetComponent(out StageChair chair))
                        flockInteractable = chair;

                    if (isInDirectMode)
                    {
                        flockInteractable.DirectDuckClick();
                    }
                    else
                    {
                        flockInteractable.Click();
                    }
                }
            }
            else
            {
                // A click on empty terrain in direct mode sends the focused duck running to the
                // clicked point.
                if (isInDirectMode)
                {
                    var raycast = FlockCamera.instance.MousePositionRaycast(LayerMask.GetMask("Terrain"));
                    if (raycast.collider)
                    {
                        focussedDuck.movement.StartMoving(raycast.point, Movement.MoveState.Running, true);
                    }
                }
            }
        }
    }

    public void ClickedParticle(RaycastHit hit)
    {
        if (hit.collider)
        {
            // The particle faces along the surface normal and is lifted 0.1 units off the surface.
            clickParticleEffect.transform.forward = hit.normal;
            clickParticleEffect.transform.position = hit.point + hit.normal * 0.1f;
            clickParticleEffect.Play();
        }
    }

    public void UseBackgroundClicker(Action clicked)
    {
        backgroundClicker.Activate();
        Button button = backgroundClicker.GetComponent<Button>();
        // A fresh onClick event replaces any earlier listener, so only the latest callback fires.
        // The clicker deactivates itself before calling back, which makes it one-shot.
        button.onClick = new();
        button.onClick.AddListener(() =>
        {
            backgroundClicker.Deactivate();
            clicked();
        });
    }

    public void ClearBackgroundClicker()
    {
        backgroundClicker.Deactivate();
        // Deactivates the clicker and discards the pending callback without calling it.
        backgroundClicker.GetComponent<Button>().onClick = new();
    }

    public void MenuOpened(bool value)
    {
        if (value)
        {
            state = State.MenuOpen;
        }
        else
        {
            // Closing returns to Idle only after Co.WaitOneFrame, so the state stays MenuOpen
            // until then.
            Co.WaitOneFrame()
                .Then(() => { state = State.Idle; });
        }
    }
    
    /// <summary>
    /// control state whenever opening a new panel
    /// </summary>
    /// <param name="newState"></param>
    public void SetState(State newState)
    {
        Debug.Log($"Set State {newState}");
        state = newState;

        // The HUD stays visible in Idle, in Idle's aliases and in HudOpen. Every other state hides
        // it.
        switch (newState)
        {
            case State.Idle:
            case State.HudOpen:
                FlockHUD.instance.StopHiding();
                break;
            default:
                FlockHUD.instance.Hide();
                break;
        }
    }

    /// <summary>
    /// control the state whenever a panel closes to ensure we are back on idle state
    /// </summary>
    public void ResetState()
    {
        SetState(State.Idle);
    }
    
    /// <summary>
    /// Open a popup, making sure the state is correct while it's open so things don't get overwritten
    /// </summary>
    /// <param name="popup">popup to open</param>
    public void OpenPopUp(PopupManager.Popup popup, State newState)
    {
        // The waiter is registered before queuing, and it clears closedPopupRan only once the
        // popup is actually showing. If the flag were cleared while the popup was still queued,
        // ClosePopUpIfNeeded would see no popup showing and fire at once.
        Co.WaitUntil(() => PopupManager.popupShowing)
            .Then(() => closedPopupRan = false);
        SetState(newState);
        PopupManager.AddToQueue(popup);
    }

    /// <summary>
    /// Close whatever popup is open
    /// </summary>
    /// <param name="resetState">If true, state will also be reset</param>
    public void ClosePopUp(bool resetState = true)
    {
        // Closes the popup and runs the close handling immediately. By default the state also
        // returns to Idle.
        PopupManager.Close();
        ClosedPopUp(resetState);
    }

    void ClosedPopUp(bool resetState)
    {
        if (resetState)
        {
            SetState(State.Idle);
        }

        // Duck appearances are refreshed after every popup close, so changes made in a popup, such
        // as in the inventory, show on the agents.
        UpdateDuckAvatar();
    }

    void SpawnFlock()
    {
        // Each call starts a fresh duckAIs list and a new FlockAIAgents root object.
        duckAIs = new List<DuckAI>();
        flockAIObject = new GameObject("FlockAIAgents");

        var gridPositions = flockAIGrid.GetGrid();

        var potentialSpawnPositions = new HashSet<Vector2Int>();
        // Spawn candidates are the valid neighbours of building cells. The HashSet keeps a cell
        // that borders two buildings from being counted twice.
        foreach (var gridPosition in gridPositions)
        {
            if (gridPosition.invalidType != GridPosition.InvalidType.Building) continue;
            var neighbours = gridPosition.GetNeighbours();
            foreach (GridPosition neighbour in neighbours)
            {
                if (neighbour.isValid)
                    potentialSpawnPositions.Add(neighbour.position);
            }
        }

        foreach (var duck in SaveData.profile.flockDucks)
        {
            // A duck whose id already has an agent is skipped, so duplicate ids in the profile
            // spawn once.
            if (duckAIs.Any(x => x.GetDuck().id == duck.id))
            {
                continue;
            }

            // Each duck takes its position out of the pool, so no two ducks share a start cell. A
            // duck training in school is moved to the school entrance but still uses up a cell.
            var randomPos = potentialSpawnPositions.Random();
            potentialSpawnPositions.Remove(randomPos);
            if (duck.isTrainingInSchool && School.instance)
                randomPos = School.instance.entrance.position.ConvertToVector2Int();
            
            var agent = Instantiate(duckAIPrefab, ConstructionManager.ConvertToVector3(randomPos), Quaternion.identity, flockAIObject.transform);
            agent.name = duck.name;
            var agentScript = agent.GetComponent<DuckAI>();
            duckAIs.Add(agentScript);
            agentScript.SpawnDuck(agent.transform.position, duck, flockAIGrid);

            // In the tutorial, and for ducks in school, the agent is stopped, hidden and not
            // animated.
            if (Tutorial.showTutorial || duck.isTrainingInSchool)
            {
                agentScript.decisionMaking.state = DecisionMaking.AIState.Stopped;
                agentScript.SetDuckVisibility(false);
                agentScript.StopAnimation();
            }
        }
        // Setting this releases any GetDuckAI callers that are waiting.
        spawnedDucks = true;

        // Newly queued recruits are shown once per flock visit, and the flag is then cleared.
        if (RecruitQueue.updatedSinceLastFlockVisit)
        {
            OpenRecruitQueue();
            RecruitQueue.ResetUpdatedStatus();
        }
    }

    public void AddDuckToFlock(Duck duck)
    {
        var ids = SaveData.profile.flockDucks.Select(d => d.id).ToList();
        ids.AddRange(SaveData.profile.retiredDucks.Select(d => d.id));
        // The new id is one more than the highest id among active and retired ducks. For example,
        // active ids 0 and 2 with retired id 5 give 6. Max needs at least one existing id.
        duck.id = ids.Max() + 1;
        SaveData.profile.flockDucks.Add(duck);
        List<Vector2Int> potentialSpawnPositions = flockAIGrid.GetGrid().Select(x => x.position).ToList();
        
        // The agent appears on a random cell of the whole grid, at height 1.25, under the root
        // object made by SpawnFlock. SpawnFlock must therefore have run first.
        var agent = Instantiate(duckAIPrefab, ConstructionManager.ConvertToVector3(potentialSpawnPositions.Random(), 1.25f), Quaternion.identity, flockAIObject.transform);
        var agentScript = agent.GetComponent<DuckAI>();
        duckAIs.Add(agentScript);
        // Attributes are reset before SpawnDuck reads the duck.
        duck.attributes.ResetAttributes();
        agentScript.SpawnDuck(agent.transform.position, duck, flockAIGrid, true);
        AssignDuckToEmptyHouse(agentScript);
    }

    public void AssignDuckToEmptyHouse(DuckAI duckAI)
    {
        Debug.Log($"Started looking for houses");
        // First choice is the unassigned house whose hash code matches
        // HouseFlockObject.houseRecruitSelection. Otherwise the first unassigned house in spawn
        // order is used. At least one house must be free, or SetAssignedDuck is called on null.
        var houseFromSelection = constructionManager.spawnedFlockObjects.Find(x =>
            x is HouseFlockObject house && !house.assignedDuck && x.GetHashCode() == HouseFlockObject.houseRecruitSelection);
        if (!houseFromSelection)
            houseFromSelection = constructionManager.spawnedFlockObjects.Find(x => x is HouseFlockObject house && !house.assignedDuck);

        Debug.Log($"Found free house {houseFromSelection}");
        houseFromSelection.SetAssignedDuck(duckAI);
    }

    public void AssignDuckToEmptyHouse()
    {
        // With no agents it spawns the flock and then uses the first agent. Otherwise it assigns
        // duckAIs[0] directly.
        if (duckAIs == null || duckAIs.Count == 0)
        {
            Debug.LogError($"What the hell is going on for this to go wrong");
            SpawnFlock();
            if (duckAIs != null && duckAIs.Count > 0)
            {
                AssignDuckToEmptyHouse(duckAIs[0]);
            }
            else
            {
                Debug.LogError($"This has now gone double wrong");
            }
            return;
        }
        AssignDuckToEmptyHouse(duckAIs[0]);
    }

    public void UpdateDuckAvatar()
    {
        duckAIs.ForEach(x => x.UpdateAppearance());
    }

    public void SetDuckMenuActive(bool isActive, DuckAI duck = null, bool directionClicked = false)
    {
        // In direct mode the state is left unchanged. Otherwise opening sets DuckMenuOpen at once
        // and closing returns to Idle one frame later.
        if (state != State.DirectMode)
        {
            if (isActive)
            {
                SetState(State.DuckMenuOpen);
            }
            else
            {
                Co.WaitOneFrame().
                    Then(() => { SetState(State.Idle); });
            }
        }

        // Construction input is off while the duck menu is open.
        constructionManager.enabled = !isActive;

        if (isActive)
        {
            // An idle duck is stopped so it stays still under the menu and the camera focus.
            duckMenu.OpenMenu(duck.GetDuck(), duck);
            if (!duck.IsBusy())
                duck.movement.StopMoving();
            FlockCamera.instance.FocusDuck( duck.GetTransform() );
            FlockCamera.instance.FocusDuck( duck.GetTransform() );
            
        }
        else
        {
            // On close, the duck's decision making is restarted and its utilities recomputed,
            // unless it is listening.
            if (duckMenu.currentDuckObject.state != DuckAI.State.Listening)
            {
                duckMenu.currentDuckObject.decisionMaking.state = DecisionMaking.AIState.Running;
                duckMenu.currentDuckObject.decisionMaking.CalculateUtilities(true);
            }
            // A duck that is not busy and was not given a direction resumes moving. The menu
            // reference is cleared before StartMoving runs.
            if (!directionClicked && !duckMenu.currentDuckObject.IsBusy())
            {
                Debug.Log("StartMoving");
                var oldDuckObject = duckMenu.currentDuckObject;
                duckMenu.currentDuckObject = null;
                oldDuckObject.movement.StartMoving(true);
            }

            // With directionClicked the duck stays in the menu, so focussedDuck and the
            // direct-mode preview can still find it.
            if (!directionClicked)
                duckMenu.currentDuckObject = null;

            // Outside interior mode the camera returns to free mode, passing 0.3 when a direction
            // was clicked and 0 otherwise.
            if (FlockCamera.instance.state != FlockCamera.State.Interior)
                FlockCamera.instance.ReturnToFreeCamera(directionClicked ? 0.3f : 0f, false, false);
        }
    }

    public void OpenUpgradeMenu()
    {
        OpenPopUp(new UpgradeMenu(), State.UpgradeMenuOpen);
    }

    public void OpenInventory()
    {
        InventoryUI popup = new InventoryUI();
        OpenPopUp(popup, State.InventoryOpen);
        // The window exists only once the popup is built, so the listener is attached after
        // waiting. Its first child Button also unfreezes the on-screen menu.
        Co.WaitUntil(() => !popup.window.IsUnityNull())
            .Then(() => popup.window.GetComponentInChildren<Button>().onClick.AddListener(() => OnScreenMenuManager.instance.UnfreezeMenu()));
    }

    public void OpenCookingMenu()
    {
        CookingUI popup = new CookingUI();
        OpenPopUp(popup, State.MenuOpen);
        // Hooks the cooking UI's close button in the same way once the window exists.
        Co.WaitUntil(() => !popup.window.IsUnityNull())
            .Then(() => popup.window.GetComponent<CookingUIManager>().closeButton.onClick.AddListener(() => OnScreenMenuManager.instance.UnfreezeMenu()));
    }

    public void OpenRecruitQueue()
    {
        // With nothing queued, no window opens.
        if (RecruitQueue.Get().Count == 0) return;
        RecruitWindow popup = new RecruitWindow();
        // Opens under the InventoryOpen state. The exit button closes the popup with a state
        // reset, then unfreezes the on-screen menu if one exists.
        OpenPopUp(popup, State.InventoryOpen);
        Co.WaitUntil(() => !popup.window.IsUnityNull())
            .Then(() => popup.GetExitButton().onClick.AddListener(() =>
                {
                    ClosePopUp(true);
                    if (OnScreenMenuManager.instance)
                    {
                        OnScreenMenuManager.instance.UnfreezeMenu();
                    }
                }));
    }

    public DuckMenu GetDuckMenu() { return duckMenu; }

    public List<DuckAI> GetDuckAIs() { return duckAIs; }

    public DuckAI GetCurrentlySelectedDuck()
    {
        // Unlike focussedDuck, this performs no null checks on the menu's duck.
        return duckMenu.currentDuckObject.GetComponent<DuckAI>();
    }

    public void GetDuckAI(int duckId, Action<DuckAI> duckAction)
    {
        // Calls back only after the flock has spawned. Single needs exactly one agent with this
        // id.
        Co.WaitUntil(() => spawnedDucks)
            .Then(() => duckAction(duckAIs.Single(x => x.GetDuck().id == duckId)));
    }

    public List<Vector2Int> GetBuildingLocations()
    {
        return constructionManager.GetBuildingLocations();
    }

    public int GetFlockObjectCount<T>() where T : FlockObject
    {
        // Objects whose building site is still active are excluded.
        return constructionManager.spawnedFlockObjects.OfType<T>().Count(x => !x.isBuildingSiteActive);
    }

    public int GetFlockObjectCount(ObjectPrice objectPrice, bool useUnderConstruction = false)
    {
        bool canPurchaseMany = objectPrice.scriptableObject.canPurchaseMany;
        // Objects that can be bought many times are matched on their level-0 prefab, and others on
        // the prefab at the priced level. An object is counted when its runtime type and id both
        // match. useUnderConstruction also counts active building sites.
        FlockObject flockObject = objectPrice.scriptableObject.itemLevels[canPurchaseMany ? 0 : objectPrice.level].flockObjectPrefab.GetComponent<FlockObject>();
        var flockObjectType = flockObject.GetType();
        return constructionManager.spawnedFlockObjects
            .Count(x => x.GetType() == flockObjectType && x.id == flockObject.id && (useUnderConstruction || !x.isBuildingSiteActive));
    }

    public bool CanDuckTeach(DuckAI baseDuck, out float statDifference)
    {
        statDifference = 0;
        bool canTeach = false;
        // Adds up the skill difference against every other duck that baseDuck beats overall. For
        // example, beating two ducks by 3 and 2 gives 5 and returns true. It returns false with 0
        // when it beats none.
        foreach (var ai in duckAIs)
        {
            if (ai == baseDuck)
                continue;
            
            if (baseDuck.GetDuck().stats.HasBetterOverallStats(ai.GetDuck().stats))
            {
                statDifference += baseDuck.GetDuck().stats.GetSkillDifference(ai.GetDuck().stats);
                canTeach = true;
            }
        }

        return canTeach;
    }

    public void ShowVineChopDialogue()
    {
        Debug.Log($"Started animation {SaveData.profile.theFlock.bramblesUnlocked}");
        // Runs once: the saved bramblesUnlocked flag guards it. It then opens the area on the
        // camera, the placeable grid and each duck's FlockAIGrid.
        if (SaveData.profile.theFlock.bramblesUnlocked) return;
        SaveData.profile.theFlock.bramblesUnlocked = true;
        SaveData.profile.theFlock.theFlockUnlockedAreas = 2;
        FlockCamera.instance.UnlockVines();
        constructionManager.UpdatePlaceableGrid();
        duckAIs.ForEach(x => { if (x.currentGrid is FlockAIGrid flockGrid) flockGrid.UnlockVines(); });
        Instantiate(vineChopTutorialPrefab);
        // While the queued popup shows, HandleControlState blocks world input.
        PopupManager.AddToQueue(new EmptyPopup());
    }

    public void PlayWaterCutscene()
    {
        // Runs once, guarded by swimmingAreaUnlocked, and queues a popup alongside the tutorial
        // object.
        if (SaveData.profile.theFlock.swimmingAreaUnlocked) return;
        SaveData.profile.theFlock.swimmingAreaUnlocked = true;
        Instantiate(waterTutorialPrefab);
        PopupManager.AddToQueue(new EmptyPopup());

    }

    public void PlayVinesCutscene()
    {
        // Unlike the two methods above, this has no saved-flag guard and plays each time it is
        // called.
        bramblesSmoke.Play();
        ConstructionManager.instance.HideBrambles();
    }
}
