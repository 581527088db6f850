/*
 * Runs one farm patch that an assigned duck moves through a cycle: rake it, plant a seed, water it
 * while it grows, then harvest it and return it to empty. DuckInteract sends each visit to a
 * handler for the current stage. The handler either sends the duck off to fetch a missing tool or
 * seed, or starts the duck's action and calls ChangeStage. ChangeStage waits a time looked up in
 * interactTimes, then sets the stage, saves and runs the visual update. Update grows planted crops
 * and tints watered soil, and harvesting rolls crop and seed counts from the glove upgrade grade.
 */
using System;
using System.Collections.Generic;
using Highlighters;
using Mivoza;
using UnityEngine;
using System.Linq;
using UnityEngine.Serialization;

public class FarmingPatchFlockObject : InteractiveFlockObject
{
    #region Variables

    public SpriteRenderer cropImage;
    /// <summary>
    /// Crop definitions searched by seedId when a seed is planted or a saved crop is loaded.
    /// </summary>
    public CropScriptableObject[] allCrops;
    public CropStage stage;
    [SerializeField] private bool _watered;
    /// <summary>
    /// Growth progress in seconds, scaled by 1.25 while watered, and compared against
    /// currentCrop.timeToGrow.
    /// </summary>
    internal float timeSpentGrowing;
    /// <summary>
    /// Ensures the half-grown sprite is shown once, and only before the ready check can pass.
    /// </summary>
    private bool passedHalfGrowth;
    public Renderer meshRenderer;
    public GameObject meshObject;
    public Color originalColour;
    public Color wateredColour;
    /// <summary>
    /// Holds the pending stage change, so UnAssignDuck can stop it before the stage advances.
    /// </summary>
    private Co.Routine waitRoutine;
    public Mesh preRake;
    public Mesh rake;
    private MeshFilter meshFilter;
    public InteractTimes[] interactTimes;
    private Sprite cropSprite;
    public CropScriptableObject currentCrop { get; private set; }

    public bool watered {
        get => _watered;
        set => _watered = value;
    }

    public enum CropStage
    {
        Empty,
        Raked,
        Planted,
        Ready,
        // the names the save code uses for a patch holding a crop
        Crop = Planted,
        Removing = Ready,
    }
    
    #endregion
    
    #region FlockObject Overrides
    
    /// <summary>
    /// Resets the visuals to an untouched patch; meshObject must carry a MeshFilter or the mesh
    /// assignment fails.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        cropImage.gameObject.SetActive(false);
        timeSpentGrowing = 0;
        meshFilter = meshObject.GetComponent<MeshFilter>();
        meshFilter.mesh = preRake;
        meshRenderer.material.color = originalColour;
    }

    private void Update()
    {
        if (stage == CropStage.Planted)
        {
            // Example: with timeToGrow 60, an unwatered crop is ready after 60 seconds and a
            // watered one after 48.
            timeSpentGrowing += Time.deltaTime * (watered ? 1.25f : 1f);

            // This check runs before the ready check, so a frame that crosses both thresholds sets
            // the half flag and then still reaches Ready in the same frame.
            if ((!passedHalfGrowth && timeSpentGrowing >= currentCrop.timeToGrow / 2))
            {
                cropImage.sprite = currentCrop.halfGrown;
                passedHalfGrowth = true;
            }
            
            if (passedHalfGrowth && timeSpentGrowing >= currentCrop.timeToGrow)
            {
                cropImage.sprite = currentCrop.ready;
                // Passes useAssignedDuck false, so no tool lookup happens and the wait is zero;
                // the reset below keeps this from firing again on the next frame.
                ChangeStage(CropStage.Ready, () => { }, false);
                timeSpentGrowing = 0;
                passedHalfGrowth = false;
                watered = false;
            }
        }

        // Rain waters the patch at every stage and also re-waters it right after a harvest-ready
        // reset.
        var currentWeatherType = TimeManager.instance.currentWeather.type;
        if (currentWeatherType == TimeManager.Weather.Type.LightRain || currentWeatherType == TimeManager.Weather.Type.Thunder)
        {
            watered = true;
        }
        
        // Repaints every frame, so any colour set elsewhere only lasts until the next Update.
        meshRenderer.material.color = watered ? wateredColour : originalColour;
    }

    public void LoadCurrentCrop(int seedId)
    {
        // Used on load, so SetObjectState can find sprites for the Planted and Ready stages; the
        // amount of 1 plays no part in the lookup.
        currentCrop = MatchToScriptableObject(new Seed(seedId, 1));
    }

    protected override void DuckInteract(DuckAI duckAI, bool directed, int extraData = -1)
    {
        base.DuckInteract(duckAI, directed, extraData);

        switch (stage)
        {
            case CropStage.Empty:
                HandleEmpty(directed);
                break;
            case CropStage.Raked:
                HandleRaked(directed);
                break;
            case CropStage.Planted:
                HandlePlanted(directed);
                break;
            case CropStage.Ready:
                HandleReady(directed);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    #endregion

    #region Interaction State Handling

    /// <summary>
    /// Blocks further interaction for the given seconds, 5 by default, and restores it by a delayed
    /// callback.
    /// </summary>
    private void SetUnusableTimer(float time = 5)
    {
        isUsable = false;
        Mivoza.Co.Wait(time).Then(() =>
        {
            isUsable = true;
        });
    }

    private void HandleEmpty(bool directed)
    {
        // A missing rake sends the duck to fetch one rather than raking.
        if (MustFindTool(Tool.ToolType.Rake))
        {
            HandleGardenShedSearch(directed);
            return;
        }
        
        assignedDuck.taskManager.StartAction(DuckAI.State.Raking, directed, this, (int)GetToolType());
        assignedDuck.LookAt(transform.position);
        ChangeStage(CropStage.Raked, () =>
        {
            meshFilter.mesh = rake;
        });
    }
    
    /// <summary>
    /// The wait time is read for the stage being left, because GetToolType and the lookup use the
    /// old stage. The Raked stage needs no tool, so it uses the Rusty row. Single throws unless
    /// interactTimes holds exactly one entry for that stage and one time for that grade. After the
    /// wait, the new stage is saved before afterAction runs.
    /// </summary>
    public void ChangeStage(CropStage newStage, Action afterAction, bool useAssignedDuck = true)
    {
        float timeToWaitForStage = 0;
        
        if (useAssignedDuck)
        {
            var type = GetToolType();
            var upgradeGrade = AbstractUpgrade.UpgradeGrade.Rusty;
            if (type != Tool.ToolType.Nothing)
            {
                upgradeGrade = SaveData.profile.theFlock.GetAbstractUpgrade(AbstractUpgrade.ConvertTool(type)).grade; 
            }
            
            timeToWaitForStage = interactTimes.Single(x => x.stage == stage).upgradeTimes
                .Single(x => x.toolUpgrade == upgradeGrade).time;
        }

        waitRoutine = Mivoza.Co.Wait(timeToWaitForStage).Then(() =>
        {
            stage = newStage;
            SaveFlockObject();
            afterAction?.Invoke();

            // A duck on a directed task aimed at this patch is sent moving again and the patch
            // stays usable; otherwise the patch is locked for half a second.
            if (assignedDuck && assignedDuck.taskManager.currentTask.target && assignedDuck.taskManager.currentTask.target == this && assignedDuck.taskManager.currentTask.wasDirected)
            {
                assignedDuck.movement.StartMoving(false);
                return;
            }

            SetUnusableTimer(0.5f);
        });
    }

    private bool MustFindTool(Tool.ToolType toolType)
    {
        // True when the duck holds no tool or holds a different type, which means it must go and
        // find one.
        if (assignedDuck.cropTool == null)
        {
            return true;
        }

        return assignedDuck.cropTool.type != toolType;
    }

    private void HandleRaked(bool directed)
    {
        // With no seed in hand, the duck is sent to the first seed box that has seeds, and the
        // seed box is told to return it here.
        if (assignedDuck.seed == null)
        {
            List<SeedBox> gardeningSheds;

            if (!UpgradeManager.TryFindSpawnedBuildings(out gardeningSheds, false))
            {
                SetUnusableTimer();
                return;
            }
            
            foreach (var seedBox in gardeningSheds)
            {
                if(!seedBox.HasSeeds()) continue;
                
                Co.Wait(0.5f).Then(() =>
                {
                    seedBox.SetReturnObject(this, assignedDuck);
                    seedBox.AIDuckInteract(assignedDuck, directed);
                });
                return;
            }
            
            // No seed box, or none with seeds, locks the patch for 5 seconds.
            SetUnusableTimer();
            return;
        }
        
        // currentCrop is set now, before the wait, so the planted sprite is available when the
        // stage change completes.
        currentCrop = MatchToScriptableObject(assignedDuck.seed);
        assignedDuck.taskManager.StartAction(DuckAI.State.Planting, directed, this, (int)GetToolType());
        assignedDuck.LookAt(transform.position);
        ChangeStage(CropStage.Planted, () =>
        {
            cropImage.sprite = currentCrop.planted;
            cropImage.gameObject.SetActive(true);
            assignedDuck.seed = null;
        });
    }

    private CropScriptableObject MatchToScriptableObject(Seed seed)
    {
        // Returns the first crop whose seedId matches, or null after logging an error.
        foreach (var currentCrop in allCrops)
        {
            if (currentCrop.seedId == seed.id)
            {
                return currentCrop;
            }
        }
        
        Debug.LogError($"No seed exists fo this type ID :{seed.id}");
        return null;
    }

    private void HandlePlanted(bool directed)
    {
        // Watering an already watered patch is refused with a thought and a 5 second lock.
        if (watered)
        {
            assignedDuck.HaveThought(TalkativeAIDuck.ThoughtType.Cross, "Plant is already watered, nothing I can do");
            SetUnusableTimer();
            return;
        }
        
        if (MustFindTool(Tool.ToolType.WateringCan))
        {
            HandleGardenShedSearch(directed);
            return;
        }
        
        assignedDuck.taskManager.StartAction(DuckAI.State.Watering, directed, this, (int)GetToolType());
        
        // After 1.5 seconds, a Hardwood can also waters orthogonal neighbours (distance 1) and a
        // Gold can waters all eight surrounding patches (distance up to 2). A Rusty can waters
        // only this patch. The stage does not change when watering.
        Co.Wait(1.5f).Then(() =>
        {
            var upgradeGrade = SaveData.profile.theFlock.GetAbstractUpgrade(AbstractUpgrade.UpgradeType.WateringCan).grade;
            var spawnedObjects = ConstructionManager.instance.spawnedFlockObjects.OfType<FarmingPatchFlockObject>().ToList();

            foreach (var flockObject in spawnedObjects)
            {
                var distance = DistanceFromFarmingPatch(flockObject.position);
                if (upgradeGrade == AbstractUpgrade.UpgradeGrade.Hardwood && distance == 1)
                {
                    flockObject.Watered();
                    continue;
                }

                if (upgradeGrade == AbstractUpgrade.UpgradeGrade.Gold && distance <= 2)
                {
                    flockObject.Watered();
                }
            }

            Watered();
            SetUnusableTimer(2);
        });
        
        assignedDuck.LookAt(transform.position);
    }

    public void Watered()
    {
        watered = true;
    }

    /// <summary>
    /// Measures distance on the x and z grid axes, and turns any axis gap of 2 or more into 4, so a
    /// sum of 2 or less means an adjacent tile. Example: offset (1,0) gives 1, (1,1) gives 2, and
    /// (2,0) gives 4, which is outside every watering range.
    /// </summary>
    private int DistanceFromFarmingPatch(Vector3Int positionToCheck)
    {
        int xdif = Mathf.Abs(positionToCheck.x - position.x);
        int ydif = Mathf.Abs(positionToCheck.z - position.z);

        //Get Manhatten distance
        if (xdif >= 2)
        {
            xdif = 4;
        }

        if (ydif >= 2)
        {
           ydif = 4;
        }

        return xdif + ydif;
    }

    private void HandleReady(bool directed)
    {
        if (MustFindTool(Tool.ToolType.Gloves))
        {
            HandleGardenShedSearch(directed);
            return;
        }

        // Points the duck's animation at this patch before the pluck action starts.
        assignedDuck.GetComponentInChildren<DuckAnimation>().farmingPatchFlockObject = this;
        
        // Harvest resets the patch straight to Empty with the unraked mesh, and items are created
        // only once the wait finishes.
        ChangeStage(CropStage.Empty, () =>
        {
            cropImage.sprite = null;
            cropImage.gameObject.SetActive(false);
            meshFilter.mesh = preRake;
            CreateItems();
        });
        
        assignedDuck.taskManager.StartAction(DuckAI.State.Plucking, directed, this, (int)GetToolType());
        assignedDuck.LookAt(transform.position);
    }

    private void CreateItems()
    {
        // Both counts are rolled before any item is created; the duckroot flag below is set even
        // if the crop roll gives nothing.
        int amountToCreate = RandomCropChance();
        int seedAmountToCreate = RandomSeedChance();
        
        // Relies on currentCrop being set by planting or by LoadCurrentCrop; it is not cleared
        // after harvest.
        if (currentCrop.cropId == 0)
        {
            SaveData.profile.grownDuckroot = true;
        }
        
        SaveData.profile.AddFarmingId(currentCrop.cropId);

        //Create Crops
        for (int i = 0; i < amountToCreate; i++)
        {
            // Each crop unit spawns a pickup visual and also goes straight into the inventory.
            CollectedItem.Create(currentCrop.cropType, transform.position);
            Inventory.AddItem(new Crop(currentCrop.cropId, 1));
            
            if (currentCrop.cropId == 0)
            {
                SaveData.profile.duckrootsGrown++;
            }
            else if (currentCrop.cropId == 3)
            {
                SaveData.profile.grownJuicespruce = true;
            }
            else if (currentCrop.cropId == 4)
            {
                SaveData.profile.grownDazeradish = true;
            }
        }
        
        //Create Seeds
        for (int i = 0; i < seedAmountToCreate; i++)
        {
            CollectedItem.Create(currentCrop.seedType, transform.position);
            Inventory.AddItem(new Seed(currentCrop.seedId, 1));
        }
    }

    /// <summary>
    /// Uses a single roll for both thresholds, and oneChance is always 1, so every harvest gives at
    /// least one crop. Example: Rusty gives 2 crops when the roll is 0.05 or less, otherwise 1.
    /// Grades other than the three listed throw.
    /// </summary>
    private int RandomCropChance()
    {
        var amount = 0;

        var upgradeGrade = SaveData.profile.theFlock.GetAbstractUpgrade(AbstractUpgrade.UpgradeType.GardeningGloves).grade;
        var oneChance = 0f;
        var twoChance = 0f;
        
        switch (upgradeGrade)
        {
            case AbstractUpgrade.UpgradeGrade.Rusty:
                oneChance = 1f;
                twoChance = 0.05f;
                break;
            case AbstractUpgrade.UpgradeGrade.Hardwood:
                oneChance = 1f;
                twoChance = 0.15f;
                break;
            case AbstractUpgrade.UpgradeGrade.Gold:
                oneChance = 1f;
                twoChance = 0.25f;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        
        var randomChance = UnityEngine.Random.Range(0f, 1f);
        if (randomChance <= oneChance)
        {
            amount++;
        }
        
        if (randomChance <= twoChance)
        {
            amount++;
        }

        return amount;
    }
    
    /// <summary>
    /// Uses a single roll against two thresholds, so 2 seeds require the roll to pass both. Example
    /// for Rusty: a roll of 0.05 or less gives 2 seeds, up to 0.3 gives 1, and above that gives
    /// none.
    /// </summary>
    private int RandomSeedChance()
    {
        var amount = 0;

        var upgradeGrade = SaveData.profile.theFlock.GetAbstractUpgrade(AbstractUpgrade.UpgradeType.GardeningGloves).grade;
        var oneChance = 0f;
        var twoChance = 0f;
        
        switch (upgradeGrade)
        {
            case AbstractUpgrade.UpgradeGrade.Rusty:
                oneChance = 0.3f;
                twoChance = 0.05f;
                break;
            case AbstractUpgrade.UpgradeGrade.Hardwood:
                oneChance = 0.4f;
                twoChance = 0.15f;
               break;
            case AbstractUpgrade.UpgradeGrade.Gold:
                oneChance = 0.5f;
                twoChance = 0.25f;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
        
        var randomChance = UnityEngine.Random.Range(0f, 1f);
        if (randomChance <= oneChance)
        {
            amount++;
        }
        
        if (randomChance <= twoChance)
        {
            amount++;
        }

        return amount;
    }

    #endregion
    
    #region Gardening Shed Search Logic

    /// <summary>
    /// Looks for a gardeners shed holding the tool needed for the current stage; no shed at all
    /// locks the patch for 5 seconds.
    /// </summary>
    private void HandleGardenShedSearch(bool directed)
    {
        List<GardenersShed> gardenersSheds;

        //Checks if gardeners shed exists
        if (!UpgradeManager.TryFindSpawnedBuildings(out gardenersSheds, false))
        {
            SetUnusableTimer();
            return;
        }

        var toolType = GetToolType();

        //Checks if tool exists in sheds
        foreach (var shed in gardenersSheds)
        {
            if (!shed.HasToolAvailable(GetToolType())) continue;
            
            // Copies the assigned duck now, because the callback runs half a second later.
            var duck = assignedDuck;
            Co.Wait(0.5f).Then(() =>
            {
                shed.SetReturnObject(this, duck);
                shed.AIDuckInteract(duck, directed, (int)toolType);
            });
            return;
        }

        // If no shed has the tool, the first other duck that holds that tool type and is not on a
        // directed task is told to drop its items. The search then runs again from the start.
        foreach (var duck in TheFlockManager.instance.duckAIs)
        {
            if (duck == assignedDuck || duck.cropTool == null || duck.taskManager.currentTask.wasDirected || toolType != duck.cropTool.type) continue;
            
            duck.AttemptToDropItems();
            HandleGardenShedSearch(directed);
            return;
        }

        // Nobody can supply the tool, so the duck shows a cross thought and the patch is locked
        // for 5 seconds.
        assignedDuck.HaveThought(TalkativeAIDuck.ThoughtType.Cross, "We dont have the tool so what am I meant to do?");
        SetUnusableTimer();
    }

    #endregion
    
    #region Flock Object Overrides

    public override (int, float) GetObjectState()
    {
        // Saves the stage as an int, paired with the profile's current game time.
        return ((int)stage, SaveData.profile.gameTime);
    }

    /// <summary>
    /// Starts from the raked mesh and original colour, then lets each stage override them. Planted
    /// and Ready read currentCrop, so LoadCurrentCrop must run first. Planted shows the planted
    /// sprite even if growth was past half, because Update swaps in the half-grown sprite once the
    /// restored time passes half.
    /// </summary>
    public override void SetObjectState(int value, float growthTime)
    {
        stage = (CropStage)value;
        meshFilter.mesh = rake;
        meshRenderer.material.color = originalColour;

        switch (stage)
        {
            case CropStage.Empty:
                cropImage.sprite = null;
                cropImage.gameObject.SetActive(false);
                meshFilter.mesh = preRake;
                break;
            
            case CropStage.Raked:
                cropImage.sprite = null;
                cropImage.gameObject.SetActive(false);
                break;
            
            case CropStage.Planted:
                cropImage.sprite = currentCrop.planted;
                cropImage.gameObject.SetActive(true);
                meshRenderer.material.color = wateredColour;
                break;
            
            case CropStage.Ready:
                cropImage.sprite = currentCrop.ready;
                cropImage.gameObject.SetActive(true);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    public override FlockNeed GetFlockNeed()
    {
        return isBuildingSiteActive ? FlockNeed.Construction : FlockNeed.Food;
    }

    public Tool.ToolType GetToolType()
    {
        // Gives the tool each stage requires; Raked needs only a seed, so it reports Nothing.
        switch (stage)
        {
            case CropStage.Empty:
                return Tool.ToolType.Rake;
            case CropStage.Raked:
                return Tool.ToolType.Nothing;
            case CropStage.Planted:
                return Tool.ToolType.WateringCan;
            case CropStage.Ready:
                return Tool.ToolType.Gloves;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Fixed weights per stage: Ready ranks highest at 1.4 and Planted lowest at 1.1.
    /// </summary>
    public static float GetScore(CropStage cropStage)
    {
        switch (cropStage)
        {
            case CropStage.Empty:
                return 1.2f;
            case CropStage.Raked:
                return 1.3f;
            case CropStage.Planted:
                return 1.1f;
            case CropStage.Ready:
                return 1.4f;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Inverse of GetToolType: gives the stage in which a given tool is used.
    /// </summary>
    public static CropStage ConvertToCropStage(Tool.ToolType toolType)
    {
        switch (toolType)
        {
            case Tool.ToolType.WateringCan:
                return CropStage.Planted;
            case Tool.ToolType.Gloves:
                return CropStage.Ready;
            case Tool.ToolType.Rake:
                return CropStage.Empty;
            case Tool.ToolType.Nothing:
                return CropStage.Raked;
            default:
                throw new ArgumentOutOfRangeException(nameof(toolType), toolType, null);
        }
    }

    public void Initialise(bool isWatered, float growthTime)
    {
        // Ignored unless the stage is already Planted, so it must follow SetObjectState to take
        // effect.
        if (stage != CropStage.Planted) return;
        
        watered = isWatered;
        timeSpentGrowing = growthTime;
    }


    public override void UnAssignDuck()
    {
        // While a building site is active or has its own duck, only the base unassign runs and no
        // pending change is stopped.
        if (isBuildingSiteActive || (buildingSite && buildingSite.buildingSiteDuck))
        {
            base.UnAssignDuck();
            return;
        }

        // Stops a pending stage change, so the stage does not advance once its duck is gone.
        if (waitRoutine != null && waitRoutine.running)
        {
            waitRoutine.Stop();
        }
        
        base.UnAssignDuck();
    }

    #endregion

    #region Highlighting

    public override void MouseEnter()
    {
        GetComponentInChildren<DrawHighlight>().WhiteHighlight();
    }

    public override void MouseExit()
    {
        GetComponentInChildren<DrawHighlight>().RemoveWhiteHighlight();
    }

    #endregion
    
    public override Vector2Int[] GetMarginTiles()
    {
        // The patch occupies only its own grid tile.
        return new[] { transform.position.ConvertToVector2Int() };
    }

    /// <summary>
    /// One row of the wait table: the time for a stage's interaction, listed per tool grade.
    /// </summary>
    [Serializable]
    public class InteractTimes
    {
        public CropStage stage;
        public UpgradeTime[] upgradeTimes;
    }

    [Serializable]
    public class UpgradeTime
    {
        public AbstractUpgrade.UpgradeGrade toolUpgrade;
        public float time;
    }
    
}
