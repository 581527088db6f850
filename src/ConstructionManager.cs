/*
 * Runs the building-placement mode for a tile-based settlement. Awake works out how many areas are
 * unlocked from save flags, and Start turns the matching collider bounds into a set of placeable
 * tiles, then restores or seeds the saved objects. While the state is not Idle, Update runs
 * PlaceMode every frame: it snaps the pointer to whole tiles, glides the held object there, checks
 * its tiles against the placeable set and against overlaps, and then places it, cancels, or opens
 * a context menu. StartBuildMode and EndBuildMode bracket each session by hiding ducks, switching
 * camera and manager state, pausing time and saving. spawnedFlockObjects is the shared list of
 * placed objects that grass, highlighters, tile counts and house assignment all read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using Unity.VisualScripting;
using UnityEngine;
using Mivoza;
public partial class ConstructionManager : MonoBehaviour
{
    [Space(10)]
    public Vector3 buildMoveCameraOffset;

    /// <summary>
    /// Each scriptable's first-level prefab is spawned at the matching spawn position below, but
    /// only when the save holds no serialised objects.
    /// </summary>
    [Space(10)]
    public FlockObjectScriptable trainingCenter;
    public FlockObjectScriptable constructionWell;
    public FlockObjectScriptable lumberTree;

    /// <summary>
    /// HideBrambles deactivates all of these once brambles are unlocked outside the demo.
    /// </summary>
    public GameObject[] brambleObjects;
    /// <summary>
    /// Entries 0 through theFlockUnlockedAreas supply the colliders for placeableArea.
    /// UpdatePlaceableGrid then destroys or hides every entry, so these objects only exist at
    /// startup.
    /// </summary>
    public GameObject[] placeableAreaObjects;
    /// <summary>
    /// Smooth time for SmoothDamp in MoveItem. That call uses unscaled time, so the held object
    /// still moves while build mode has time scale at 0.
    /// </summary>
    public float smoothSpeed;

    /// <summary>
    /// UpdateGrass hides any child whose rounded x,z lands on an occupied tile.
    /// </summary>
    public GameObject grassParent;

    /// <summary>
    /// Update calls PlaceMode in every state except Idle, so Moving, Building and Waiting all run
    /// placement logic. None is an alias of Idle and is not a separate state.
    /// </summary>
    internal enum State
    {
        Idle,
        Moving,
        Building,
        Waiting,
        None = Idle
    }


    /// <summary>
    /// MoveItem picks one marker each frame: safe when the held object is valid, sell when a path
    /// overlaps another path, and occupied otherwise.
    /// </summary>
    public GameObject occupiedTilesPrefab;
    public GameObject safeTilesPrefab;
    public GameObject sellTilesPrefab;
    public GameObject cancelBuildCanvas;

    public Vector3Int wellSpawnPosition;
    public Vector3Int trainingCenterSpawnPosition;
    public Vector3Int treeSpawnPosition;

    /// <summary>
    /// Whole-unit (x, z) tiles where objects may stand. Every occupied and margin tile of a held
    /// object must be in this set. UpdatePlaceableGrid only ever adds to it.
    /// </summary>
    HashSet<Vector2Int> placeableArea = new HashSet<Vector2Int>();
    /// <summary>
    /// savedObjectSelected marks an existing object that was picked up to move, so EndBuildMode and
    /// PlaceObject put it back instead of treating it as new. endAfterPlace makes the next
    /// placement close build mode. pausePlaced freezes PlaceMode while a context menu or popup is
    /// open, and their callbacks clear it.
    /// </summary>
    bool savedObjectSelected, endAfterPlace, pausePlaced;

    /// <summary>
    /// Velocity carried between frames by SmoothDamp. It must persist between frames, or the motion
    /// restarts every frame.
    /// </summary>
    Vector3 smoothItemSpeed;

    internal bool hasCookingPot;
    /// <summary>
    /// Set only in Awake here. PlaceMode accepts a place click only while it is true.
    /// </summary>
    internal bool canPlace;
    /// <summary>
    /// The held object's position on the previous frame, used to derive sway in
    /// HandleObjectRotation.
    /// </summary>
    Vector3 oldPosition;

    internal FlockAIGrid flockAIGrid;

    /// <summary>
    /// Tile markers for the current frame. They are destroyed and rebuilt on every MoveItem, and
    /// cleared in EndBuildMode.
    /// </summary>
    List<GameObject> occupiedWarnings = new List<GameObject>();

    /// <summary>
    /// Assigned in Awake, so the most recently awakened manager wins.
    /// </summary>
    public static ConstructionManager instance;
    public bool showGrid;
    /// <summary>
    /// Becomes true only after Start has built the grid and loaded the objects.
    /// </summary>
    public bool finishedConstruction { get; private set; }
    public List<FlockObject> spawnedFlockObjects { get; private set; }
    public GameObject currentSelectedObject { get; private set; }

    internal State state { get; set; }
    /// <summary>
    /// When this is true as the load branch of LoadFlockObjects runs, EmptyHousesFound is scheduled
    /// for after the ducks spawn.
    /// </summary>
    internal bool emptyHouseFound;

    /// <summary>
    /// Recomputes theFlockUnlockedAreas on every load. It starts at 0, becomes 1 if the swimming
    /// trainer is unlocked or in the flock, and becomes 2 if brambles are unlocked. The bramble
    /// check comes last, so a save with both conditions ends at 2. UpdatePlaceableGrid and Start
    /// depend on this value, so Awake must run first.
    /// </summary>
    void Awake()
    {
        instance = this;
        spawnedFlockObjects = new List<FlockObject>();
        flockAIGrid = GetComponent<FlockAIGrid>();
        canPlace = true;
        SaveData.profile.theFlock.theFlockUnlockedAreas = 0;


        var swimmingTrainerStatus = SaveData.GetCharacterStatus(SaveData.OverworldCharacter.SwimmingTrainer);
        if (swimmingTrainerStatus== SaveData.OverworldCharacterStatus.Unlocked|| swimmingTrainerStatus== SaveData.OverworldCharacterStatus.InFlock)
        {
            Debug.Log("Swimming trainer unlocked construction ");
            SaveData.profile.theFlock.theFlockUnlockedAreas = 1;
        }

        // Beating the cove's tournament champion, or having tenzin unlocked, permanently sets the
        // bramble flag in the profile. This code never clears it.
        if (SaveData.GetOverworldArea(WorldMap.Area.QuackbeardsCove).beatenTournamentChampion|| SaveData.profile.theFlock.tenzinUnlocked)
        {
            if (!SaveData.profile.theFlock.bramblesUnlocked)
            {
                Debug.Log("SET AS UNLOCKED");
                SaveData.profile.theFlock.bramblesUnlocked = true;
            }
        }
        Debug.Log($"Brambles unlocked {SaveData.profile.theFlock.bramblesUnlocked}");
        if (SaveData.profile.theFlock.bramblesUnlocked)
        {
            SaveData.profile.theFlock.theFlockUnlockedAreas = 2;
        }
    }

    void OnDrawGizmos()
    {
        if (!showGrid || !Application.isPlaying) return;

        foreach (var v in placeableArea)
        {
            Gizmos.DrawSphere(new Vector3(v.x, 1, v.y), 0.1f);
        }
    }

    /// <summary>
    /// UpdatePlaceableGrid runs first because it relies on the area count set in Awake. UpdateGrass
    /// and UpdateCookingPot read spawnedFlockObjects, so they follow LoadFlockObjects.
    /// </summary>
    void Start()
    {
        if (SaveData.profile.theFlock.bramblesUnlocked && !Demo.isDemo)
        {
            HideBrambles();
        }

        state = State.Idle;

        UpdatePlaceableGrid();
        LoadFlockObjects();
        finishedConstruction = true;
        UpdateGrass();
        cancelBuildCanvas.SetActive(false);
        UpdateCookingPot();
        // For areas 1 and 2 alike, the flock manager is held in Animating until no popup is
        // showing and is then reset. This runs on every Start where the value is 1 or 2, not only
        // on the first unlock.
        if (SaveData.profile.theFlock.theFlockUnlockedAreas == 1)
        {
            TheFlockManager.instance.SetState(TheFlockManager.State.Animating);
            Co.WaitUntil(() => !PopupManager.popupShowing).Then(() =>
            {
                TheFlockManager.instance.ResetState();
            });
        }
        else if (SaveData.profile.theFlock.theFlockUnlockedAreas == 2)
        {
            TheFlockManager.instance.SetState(TheFlockManager.State.Animating);
            Co.WaitUntil(() => !PopupManager.popupShowing).Then(() =>
            {
                TheFlockManager.instance.ResetState();
            });
        }
            
        // After Co.Wait(1), area 1 plays the water cutscene and area 2 shows the vine-chop
        // dialogue. Any other value does nothing.
        Co.Wait(1).Then(() =>
        {
            if (SaveData.profile.theFlock.theFlockUnlockedAreas == 1)
            {
                TheFlockManager.instance.PlayWaterCutscene();
            }
            else if (SaveData.profile.theFlock.theFlockUnlockedAreas == 2)
            {
                TheFlockManager.instance.ShowVineChopDialogue();
            }
        });
       
       
    }
    public void HideBrambles()
    {
        brambleObjects.ForEach(x =>
        {
            x.SetActive(false);
        });
    }
    void Update()
    {
        if (state != State.Idle) PlaceMode();
    }

    public void UpdateCookingPot()
    {
        // Cached so other code can read the flag without rescanning. It must be refreshed after
        // any placement or load changes the list.
        hasCookingPot = spawnedFlockObjects.Any(x => x is CookingPot);
    }

    public HouseFlockObject FindAssignedHouse(DuckAI duckAI)
    {
        // LINQ Single throws unless exactly one house in spawnedFlockObjects has this duck
        // assigned, so calling this for a houseless duck or a doubly-housed duck fails.
        return (HouseFlockObject)spawnedFlockObjects.Single(x =>
        {
            HouseFlockObject houseObject = x as HouseFlockObject;
            if (houseObject == null) return false;
            return houseObject.assignedDuck == duckAI;
        });
    }

    /// <summary>
    /// Accepts either the FlockObject itself or a direct child of it, and ignores anything else.
    /// The object leaves spawnedFlockObjects while it is held. PlaceObject or EndBuildMode's
    /// HandleObject adds it back, and StartBuildMode(true) enters the Moving state.
    /// </summary>
    public void AttemptToMoveBuilding(GameObject selectedObject)
    {
        var flockObject = selectedObject.transform.GetComponent<FlockObject>();

        if (flockObject.IsUnityNull())
        {
            flockObject = selectedObject.transform.parent.GetComponent<FlockObject>();
        }

        if (flockObject.IsUnityNull())
        {
            return;
        }

        savedObjectSelected = true;
        currentSelectedObject = flockObject.gameObject;
        spawnedFlockObjects.Remove(flockObject);
        flockObject.ObjectPickedUp();
        StartBuildMode(true);
    }

    /// <summary>
    /// The shop status is set to BuildingDestroyed before the object is destroyed. The save and the
    /// building-grid refresh come after its removal from spawnedFlockObjects.
    /// </summary>
    public void DeleteBuilding(FlockObject selectedObject)
    {
        selectedObject.RemoveAllShadows();
        RumbleManager.Fast();
        selectedObject.PlayDemolishSound();

        if (selectedObject.TryGetComponent(out FlockBuilding flockBuilding))
        {
            flockBuilding.SetShopOverStatus(SaveData.OverworldCharacterStatus.BuildingDestroyed);
        }

        spawnedFlockObjects.Remove(selectedObject);
        Destroy(selectedObject.gameObject);
        FlockObject.SaveFlockObjects();
        flockAIGrid.UpdateBuildingGrid();
    }

    /// <summary>
    /// Returns the level of the first Well in the list, or 1 when no well has been placed.
    /// </summary>
    public int GetWellLevel()
    {
        foreach (var c in spawnedFlockObjects)
        {
            if (c is Well)
            {
                return c.GetLevel(true);
            }
        }
        return 1;
    }
    /// <summary>
    /// Spawns the upgrade directly at the original's position without entering build mode, then
    /// drops the original from the list and destroys it.
    /// </summary>
    public void BuildingUpgrade(GameObject originalBuilding, GameObject newBuilding, int level, bool buildTimerActive, bool focusCamera = true)
    {
        var originalFlockObject = originalBuilding.GetComponent<FlockObject>();

        AttemptToBuildBuilding(newBuilding, originalFlockObject.GetPosition(), level, false, buildTimerActive, focusCamera);
        spawnedFlockObjects.Remove(originalFlockObject);

        Destroy(originalBuilding);
    }

    private ItemPrice[] itemPrices;

    public void AttemptToBuildPath(GameObject pathPrefab, ItemPrice[] itemPrices)
    {
        this.itemPrices = itemPrices;
        AttemptToBuildBuilding(pathPrefab, null, 1, true);
    }

    public void AttemptToBuildBuilding(GameObject buildingToSpawn, Vector3Int? spawnPosition = null, int level = 1, bool startBuildMode = true, bool buildTimerActive = false, bool focusCamera = false)
    {
        Debug.Log("ATTEMP TO BUILD");
        var flockObject = buildingToSpawn.transform.GetComponent<FlockObject>();

        if (!flockObject)
        {
            buildingToSpawn.transform.parent.GetComponent<FlockObject>();
        }

        // Returns without doing anything when the prefab's root has no FlockObject.
        if (!flockObject)
        {
            return;
        }

        // endAfterPlace makes the next successful PlaceObject close build mode. lastPlacedBuilding
        // lets path placement immediately start another copy of the same prefab.
        endAfterPlace = true;
        lastPlacedBuilding = buildingToSpawn;

        // With startBuildMode, a held object is created and the Building state begins. Otherwise
        // the object is spawned straight into the world. Without a position, the ground point at
        // the camera's centre is rounded, so (3.4, 0.2, -1.6) becomes (3, 0, -2).
        if (startBuildMode)
        {
            currentSelectedObject = FlockObjectSpawner.CreateBuilding(buildingToSpawn, spawnPosition ?? ConvertToVector3Int(FlockCamera.instance.GetMiddleCameraPoint().point), buildingToSpawn.transform.rotation, level, flockObject.id, flockAIGrid);
            flockObject.rotation = flockObject.mainGraphic.transform.rotation;
            StartBuildMode(false);
        }
        else
        {
            var instance = FlockObjectSpawner.SpawnBuilding(buildingToSpawn, spawnPosition ?? ConvertToVector3Int(FlockCamera.instance.GetMiddleCameraPoint().point), buildingToSpawn.transform.rotation, level, flockObject.id, false, true, flockAIGrid, buildTimerActive : buildTimerActive);

            // The camera frames the new building and returns to free camera after Co.Wait(1).
            if (focusCamera)
            {
                Debug.Log("Focus camera");
                FlockCamera.instance.FocusBuilding(instance.transform);

                Co.Wait(1).Then(() =>
                {
                    FlockCamera.instance.ReturnToFreeCamera(0, false, false);
                });
            }
        }
    }

    /// <summary>
    /// Reads the bounds of every collider under the unlocked area objects and adds each whole-unit
    /// x,z inside them to placeableArea. The loop is inclusive, so with two areas unlocked, entries
    /// 0, 1 and 2 are read, and the array must be that long. Null entries are skipped.
    /// </summary>
    internal void UpdatePlaceableGrid()
    {
        List<Collider> activeColliders = new List<Collider>();

        for (int i = 0; i <= SaveData.profile.theFlock.theFlockUnlockedAreas; i++)
        {

            if (placeableAreaObjects[i])
            {
                activeColliders.AddRange(placeableAreaObjects[i].GetComponentsInChildren<Collider>(true));
                placeableAreaObjects[i].SetActive(true);
            }
        }

        foreach (var collider in activeColliders)
        {
            // Bounds are read before the collider is disabled, because a disabled Unity collider
            // reports empty bounds.
            var extend = collider.bounds.extents;
            var center = collider.bounds.center;
            collider.enabled = false;
            // Only the x and z extremes matter: start and end span x, while start2 and end2 span
            // z.
            var start = center + Vector3.Scale(extend, new Vector3(-1f, 1f, 0f));
            var end = center + Vector3.Scale(extend, new Vector3(1f, 1f, 0f));
            var start2 = center + Vector3.Scale(extend, new Vector3(0f, 1f, -1f));
            var end2 = center + Vector3.Scale(extend, new Vector3(0f, 1f, 1f));

            // Tiles run from the ceiling of the minimum up to, but not including, the maximum.
            // With centre x = 2 and extent 1.5, the span is 0.5 to 3.5, giving x = 1, 2, 3. With a
            // span of 0 to 3, x = 0, 1, 2. Overlapping colliders add each tile once, because
            // placeableArea is a set.
            for (int x = Mathf.CeilToInt(start.x); x < end.x; x++)
            {
                for (int z = Mathf.CeilToInt(start2.z); z < end2.z; z++)
                {
                    placeableArea.Add(new Vector2Int(x, z));
                }
            }
        }

        // Area objects up to the unlocked count are destroyed, since their tiles are already
        // recorded. Later ones are only hidden, unless RecruitQueue is empty, in which case every
        // entry is destroyed.
        int count = 0;

        placeableAreaObjects.ForEach(x =>
        {

            if (count<=SaveData.profile.theFlock.theFlockUnlockedAreas|| RecruitQueue.Get().Count == 0)
            {
                if(x)Destroy(x.gameObject);
            }
            else
            {

            x.gameObject.SetActive(false);
            }
            count++;
        });
    }

    void StartBuildMode(bool movingBuilding)
    {
        // The cancel canvas and the pause are skipped during the tutorial.
        cancelBuildCanvas.SetActive(!Tutorial.showTutorial);
        FlockCamera.instance.EnterBuildMode();
        HideDucks(true);

        TheFlockManager.instance.SetState(TheFlockManager.State.ConstructionMode);


        // The state is set one frame later, so PlaceMode first runs on the frame after build mode
        // was entered.
        Co.WaitForFrames(1).Then(() =>
        {
            state = movingBuilding ? State.Moving : State.Building;
        });

        // Time stops only once no popup is showing. The routine is kept so EndBuildMode can stop
        // it if it has not fired yet.
        if (!Tutorial.showTutorial)
        {
            waitRoutine = Co.WaitUntil(() => !PopupManager.popupShowing).Then(() =>
            {
                Time.timeScale = 0;
            });
        }
    }

    Co.Routine waitRoutine;

    /// <summary>
    /// The canvas spawner is toggled every time. Ducks that are sleeping or training in school, and
    /// all ducks during the tutorial, keep their visibility in both directions.
    /// </summary>
    void HideDucks(bool value)
    {
        CanvasObjectSpawner.instance.gameObject.SetActive(!value);

        TheFlockManager.instance.duckAIs.ForEach((duck) =>
        {
            if (duck.state != DuckAI.State.Sleeping && !duck.GetDuck().isTrainingInSchool && !Tutorial.showTutorial)
            {
                duck.SetDuckVisibility(!value);
            }
        });

    }

    /// <summary>
    /// The pending pause routine is stopped before time scale is restored to 1, so it cannot set
    /// the scale back to 0 afterwards. If an object is still held, HandleObject returns a moved
    /// object to its old spot and clears currentSelectedObject. The following Destroy then only
    /// removes a new, unplaced object.
    /// </summary>
    void EndBuildMode(bool resetCamera = true)
    {
        foreach (var v in occupiedWarnings) Destroy(v);

        cancelBuildCanvas.SetActive(false);

        if (waitRoutine != null && waitRoutine.running) waitRoutine.Stop();
        Time.timeScale = 1;
        HideDucks(false);

        if (resetCamera) FlockCamera.instance.ReturnToFreeCamera(0, false, false);

        if (currentSelectedObject)
        {
            if (currentSelectedObject.TryGetComponent(out FlockBuilding flockBuilding))
            {
                flockBuilding.SetShopOverStatus(SaveData.OverworldCharacterStatus.BuildingDestroyed);
            }

            HandleObject();
        }

        Destroy(currentSelectedObject);
        savedObjectSelected = false;
        state = State.Idle;
        FlockObject.SaveFlockObjects();

        // Two frames later the flock manager returns to Idle, but only if time is running. That
        // switch is skipped when time scale has dropped again, as when another build mode has
        // started in the meantime.
        Co.WaitForFrames(2).Then(() =>
        {
            if (Time.timeScale > 0.5f)
            {
                TheFlockManager.instance.SetState(TheFlockManager.State.Idle);
            }
        });
    }

    /// <summary>
    /// Acts only on a moved object: it is put back at its previous position, re-added to the list
    /// and released. Because the state is Moving, it is placed with the last flag false.
    /// </summary>
    void HandleObject()
    {
        var flockObject = currentSelectedObject.GetComponent<FlockObject>();

        if (savedObjectSelected)
        {
            Debug.Log("Second place");
            flockObject.ObjectPlaced(flockObject.GetPreviousPosition(), false, true, state != State.Moving);
            spawnedFlockObjects.Add(flockObject);
            currentSelectedObject = null;
        }
    }

    /// <summary>
    /// Returns the price of the object's current level. Objects that can be bought many times use
    /// level entry 0; for others, level 3 reads itemLevels[2]. Animal items are never returned.
    /// </summary>
    public void RefundBuilding(FlockObject flockObject)
    {
        int level = flockObject.linkedFlockData.canPurchaseMany ? 0 : flockObject.GetLevel(true) - 1;

        foreach (var v in flockObject.linkedFlockData.itemLevels[level].itemPrices)
        {
            if (v.item is AnimalItem) continue;

            if (v.item is StackableItem stackableItem)
            {
                // A stackable price returns multiplier × stackCount, so stackCount 5 with
                // multiplier 2 returns 10. Other items come back as one new instance each.
                // Activator relies on the item types having (id, count) and (id) constructors.
                var multiplier = UpgradeManager.GetObjectMultiplier(flockObject.linkedFlockData.canPurchaseMany, flockObject, true, flockObject.linkedFlockData);
                Inventory.AddItem((InventoryItem)Activator.CreateInstance(v.item.GetType(), v.item.id, multiplier * stackableItem.stackCount));
            }
            else
            {
                Inventory.AddItem((InventoryItem)Activator.CreateInstance(v.item.GetType(), v.item.id));
            }
        }
    }

    /// <summary>
    /// Set by CanPlaceObject when a path is unaffordable. PlaceObject reads it to choose the
    /// affordability popup.
    /// </summary>
    bool notEnoughMoney;

    /// <summary>
    /// The checks run in a fixed order: paused, then the right-click menu, then cancel, then move
    /// and place. Cancel ends build mode and sets Idle, so the Idle check below stops the rest of
    /// the frame. A refund happens only for new, non-path objects in the Building state.
    /// </summary>
    void PlaceMode()
    {
        if (pausePlaced)
        {
            return;
        }

        var mousePosition = CalculateItemPosition();

        if (!Tutorial.showTutorial && GameInputManager.GetKeyDown(GameInputManager.Control.RightMouse))
        {
            HandleConstructionContextMenu(mousePosition);
            return;
        }

        if (!Tutorial.showTutorial && GameInputManager.GetKeyDown(GameInputManager.Control.Cancel))
        {
            var flockObject = currentSelectedObject.GetComponent<FlockObject>();

            if (state == State.Building && flockObject is not FlockPath)
            {
                flockObject.PlayDemolishSound();
                RefundBuilding(flockObject);
            }

            pausePlaced = false;
            EndBuildMode();
        }

        if (mousePosition.IsUnityNull() || state == State.Idle) return;

        MoveItem(mousePosition);

        if (canPlace)
        {
            if (MenuControlHelper.instance.MouseClicked() || GameInputManager.GetKeyDown(GameInputManager.Control.Select))
            {
                PlaceObject(mousePosition);
            }
        }
    }

    /// <summary>
    /// pausePlaced stays true until a menu action or the menu's close callback clears it. A moved
    /// object with an active building site offers demolish with refund, while other moved objects
    /// offer demolish without refund.
    /// </summary>
    void HandleConstructionContextMenu(Vector3 itemPosition)
    {
        pausePlaced = true;

        if (state == State.Moving && currentSelectedObject.GetComponent<FlockObject>().isBuildingSiteActive)
        {
            Debug.Log("First");
            ContextMenu.Show(itemPosition, "Construction Helper", () => { pausePlaced = false; }, ("Demolish Construction", () => { ConstructionHelper(true); }), ("Cancel Move", () =>
            {
                pausePlaced = false;
                EndBuildMode();
            }));
            return;
        }

        if (state == State.Moving)
        {
            Debug.Log("Second");
            ContextMenu.Show(itemPosition, "Construction Helper", () => { pausePlaced = false; }, ("Demolish Building", () => { ConstructionHelper(false); }), ("Cancel Move", () =>
            {
                pausePlaced = false;
                EndBuildMode();
            }));
            return;
        }

        // Cancelling a new build refunds it and plays the demolish sound, except for paths.
        if (state == State.Building)
        {
            Debug.Log("Third");
            ContextMenu.Show(itemPosition, "Construction Helper", () => { pausePlaced = false; }, ("Cancel Build", () =>
            {
                pausePlaced = false;

                if (currentSelectedObject.GetComponent<FlockObject>() is not FlockPath)
                {
                    RefundBuilding(currentSelectedObject.GetComponent<FlockObject>());
                    currentSelectedObject.GetComponent<FlockObject>().PlayDemolishSound();
                }
                EndBuildMode();
            }));
            return;
        }
    }

    /// <summary>
    /// Queues a confirmation popup. The left button just ends the move, so the object is put back.
    /// The right button first clears savedObjectSelected, so EndBuildMode does not re-add it. When
    /// refund is true, the refund runs before the delete, because RefundBuilding reads the object's
    /// level.
    /// </summary>
    public void ConstructionHelper(bool refund)
    {
        if (refund)
        {
            PopupManager.AddToQueue(new BuildingDestroyPopUp(true, false)
            {
                leftButtonAction = () =>
                {
                    pausePlaced = false;
                    EndBuildMode();
                },
                rightButtonAction = () =>
                {
                    pausePlaced = false;
                    savedObjectSelected = false;
                    RefundBuilding(currentSelectedObject.GetComponent<FlockObject>());
                    DeleteBuilding(currentSelectedObject.GetComponent<FlockObject>());
                    EndBuildMode();
                }
            });
        }
        else
        {
            PopupManager.AddToQueue(new BuildingDestroyPopUp(false, false)
            {
                leftButtonAction = () =>
                {
                    pausePlaced = false;
                    EndBuildMode();
                },
                rightButtonAction = () =>
                {
                    pausePlaced = false;
                    savedObjectSelected = false;
                    DeleteBuilding(currentSelectedObject.GetComponent<FlockObject>());
                    EndBuildMode();
                }
            });
        }
    }

    void MoveItem(Vector3Int itemPosition)
    {
        var item = currentSelectedObject.transform;
        // A max speed of 999 and unscaled delta time keep the glide working while time scale is 0.
        item.position = Vector3.SmoothDamp(item.position, itemPosition, ref smoothItemSpeed, smoothSpeed, 999f, Time.unscaledDeltaTime);

        var flockObject = currentSelectedObject.GetComponent<FlockObject>();

        if (flockObject is not FlockPath)
        {
            HandleObjectRotation(item, flockObject);
        }

        // The logical position is the snapped target tile, not the smoothed transform, so validity
        // is judged where the object will land.
        flockObject.position = itemPosition;
        flockObject.SetIsValid(CanPlaceObject(flockObject));
        flockObject.UpdateValidity();

        foreach (var v in occupiedWarnings) Destroy(v);

        bool isPath = flockObject is FlockPath;
        // Only the first overlapping object is checked. A path over a path shows the sell marker
        // instead of the occupied markers.
        bool overlapsWithPath = isPath && overlappingObjects.Count > 0 && overlappingObjects[0] is FlockPath;

        // When invalid and not over a path, the held object's margin area is marked, and each
        // object it overlaps gets a marker over its own occupied tiles.
        if (flockObject.IsValid())
        {
            CreateTileWarning(flockObject, true, safeTilesPrefab);
        }
        else
        {
            if (overlapsWithPath)
            {
                CreateTileWarning(flockObject, true, sellTilesPrefab);
            }
            else
            {
                CreateTileWarning(flockObject, true, occupiedTilesPrefab);

                foreach (var v in overlappingObjects)
                {
                    CreateTileWarning(v, false, occupiedTilesPrefab);
                }
            }
        }
    }

    /// <summary>
    /// Casts down from height 1 for up to 3 units onto Terrain. No marker is made if nothing is hit
    /// or the ground is below -0.5.
    /// </summary>
    void CreateTileWarning(FlockObject flockObject, bool useMargin, GameObject prefab)
    {
        var groundMask = LayerExtensions.GetLayerMask("Terrain");

        if (!Physics.Raycast(CollisionHelper.WithY(flockObject.transform.position, 1), Vector3.down, out var hit, 3, groundMask))
        {
            return;
        }

        if (hit.point.y < -0.5f) return;

        var instance = Instantiate(prefab);
        instance.transform.position = CollisionHelper.WithY(flockObject.transform.position, 0.02f);

        var tiles = useMargin ? flockObject.GetMarginTiles() : flockObject.GetOccupiedTiles();

        // The marker is sized to the tiles' bounding box. Tiles with x from -1 to 2 give sizeX =
        // 4.
        var sizeX = tiles.Max(t => t.x) - tiles.Min(t => t.x) + 1;
        var sizeZ = tiles.Max(t => t.y) - tiles.Min(t => t.y) + 1;

        instance.transform.GetChild(0).localScale = new Vector3(sizeX, sizeZ, 1);
        instance.transform.SetPosY(hit.point.y + 0.02f);

        // The marker is tilted so its up axis follows the ground normal under the object.
        var pot = Quaternion.FromToRotation(instance.transform.up, hit.normal);
        instance.transform.rotation = pot * (instance.transform.rotation);

        occupiedWarnings.Add(instance);
    }

    /// <summary>
    /// Outside the tutorial, a path must be affordable for its current level. Every priced item
    /// must be held, in at least the quantity scaled by the object's multiplier. Any shortfall sets
    /// notEnoughMoney and rejects at once.
    /// </summary>
    bool CanPlaceObject(FlockObject flockObject)
    {
        notEnoughMoney = false;
        var scriptableObject = flockObject.flockObjectScriptable;

        if (!Tutorial.showTutorial && flockObject is FlockPath)
        {
            int level = flockObject.level;

            foreach (var v in scriptableObject.itemLevels[level - 1].itemPrices)
            {
                if (!Inventory.ContainsItem(v.item))
                {
                    notEnoughMoney = true;
                    return false;
                }

                if (Inventory.GetCount(v.item) < v.GetQuantity(UpgradeManager.GetObjectMultiplier(flockObject)))
                {
                    notEnoughMoney = true;
                    return false;
                }
            }
        }

        // Both the occupied tiles and the surrounding margin tiles must lie inside placeableArea.
        var occupiedTiles = flockObject.GetOccupiedTiles();
        var marginTiles = flockObject.GetMarginTiles();

        var isValid = true;
        foreach (var v in occupiedTiles)
        {
            if (!placeableArea.Contains(v))
            {
                isValid = false;
                break;
            }
        }

        if (isValid)
        {
            foreach (var v in marginTiles)
            {
                if (!placeableArea.Contains(v))
                {
                    isValid = false;
                    break;
                }
            }
        }

        // FindOverlappingObjects appears before isValid, so it is evaluated on every check even
        // when the tiles are already out of bounds.
        return !(FindOverlappingObjects(occupiedTiles, flockObject is FlockPath || flockObject is FarmingPatchFlockObject)) && isValid;
    }

    void HandleObjectRotation(Transform currentObject, FlockObject flockObject)
    {
        if (flockObject is FlockPath) return;

        // Displacement is scaled to a 60 fps frame. Moving 0.1 in a 1/30 s frame gives 0.1 / 2 =
        // 0.05, which is 2.5 degrees of tilt after the ×50 below.
        Vector3 sway = (currentObject.position - oldPosition) * 1 / (Time.unscaledDeltaTime * 60f);
        var mainGraphic = flockObject.mainGraphic;

        // Billboarded types face the camera and roll by sideways sway on top of their stored
        // rotation. Other objects pitch with forward sway and roll with sideways sway.
        if (flockObject is TwoDFlockObject || flockObject is SeedBox || flockObject is HouseFlockObject)
        {
            mainGraphic.transform.Billboard();
            var euler = mainGraphic.transform.eulerAngles;
            euler.z = sway.x * 50f;
            mainGraphic.transform.eulerAngles = flockObject.rotation.eulerAngles + euler;
        }
        else
        {
            mainGraphic.transform.eulerAngles = new Vector3(sway.z * -50f, 0, sway.x * 50);
        }

        oldPosition = currentObject.position;
    }

    Vector3Int CalculateItemPosition()
    {
        var mousePosition = FlockCamera.instance.MousePositionRaycast(LayerMask.GetMask("Terrain"), true).point;
        // Rounds to the nearest whole tile with y fixed at 0. Mathf.RoundToInt sends halves to the
        // even number, so 2.5 becomes 2 and 3.5 becomes 4.
        return new Vector3Int(Mathf.RoundToInt(mousePosition.x), 0, Mathf.RoundToInt(mousePosition.z));
    }

    GameObject lastPlacedBuilding;
    Vector3Int lastPlacePosition;

    /// <summary>
    /// Does nothing while a popup shows. An invalid non-path object is simply not placed.
    /// </summary>
    void PlaceObject(Vector3Int position)
    {
        if (PopupManager.popupShowing) return;

        var flockObject = currentSelectedObject.GetComponent<FlockObject>();

        if (!flockObject.IsValid())
        {
            if (flockObject is FlockPath)
            {
                // A path that overlaps nothing but is unaffordable gets a popup. Otherwise, every
                // overlapping path is deleted, with its level-0 prices shown as item feedback, and
                // the graphics of neighbouring similar paths are refreshed.
                if (overlappingObjects.Count == 0 && notEnoughMoney)
                {
                    PopupManager.AddToQueue(new SingleButtonNoTitle()
                    {
                        message = "You can't afford to build that!",
                        buttonLabel = "Okay"
                    });
                    return;
                }

                foreach (var false_path_object in overlappingObjects)
                {
                    if (false_path_object is FlockPath false_path)
                    {
                        foreach (var ip in false_path.flockObjectScriptable.itemLevels[0].itemPrices)
                        {
                            ItemGained.Create(ip, false_path.transform.position, false);
                            Inventory.AddItem(ip.item, -1);
                        }

                        DeleteBuilding(false_path);
                    }
                }

                var path = (FlockPath)flockObject;
                path.ClearSimilarPathCache();
                print("GCC: " + path.similarPathFlockObjects.Count);
                foreach (var sp in path.similarPathFlockObjects)
                {
                    if (sp.includePath)
                    {
                        sp.includedPath.UpdatePathGraphic();
                    }
                    else
                    {
                        ((FlockPath)sp).UpdatePathGraphic();
                    }
                }
            }

            return;
        }

        // The last ObjectPlaced flag is true only for new objects, never for moved ones, paths or
        // farming patches. Only new non-2D buildings subscribe their highlighter here.
        var building = !savedObjectSelected;

        if (flockObject is FlockPath || flockObject is FarmingPatchFlockObject) building = false;

        flockObject.ObjectPlaced(position, false, true, building);

        if (building && flockObject is not TwoDFlockObject)
        {
            if (flockObject.GetComponentInChildren<DrawHighlight>())
            {
                flockObject.GetComponentInChildren<DrawHighlight>().Subscribe();
            }
        }

        spawnedFlockObjects.Add(flockObject);
        lastPlacePosition = currentSelectedObject.transform.position.ToVector3Int();
        currentSelectedObject = null;
        state = State.Waiting;

        // A moved object or a one-shot build closes build mode, keeping the camera in place for
        // paths. Otherwise only a save is made.
        if (savedObjectSelected || endAfterPlace)
        {
            endAfterPlace = false;
            savedObjectSelected = false;
            EndBuildMode(!(flockObject is FlockPath));
        }
        else
        {
            FlockObject.SaveFlockObjects();
        }

        UpdateGrass();
        UpdateCookingPot();

        // Laying a path immediately starts building the same path prefab at the spot just placed,
        // so paths can be laid one after another.
        if (flockObject is FlockPath)
        {
            AttemptToBuildBuilding(lastPlacedBuilding, lastPlacePosition);
        }
    }

    /// <summary>
    /// Reads the held house's position before AttemptToBuildBuilding replaces currentSelectedObject
    /// with the new path. It then places that path at once, one tile toward -z from the house.
    /// </summary>
    void BuildHutPath(HouseFlockObject houseFlockObject)
    {
        var pathPrefab = TheFlockManager.GetFlockObjectScriptable(UpgradeManager.UpgradeUICategory.Paths, 0).itemLevels[0].flockObjectPrefab;


        var houseFlockPosition = currentSelectedObject.transform.position;
        var position = new Vector3Int(houseFlockPosition.x.RoundToInt(1), 0, houseFlockPosition.z.RoundToInt(1));
        AttemptToBuildBuilding(pathPrefab, position + Vector3Int.back);

        PlaceObject(position + Vector3Int.back);
    }

    /// <summary>
    /// Only occupied tiles hide grass; margin tiles do not. Each child's position is rounded to a
    /// tile before the lookup.
    /// </summary>
    void UpdateGrass()
    {
        HashSet<Vector2Int> buildingPositions = new HashSet<Vector2Int>();

        foreach (var f in spawnedFlockObjects)
        {
            foreach (var b in f.GetOccupiedTiles())
            {
                buildingPositions.Add(b);
            }
        }

        foreach (Transform child in grassParent.transform)
        {
            var position = new Vector2Int(Mathf.RoundToInt(child.position.x), Mathf.RoundToInt(child.position.z));

            if (buildingPositions.Contains(position))
            {
                child.gameObject.SetActive(false);
            }
            else
            {
                child.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Frees duckAI from the first other house that matches it. With reassignReplaceDuck, every
    /// duck assigned to any house is struck from the candidates, and the freed house takes the one
    /// remaining duck.
    /// </summary>
    public void UnAssignDuckFromOtherHouses(DuckAI duckAI, HouseFlockObject baseHouse, bool reassignReplaceDuck)
    {
        HouseFlockObject houseToReplace = null;
        var availableDucks = TheFlockManager.instance.duckAIs.ToList();

        bool unassigned = false;

        foreach (var v in spawnedFlockObjects)
        {
            if (v.TryGetComponent(out HouseFlockObject houseFlockObject))
            {
                if (!unassigned && baseHouse != houseFlockObject && houseFlockObject.IsMatchingDuck(duckAI))
                {
                    houseFlockObject.RemoveDuck();
                    houseToReplace = houseFlockObject;
                    unassigned = true;
                }

                if (houseFlockObject.assignedDuck && reassignReplaceDuck)
                {
                    availableDucks.Remove(houseFlockObject.assignedDuck);
                }
            }
        }

        // Single throws unless exactly one duck is left unhoused, so this path requires one spare
        // duck.
        if (houseToReplace && reassignReplaceDuck) houseToReplace.SetAssignedDuck(availableDucks.Single());
        if (houseToReplace) houseToReplace.SaveFlockObject();
    }

    /// <summary>
    /// Maps a 2D (x, y) onto the ground plane as (x, height, y).
    /// </summary>
    public static Vector3 ConvertToVector3(Vector2 vector2Int, float y = 0)
    {
        return new Vector3(vector2Int.x, y, vector2Int.y);
    }

    public static Vector3Int ConvertToVector3Int(Vector3 vector3)
    {
        return new Vector3Int(Mathf.RoundToInt(vector3.x), Mathf.RoundToInt(vector3.y), Mathf.RoundToInt(vector3.z));
    }

    /// <summary>
    /// Tiles are concatenated per object, so tiles shared by several objects appear more than once.
    /// </summary>
    public List<Vector2Int> GetBuildingLocations()
    {
        List<Vector2Int> buildingPositions = new List<Vector2Int>();

        foreach (var v in spawnedFlockObjects)
        {
            buildingPositions.AddRange(v.GetOccupiedTiles());
        }

        return buildingPositions;
    }

    /// <summary>
    /// A save with no objects gets the three starter objects, a lumber refresh and a save, then
    /// returns early, which skips UpdateHighlighters. Otherwise, every serialised object is
    /// respawned and the well is brought up to date.
    /// </summary>
    public void LoadFlockObjects()
    {
        if (SaveData.profile.theFlock.serialisedFlockObjects.Count == 0)
        {
            var trainingCenterObject = trainingCenter.itemLevels[0].flockObjectPrefab;
            FlockObjectSpawner.SpawnBuilding(trainingCenterObject, trainingCenterSpawnPosition, trainingCenterObject.transform.rotation, 1,
                trainingCenterObject.GetComponent<FlockObject>().id, true, false, flockAIGrid);

            var constructionWellObject = constructionWell.itemLevels[0].flockObjectPrefab;
            FlockObjectSpawner.SpawnBuilding(constructionWellObject, wellSpawnPosition, constructionWellObject.transform.rotation, 1,
            constructionWellObject.GetComponent<FlockObject>().id, true, false, flockAIGrid);

            var lumberTreeObject = lumberTree.itemLevels[0].flockObjectPrefab;
            FlockObjectSpawner.SpawnBuilding(lumberTreeObject, treeSpawnPosition, lumberTreeObject.transform.rotation, 1,
            lumberTreeObject.GetComponent<FlockObject>().id, true, false, flockAIGrid);

           ((LumberResource)spawnedFlockObjects.First(x=>x is LumberResource)).RefreshResource();

            FlockObject.SaveFlockObjects();
            return;
        }
        else
        {
            foreach (var v in SaveData.profile.theFlock.serialisedFlockObjects)
            {
                FlockObjectSpawner.TrySpawnFlockObject(v, flockAIGrid);
            }
        

        // wellLevel = count of SpecialItem(0) + the well's level − 2. With 1 item and level 2 that
        // is 1. A tournament completion of 3 then gives a difference of 2, so the loop upgrades
        // twice. A fractional difference such as 2.5 still gives 2 upgrades.
        int wellLevel= Inventory.GetCount(new SpecialItem(0))+ Well.instance.level-2;

        float completedTournaments = SaveData.profile.GetTournamentCompletionLevel();

        Debug.Log($"Possible well level {wellLevel} TCompletion {completedTournaments}");

        if (completedTournaments > wellLevel)
        {
            float differenceInLevels = completedTournaments - wellLevel;

            for (int i = 1; i <= differenceInLevels; i++)
            {
                UpgradeManager.UpgradeFlockObject(Well.instance, false );
                Debug.Log("Well Upgraded");

            }

        }

            // Both follow-ups wait until ducks have spawned, since they assign or move ducks.
            if (emptyHouseFound)
            {
                Co.WaitUntil(()=>TheFlockManager.instance.spawnedDucks).Then(()=> EmptyHousesFound());
            }

            if (TimeManager.instance.currentTime == TimeManager.DayPart.Night)
            {
                Co.WaitUntil(() => TheFlockManager.instance.spawnedDucks).Then(() => TeleportAllDucksToSleep());
            }
        }

        FlockObject.SaveFlockObjects();
        UpdateHighlighters();

    }

    void TeleportAllDucksToSleep()
    {  
        foreach (var v in spawnedFlockObjects)
        {
            if (v is HouseFlockObject houseFlockObject)
            {
                houseFlockObject.TeleportDuckToSleep();
            }
        }
    }

    /// <summary>
    /// Each duck without a house gets the next empty house in list order. There must be at least as
    /// many empty houses as unhoused ducks, or emptyHouses[0] throws.
    /// </summary>
    void EmptyHousesFound()
    {
        Debug.Log("Empty House Found");

        HashSet<int> ducksAssignedIds = new HashSet<int>();
        List<HouseFlockObject> emptyHouses = new List<HouseFlockObject>();

        foreach (var v in spawnedFlockObjects)
        {
            if (v is HouseFlockObject houseFlockObject)
            {
                if (houseFlockObject.assignedDuck)
                {
                    ducksAssignedIds.Add(houseFlockObject.assignedDuck.GetDuck().id);
                }
                else
                {
                    emptyHouses.Add(houseFlockObject);
                }
            }
        }

        foreach (var v in TheFlockManager.instance.duckAIs)
        {
            if (!ducksAssignedIds.Contains(v.GetDuck().id))
            {
                emptyHouses[0].SetAssignedDuck(v);
                emptyHouses.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Objects are processed from highest z to lowest. An object whose backward ray, cast from 1
    /// unit up over 20 units, hits another object takes the opposite highlight id; otherwise it
    /// keeps its id. Both cases subscribe.
    /// </summary>
    void SetHighlighterSettings(List<FlockObject> flockObjects)
    {
        var orderedDistance = flockObjects.OrderByDescending(f => f.position.z);

        foreach (var v in orderedDistance)
        {
            if (Physics.Raycast(v.transform.position + Vector3.up, Vector3.back, out var hit, 20, LayerExtensions.GetLayerMask("FlockObject")))
            {
                foreach (var v2 in v.GetComponentsInChildren<DrawHighlight>())
                {
                    var hit2 = hit.transform.GetComponentInParent<FlockObject>().GetComponentInChildren<DrawHighlight>();
                    // The id becomes 1 minus the hit object's first highlight id. When the hit
                    // object has no highlight, the result is 1 − 1 = 0.
                    v2.id = 1 - (hit2 ? hit2.id : 1);
                    v2.Subscribe();
                }


            }
            else
            {
                foreach (var v2 in v.GetComponentsInChildren<DrawHighlight>())
                {
                    v2.Subscribe();
                }
            }
        }
    }

    /// <summary>
    /// Margin and occupied tiles are summed per object. A tile covered by several objects' tiles or
    /// margins is counted once for each, and the open count is the grid size minus that sum.
    /// </summary>
    public (int occupiedTiles, int availableTiles) GetTilesData()
    {
        int effectedTiles = 0;
        int openTiles = 0;

        foreach (var v in spawnedFlockObjects)
        {
            effectedTiles += v.GetMarginTiles().Length;
            effectedTiles += v.GetOccupiedTiles().Length;
        }

        openTiles = flockAIGrid.GetGrid().Count - effectedTiles;

        return (effectedTiles, openTiles);
    }

    public int GetObjectCount(FlockObject flockObject, bool isRefunding, FlockObjectScriptable flockObjectScriptable)
    {
        // Without an instance, a house can still be counted through its prefab, while any other
        // type returns 0.
        if (!flockObject && flockObjectScriptable.itemLevels[0].flockObjectPrefab.GetComponent<FlockObject>() is HouseFlockObject)
        {
            flockObject = flockObjectScriptable.itemLevels[0].flockObjectPrefab.GetComponent<FlockObject>();
        }

        if (!flockObject)
        {
            return 0;
        }

        if (flockObject is HouseFlockObject)
        {
            // House ids index a five-slot tally, so ids must be 0 to 4. The result counts houses
            // whose id is at least the given id: ids [0, 1, 1, 3] queried with id 1 give 3.
            var results = new int[5];
            foreach (var v in spawnedFlockObjects)
            {
                if (v is HouseFlockObject)
                {
                    results[v.id]++;
                }
            }

            int total = 0;
            for (int i = flockObject.id; i <= 4; i++)
            {
                total += results[i];
            }

            return total;
        }
        else
        {
            // Counts objects sharing the same data. When refunding, the object itself is left out.
            return spawnedFlockObjects.Count(x => x.linkedFlockData == flockObject.linkedFlockData && (!isRefunding || flockObject != x));
        }
    }

    /// <summary>
    /// Buildings are processed back to front, so each finds its highlight id already set on any
    /// building up to 9 tiles behind it. A building takes the opposite of that id, or 1 when
    /// nothing is behind. A chain A at z = 10, B at z = 8 and C at z = 5 gets 1, 0, 1.
    /// </summary>
    public void UpdateHighlighters()
    {
        var buildings = spawnedFlockObjects.Where(f => f is not FlockPath && f is not TwoDFlockObject).OrderByDescending(f => f.position.z).ToArray();

        foreach (var v in buildings)
        {
            bool matched = false;

            for (int i = 1; i < 10 && !matched; i++)
            {
                foreach (var bt in v.GetHighlighterBackTiles())
                {
                    foreach (var f in buildings)
                    {
                        foreach (var ft in f.GetHighlighterBackTiles())
                        {
                            // A match means another building has a back tile exactly i rows
                            // further in +z than one of this building's back tiles. The search
                            // stops at the nearest such row.
                            if (ft.Equals(bt + Vector2Int.up * i))
                            {
                                foreach (var drawHighlight in v.GetComponentsInChildren<DrawHighlight>())
                                {
                                    if (f.GetComponentInChildren<DrawHighlight>())
                                    {
                                        drawHighlight.ChangeId(1 - f.GetComponentInChildren<DrawHighlight>().id);
                                    }
                                }

                                matched = true;
                                break;
                            }
                        }

                        if (matched) break;
                    }

                    if (matched) break;
                }
            }

            if (matched) continue;

            foreach (var drawHighlight in v.GetComponentsInChildren<DrawHighlight>())
            {
                drawHighlight.ChangeId(1);
            }
        }
    }

    /// <summary>
    /// Read by MoveItem and PlaceObject right after CanPlaceObject has run for the held object.
    /// </summary>
    private List<FlockObject> overlappingObjects;
}
