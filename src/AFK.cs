/*
 * Simulates the flock while the player is away from it. A persistent singleton rebuilds a
 * lightweight model of ducks, buildings, crops and houses from SaveData.profile, then runs eight
 * independent coroutines. Each coroutine waits a fixed or derived interval and writes its changes
 * straight back into the save data, the inventory and AFKTracker. UpdateModel must fill the lists
 * before the coroutines read them, so StartAfk calls it first, and UpdateConstruction calls it
 * again whenever a building finishes. Every coroutine spins while its gate property is true,
 * waits, then re-checks the gate, so nothing is applied if the flock scene opens or time is paused
 * during the wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UI.Notifications;
using UnityEngine;
using Mivoza;
using Random = UnityEngine.Random;

public class AFK : MonoBehaviour
{
    public static AFK instance;
    /// <summary>
    /// Static, so it outlives any instance. Once it is set, StartAfk only refreshes the model and
    /// never starts a second set of coroutines.
    /// </summary>
    private static bool initialised = false;

    private bool hasJanitorStation = false;
    private bool hasCookingPot = false;
    /// <summary>
    /// Static so that FarmingPatch and AfkDuck code can read them without an AFK reference. They
    /// are cleared and set again on every UpdateModel call.
    /// </summary>
    internal static bool hasGardenShed = false;
    internal static bool hasStage = false;

    private List<IEnumerator> enumerators;

    /// <summary>
    /// Runs automatically when the game loads. The created GameObject survives scene loads, so
    /// coroutines started on it keep running across scenes.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    public static void Init()
    {
        instance = new GameObject(nameof(AFK)).AddComponent<AFK>();
        DontDestroyOnLoad(instance.gameObject);
    }

    /// <summary>
    /// All lists are cleared and refilled by UpdateModel. Most entries wrap the save data's own
    /// serialized objects, so their changes persist without copying back.
    /// </summary>
    public List<Resource> resources = new List<Resource>();
    public List<AfkDuck> ducks = new List<AfkDuck>();
    public List<Construction> constructions = new List<Construction>();
    public List<Toilet> toilets = new List<Toilet>();
    public List<House> houses = new List<House>();
    public List<SeedBox> seedBoxes = new List<SeedBox>();
    public List<FarmingPatch> farmingPatches = new List<FarmingPatch>();
    public List<SeedPipes> seedPipes = new List<SeedPipes>();


    public void UpdateModel()
    {
        resources.Clear();
        ducks.Clear();
        constructions.Clear();
        toilets.Clear();
        // House fractions are captured in list order before the clear, then handed back by
        // position when the houses are rebuilt.
        var crystalgenerations = new List<float>();
        if (houses.Count > 0) crystalgenerations = houses.Select(x => x.partCrystalGeneration).ToList();
        houses.Clear();
        seedBoxes.Clear();
        farmingPatches.Clear();
        seedPipes.Clear();
        hasJanitorStation = false;
        hasCookingPot = false;
        hasGardenShed = false;
        hasStage = false;

        foreach (var duck in SaveData.profile.flockDucks)
        {
            // Ducks training in school take no part in the simulation at all.
            if (duck.isTrainingInSchool) continue;
            ducks.Add(new AfkDuck()
            {
                duck = duck
            });
        }

        Debug.Log($"Duck count {ducks.Count}");

        // Keeps only the first duck for each id. The ducks list above is built before this step
        // runs.
        SaveData.profile.flockDucks = SaveData.profile.flockDucks.GroupBy(p => p.id).Select(g => g.First()).ToList();
        foreach (var flockObjectSerialized in SaveData.profile.theFlock.serialisedFlockObjects)
        {
            if (flockObjectSerialized.isUnderConstruction)
            {
                // A site counts as staffed only when it names a duck that is neither the main duck
                // nor one of the school ducks.
                constructions.Add(new Construction()
                {
                    assignedDuck = flockObjectSerialized.buildingSiteDuckID > -1 &&  SaveData.profile.mainDuck.id != flockObjectSerialized.buildingSiteDuckID && SaveData.profile.schoolDucks.Count(x => x.duckId == flockObjectSerialized.buildingSiteDuckID) == 0,
                    name = flockObjectSerialized.name,
                    flockObjectSerialized = flockObjectSerialized
                });
                // An unfinished building adds nothing else, so for example a toilet under
                // construction is never used.
                continue;
            }

            if (flockObjectSerialized.category == UpgradeManager.UpgradeUICategory.Resources)
            {
                resources.Add(new Resource()
                {
                    id = flockObjectSerialized.id
                });
            }
            
            if (flockObjectSerialized.category == UpgradeManager.UpgradeUICategory.Misc)
            {
                // Both ids are feeding pipes; id 6 marks the super pipe that consumes super seeds.
                if (flockObjectSerialized.id is 5 or 6) // food pipe
                {
                    seedPipes.Add(new SeedPipes()
                    {
                        flockObjectSerialized = flockObjectSerialized,
                        super =  flockObjectSerialized.id == 6
                    });
                }
            }

            if (flockObjectSerialized.category == UpgradeManager.UpgradeUICategory.Misc &&
                flockObjectSerialized.id == 3) // toilet
            {
                toilets.Add(new Toilet()
                {
                    state = (ToiletFlockObject.State) flockObjectSerialized.objectState,
                    flockObjectSerialized = flockObjectSerialized
                });
            }

            if (flockObjectSerialized.category == UpgradeManager.UpgradeUICategory.Misc &&
                flockObjectSerialized.id == 1) // janitor station
            {
                hasJanitorStation = true;
            }

            if (flockObjectSerialized.category == UpgradeManager.UpgradeUICategory.Misc &&
                flockObjectSerialized.id == 0) // cooking pot
            {
                hasCookingPot = true;
            }

            if (flockObjectSerialized.category == UpgradeManager.UpgradeUICategory.Housing &&
                flockObjectSerialized.housingDuckID > -1) // houses
            {
                // A house whose resident is in school produces nothing.
                if (SaveData.profile.schoolDucks.Count(x => x.duck != null && x.duck.id == flockObjectSerialized.housingDuckID) != 0) continue;
                var crystalGeneration = HouseCrystalGeneration(flockObjectSerialized.id);
                houses.Add(new House()
                {
                    assignedDuck = SaveData.profile.flockDucks.Single(x => x.id == flockObjectSerialized.housingDuckID),
                    crystalGeneration = crystalGeneration,
                    partCrystalGeneration = crystalgenerations.Count >= houses.Count + 1 ? crystalgenerations[houses.Count] : 0
                });
            }

            if (flockObjectSerialized.category == UpgradeManager.UpgradeUICategory.Farming &&
                flockObjectSerialized.id == 2) // seed boxes
            {
                seedBoxes.Add(new SeedBox()
                {
                    flockObjectSerialized = flockObjectSerialized
                });
            }

            if (flockObjectSerialized.category == UpgradeManager.UpgradeUICategory.Farming &&
                flockObjectSerialized.id == 1) // Garden Shack
            {
                hasGardenShed = true;
            }

            if (flockObjectSerialized.category == UpgradeManager.UpgradeUICategory.Farming &&
                flockObjectSerialized.id == 0) // farming patches
            {
                // Grades and hasDuck (true when any non-main duck exists) are snapshots taken at
                // build time. The seedBoxes field gets the shared AFK list itself, so boxes found
                // later in this loop are visible too.
                farmingPatches.Add(new FarmingPatch()
                {
                    cropStage = (FarmingPatchFlockObject.CropStage) flockObjectSerialized.objectState,
                    flockObjectSerialized = flockObjectSerialized,
                    glovesGrade = SaveData.profile.theFlock.GetAbstractUpgrade(AbstractUpgrade.UpgradeType.GardeningGloves).grade,
                    waterCanGrade = SaveData.profile.theFlock.GetAbstractUpgrade(AbstractUpgrade.UpgradeType.WateringCan).grade,
                    hasDuck = ducks.Any(x => !x.IsMainDuck()),
                    seed = flockObjectSerialized.seeds.Count > 0 ? flockObjectSerialized.seeds[0] : null,
                    seedBoxes = seedBoxes,
                });
            }
            
            if (flockObjectSerialized.category == UpgradeManager.UpgradeUICategory.Decorations &&
                flockObjectSerialized.id == 9) // Stage
            {
                hasStage = true;
            }
        }

        Debug.Log($"House count {houses.Count}");
    }

    /// <summary>
    /// Wraps a seed-box flock object whose seeds list is edited in place.
    /// </summary>
    public class SeedBox
    {
        public FlockObjectSerialized flockObjectSerialized;

        /// <summary>
        /// Always clears the out value first, so a failed call leaves the caller's variable null.
        /// </summary>
        public bool TryTakeSeed(out SeedSerialized seed)
        {
            seed = null;
            if (!HasSeed()) return false;

            // Takes one seed from a randomly chosen stack and removes the stack once it reaches
            // zero.
            seed = flockObjectSerialized.seeds.Random();
            seed.stackCount -= 1;
            if (seed.stackCount <= 0) flockObjectSerialized.seeds.Remove(seed);

            return true;
        }
        
        public bool HasSeed() => flockObjectSerialized.seeds.Count > 0;
    }
    
    public class SeedPipes
    {
        public FlockObjectSerialized flockObjectSerialized;

        public bool super;

        /// <summary>
        /// Consumes one seed from the profile's shared counters and feeds the duck 0.1 hunger. The
        /// super pipe also grants energy XP.
        /// </summary>
        public void FeedSeed(AfkDuck duck)
        {
            // Logs one seed used, with 1 for super and 0 for basic.
            AFKTracker.instance.UpdateFlockBuildingData(AFKTracker.BuildingData.SeedPipe, super ? 1 : 0, -1);
            if (super)
            {
                SaveData.profile.superSeedCount--;

                duck.duck.attributes.AddHunger(0.1f);
                duck.duck.stats.energy.xp += FoodPipe.GetSuperSeedXP(duck.duck);
                return;
            }
            
            SaveData.profile.basicSeedCount--;

            duck.duck.attributes.AddHunger(0.1f);
        }

        public bool HasSeed()
        {
            return super ? SaveData.profile.superSeedCount > 0 : SaveData.profile.basicSeedCount > 0;
        }
    }

    /// <summary>
    /// Cycles a patch through Empty, Raked, Planted and Ready, each call advancing at most one
    /// stage.
    /// </summary>
    public class FarmingPatch
    {
        public FarmingPatchFlockObject.CropStage cropStage;
        public SeedSerialized seed;
        public bool hasDuck;
        public AbstractUpgrade.UpgradeGrade glovesGrade;
        public AbstractUpgrade.UpgradeGrade waterCanGrade;

        public FlockObjectSerialized flockObjectSerialized;
        public List<SeedBox> seedBoxes;

        public void Update(float deltaTime)
        {
            switch (cropStage)
            {
                case FarmingPatchFlockObject.CropStage.Empty:
                    HandleEmpty();
                    break;
                case FarmingPatchFlockObject.CropStage.Raked:
                    HandleRaked();
                    break;
                case FarmingPatchFlockObject.CropStage.Planted:
                    HandlePlanted(deltaTime);
                    break;
                case FarmingPatchFlockObject.CropStage.Ready:
                    HandleReady();
                    break;
            }
        }


        /// <summary>
        /// Every transition clears isWatered, so watering only ever speeds up the current growth.
        /// </summary>
        private void UpdateState()
        {
            flockObjectSerialized.isWatered = false;
            cropStage = cropStage switch
            {
                FarmingPatchFlockObject.CropStage.Empty => FarmingPatchFlockObject.CropStage.Raked,
                FarmingPatchFlockObject.CropStage.Raked => FarmingPatchFlockObject.CropStage.Planted,
                FarmingPatchFlockObject.CropStage.Planted => FarmingPatchFlockObject.CropStage.Ready,
                FarmingPatchFlockObject.CropStage.Ready => FarmingPatchFlockObject.CropStage.Empty,
                _ => cropStage
            };
        }

        private void HandleEmpty()
        {
            if(!hasDuck) return;
            // Raking needs both a non-main duck and the garden shed.
            if (hasGardenShed) UpdateState();
        }

        private void HandleRaked()
        {
            //needs seed
            if(!hasDuck) return;
            // Any stops at the first box that yields a seed. If every box fails, the seed field
            // ends up null and the patch stays Raked.
            if (seedBoxes.Any(seedBox => seedBox.TryTakeSeed(out seed)))
            {
                AFKTracker.instance.UpdateFlockBuildingData(AFKTracker.BuildingData.Seed, seed.id, -1);
                // The timer is copied from the seed so HandlePlanted can count it down in the
                // saved object.
                flockObjectSerialized.cropGrowTimeRemaining = seed.growTime;
                UpdateState();
            }
        }

        private void HandlePlanted(float deltaTime)
        {
            // Growth needs no duck. With deltaTime 20, a watered patch loses 25 seconds and a dry
            // one loses 20.
            flockObjectSerialized.cropGrowTimeRemaining -= flockObjectSerialized.isWatered ? deltaTime * 1.25f : deltaTime;
            if (flockObjectSerialized.cropGrowTimeRemaining <= 0)
            {
                UpdateState();
            }
            else
            {
                // Each call that doesn't finish the crop rolls to water it for the next call, with
                // the chance set by the watering can grade.
                float chance = 1;
                switch (waterCanGrade)
                {
                    case AbstractUpgrade.UpgradeGrade.Rusty:
                        chance = 0.4f;
                        break;
                    case AbstractUpgrade.UpgradeGrade.Hardwood:
                        chance = 0.8f;
                        break;
                    case AbstractUpgrade.UpgradeGrade.Gold:
                        chance = 1f;
                        break;
                    default:
                        // A grade outside these three throws here and ends the farming coroutine.
                        throw new ArgumentOutOfRangeException();
                }

                if (UnityEngine.Random.Range(0f, 1f) < chance)
                {
                    flockObjectSerialized.isWatered = true;
                }
            }
        }

        private void HandleReady()
        {
            if(!hasDuck) return;
            if(!hasGardenShed) return;
            // Harvesting also stops at night, unlike the farming coroutine's own gate.
            if(flockAndInNightOrPaused) return;
            var droppedItem = new Crop(seed.id, 1);

            Inventory.AddItem(droppedItem);
            SaveData.profile.AddFarmingId(droppedItem.id);
            AFKTracker.instance.UpdateFlockBuildingData(AFKTracker.BuildingData.Crop, droppedItem.id, 1);
            
            if (droppedItem.id == 0)
            {
                SaveData.profile.grownDuckroot = true;
                SaveData.profile.duckrootsGrown++;
            }
            
            // The gloves grade sets two thresholds that are tested against one shared roll.
            float first;
            float second;
            switch (glovesGrade)
            {
                case AbstractUpgrade.UpgradeGrade.Rusty:
                    first = 0.9f;
                    second = 0.1f;
                    break;
                case AbstractUpgrade.UpgradeGrade.Hardwood:
                    first = 0.95f;
                    second = 0.3f;
                    break;
                case AbstractUpgrade.UpgradeGrade.Gold:
                    first = 1f;
                    second = 0.6f;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Since second is below first, the second seed always comes with the first. Example
            // with Hardwood: a roll of 0.2 gives two seeds, 0.5 gives one and 0.97 gives none.
            var chance = Random.Range(0, 1f);

            //First
            if (chance <= first)
            {
                Seed first_extra_seed = new Seed(seed.id, 1);
                AFKTracker.instance.UpdateFlockBuildingData(AFKTracker.BuildingData.SeedInventory, first_extra_seed.id, 1);
                Inventory.AddItem(first_extra_seed);
            }

            // Second
            if (chance <= second)
            {
                Seed second_extra_seed = new Seed(seed.id, 1);
                AFKTracker.instance.UpdateFlockBuildingData(AFKTracker.BuildingData.SeedInventory, second_extra_seed.id, 1);
                Inventory.AddItem(second_extra_seed);
            }

            UpdateState();
        }
    }

    /// <summary>
    /// Maps a resource building id to the material it yields.
    /// </summary>
    public class Resource
    {
        public int id;
        /// <summary>
        /// Recomputed on every access, so each read returns a new MaterialItem.
        /// </summary>
        public MaterialItem item => MatchInventoryItem();

        public MaterialItem MatchInventoryItem()
        {
            // Ids 2, 4 and 5 yield a zero-size stack until the matching tool's grade is above
            // None.
            bool hatchetOwner = SaveData.profile.theFlock.GetAbstractUpgrade(AbstractUpgrade.UpgradeType.Hatchet).grade != AbstractUpgrade.UpgradeGrade.None;
            bool pickaxeOwner = SaveData.profile.theFlock.GetAbstractUpgrade(AbstractUpgrade.UpgradeType.Pickaxe).grade != AbstractUpgrade.UpgradeGrade.None;
            bool gardeningGlovesOwner = SaveData.profile.theFlock.GetAbstractUpgrade(AbstractUpgrade.UpgradeType.GardeningGloves).grade != AbstractUpgrade.UpgradeGrade.None;
            return id switch
            {
                0 => new MaterialItem(1, 1),
                1 => new MaterialItem(5, 1),
                2 => new MaterialItem(2, hatchetOwner ? 1 : 0),
                3 => new MaterialItem(0, 1),
                4 => new MaterialItem(3, pickaxeOwner ? 1 : 0),
                5 => new MaterialItem(4, gardeningGlovesOwner ? 1 : 0),
                _ => null
            };
        }

        public void Update()
        {
            // The tracker and the inventory each get their own freshly built item.
            AFKTracker.instance.UpdateFlockBuildingData(AFKTracker.BuildingData.Resource, id, item.stackCount);
            Inventory.AddItem(item);
        }
    }

    /// <summary>
    /// Wraps a profile duck and applies the time-based changes to its attributes.
    /// </summary>
    public class AfkDuck
    {
        public Duck duck;

        float happinessDecreaseMultiplier = 5f;

        public void Update(float timePassed, bool hasCookingPot)
        {
            // A is negative. Example: a 600 s day with a 120 s night and 30 s passed gives -30/480
            // × 0.5 = -0.03125.
            var A = -(1f / (TimeManager.instance.fullDayLength - TimeManager.instance.GetNightLength())) * timePassed * 0.5f;
            if (IsMainDuck())
            {
                // The main duck only gains happiness (0.15625 in the example) and skips every
                // other change.
                duck.attributes.AddHappiness(-A * happinessDecreaseMultiplier);
                return;
            }

            if (TimeManager.instance.currentTime == TimeManager.DayPart.Night)
            {
                // At night sleepiness grows by the share of the night that passed.
                duck.attributes.AddSleepiness(1f / TimeManager.instance.GetNightLength() * timePassed);
            }
            else
            {
                // By day sleepiness falls only while it is at least -0.2.
                if (duck.attributes.sleepiness >= -0.2f)
                {
                    duck.attributes.AddSleepiness(A);
                }

                duck.attributes.AddHappiness(A * happinessDecreaseMultiplier);
            }

            // A cooking pot doubles the hunger change: A/5 instead of A/10, which is -0.00625
            // against -0.003125 in the example.
            duck.attributes.AddHunger(hasCookingPot ? A / 5f : A / 10f);
            duck.attributes.AddToilet(A * 2);
        }

        public bool IsMainDuck()
        {
            if (SaveData.profile.mainDuck == null) return false;
            return SaveData.profile.mainDuck.id == duck.id;
        }

        /// <summary>
        /// Both ducks gain equal happiness and friendship. The duck with the better overall stats
        /// may then teach the other one skill.
        /// </summary>
        public void TalkToDuck(Duck otherDuck, float timePassed)
        {
            var hasBetterStats = duck.stats.HasBetterOverallStats(otherDuck.stats);
            Duck higher = hasBetterStats ? duck : otherDuck;
            Duck lower = hasBetterStats ? otherDuck : duck;
            // Uses the whole day length rather than daytime only. With 600 s and 5 s passed, A is
            // about 0.00417, so each duck gains about 0.0417.
            var A = 1f / TimeManager.instance.fullDayLength * timePassed * 0.5f;
            higher.attributes.AddHappiness(A * happinessDecreaseMultiplier * 2);
            lower.attributes.AddHappiness(A * happinessDecreaseMultiplier * 2);

            higher.AddFriendship(lower.id, 0.01f);
            lower.AddFriendship(higher.id, 0.01f);


            // Teaching only happens if CanTeach allows it and at least one skill is returned by
            // GetAllBetterSkills.
            if (!higher.stats.CanTeach(lower.stats)) return;

            Duck.Stats.GetAllBetterSkills(higher.stats, lower.stats, out var skills);
            if (skills.Count == 0)
            {
                return;
            }

            Duck.Skill chosenSkill;
            if (skills.Count == 1)
            {
                chosenSkill = skills[0];
            }
            else
            {
                chosenSkill = skills.Random();
            }

            // Starts from the teacher's level in that skill. Level 35 gives 4, 4.4 if they are
            // friends and 5.72 if a stage also exists.
            float xpToAdd = Mathf.CeilToInt(higher.stats.GetLevel(chosenSkill) / 10f);

            //Bonus
            if (higher.AreFriends(lower.id))
            {
                xpToAdd *= 1.1f;
            }

            if (hasStage)
            {
                xpToAdd *= 1.3f;
            }

            // Then scaled by the learner's level remapped from the 0–100 range onto 1–3.
            xpToAdd *= lower.stats.GetStat(chosenSkill).level.Remap(0, 100, 1, 3);

            lower.stats.GetStat(chosenSkill).xp += xpToAdd;
        }
    }

    /// <summary>
    /// A building site. Only staffed sites advance.
    /// </summary>
    public class Construction
    {
        public bool assignedDuck;
        public string name;
        public FlockObjectSerialized flockObjectSerialized;

        /// <summary>
        /// On completion the site frees its duck, clears the saved construction flag and zeroes the
        /// timer so it never goes negative, then pushes a notification with the building name.
        /// </summary>
        public void Update(float timeToRemove)
        {
            if(!assignedDuck) return;
            flockObjectSerialized.buildTimeRemaining -= timeToRemove;
            if (flockObjectSerialized.buildTimeRemaining <= 0)
            {
                this.assignedDuck = false;
                flockObjectSerialized.isUnderConstruction = false;
                flockObjectSerialized.buildTimeRemaining = 0;
                NotificationsManager.instance.PushNotificationImmediately(NotificationData.NotificationType.BuildingReady,
                    new string[] { name });
            }
        }
    }

    /// <summary>
    /// Tracks a toilet's working state and keeps the saved objectState in step.
    /// </summary>
    public class Toilet
    {
        public ToiletFlockObject.State state;
        public FlockObjectSerialized flockObjectSerialized;

        /// <summary>
        /// Fully relieves the duck. After more than 5 uses, each further use has a 20% chance to
        /// break the toilet.
        /// </summary>
        public void Use(Duck duck)
        {
            duck.attributes.toilet = 1;
            flockObjectSerialized.uses++;
            if (flockObjectSerialized.uses > 5 && Random.Range(0f, 1f) < 0.2f)
            {
                SetToiletState(ToiletFlockObject.State.Broken);
            }
        }

        /// <summary>
        /// Returning to Working resets the use counter, so breakage needs another 5 uses first.
        /// </summary>
        public void SetToiletState(ToiletFlockObject.State newState)
        {
            this.state = newState;
            flockObjectSerialized.objectState = (int)newState;
            if (newState == ToiletFlockObject.State.Working)
            {
                flockObjectSerialized.uses = 0;
            }
        }
    }

    /// <summary>
    /// Pays crystal feathers to the house's resident during the night.
    /// </summary>
    public class House
    {
        public Duck assignedDuck;
        public int crystalGeneration;
        public float partCrystalGeneration;

        /// <summary>
        /// Caps a day's pay. Example: base 12 with a multiplier of 2 gives 24.
        /// </summary>
        private int maxCrystalGeneration =>
            Mathf.CeilToInt(crystalGeneration * SaveData.CrystalFeatherMultiplier());
        
        public void Update(float generationMultiplier)
        {
            
            // Each payment is at least 1. With a cap of 24 and a generation multiplier of 0.1, 24
            // × 0.1 × 1.3 = 3.12, which rounds to 3.
            var crystalsGiven = Math.Max(maxCrystalGeneration * generationMultiplier * 1.3f, 1f);
            // The cap is checked before paying, so the last payment of a night can exceed it.
            if (SaveData.profile.FindDuckFeatherGeneration(assignedDuck.id).totalCrystalFeathersGeneratedToday >= maxCrystalGeneration) return;
            Inventory.AddItem(CurrencyItem.CrystalFeathers(Mathf.RoundToInt(crystalsGiven)));
            SaveData.profile.AddCrystalFeather(Mathf.RoundToInt(crystalsGiven), assignedDuck.id);
        }

        /// <summary>
        /// Called every frame while the flock scene is open or time is paused.
        /// </summary>
        public void Reset()
        {
            partCrystalGeneration = 0;
        }
    }
    

    /// <summary>
    /// Base crystal feathers for each house id; unknown ids give 0.
    /// </summary>
    public static int HouseCrystalGeneration(int houseId) => houseId switch
    {
        0 => 3,
        1 => 3,
        2 => 5,
        3 => 8,
        4 => 12,
        _ => 0
    };
    /// <summary>
    /// In the editor, AFK starts by itself in any scene but the title screen.
    /// </summary>
    private void Start()
    {

        if (Application.isEditor && Game.sceneName != "Title Screen")
        {
            StartAfk();
        }
    }
    
    public void StartAfk()
    {
        // Runs before the guard, so repeated calls still refresh the lists that the running
        // coroutines read.
        UpdateModel();
        if (initialised)
        {
            Debug.LogError("AFK already initialized don't do this twice");
            return;
        }

        initialised = true;
        StartCoroutine(UpdateResources());
        StartCoroutine(UpdateDucks());
        StartCoroutine(UpdateConstruction());
        StartCoroutine(UpdateToilets());
        StartCoroutine(UpdateJanitorStation());
        StartCoroutine(UpdateHouses());
        StartCoroutine(UpdateFarming());
        StartCoroutine(UpdateSeedPipe());
    }

    /// <summary>
    /// Debug dump of each profile duck's four attributes.
    /// </summary>
    public void PrintDuck()
    {
        Debug.Log("--------------------------");
        SaveData.profile.flockDucks.ForEach(x =>
            Debug.Log($"Duck {x.id} happyness , sleepy, toilet, hunger: {x.attributes.happiness:f2}, {x.attributes.sleepiness:f2}, {x.attributes.toilet:f2}, {x.attributes.hunger:f2}"));
        Debug.Log("--------------------------");
    }

    /// <summary>
    /// True in the flock scene, at night, or while time is disabled.
    /// </summary>
    static bool flockAndInNightOrPaused => Game.sceneName == "The Flock" ||
                                           TimeManager.instance.currentTime == TimeManager.DayPart.Night ||
                                           TimeManager.instance.timeDisable;

    /// <summary>
    /// Same as the gate above but without night, for tasks that also run at night.
    /// </summary>
    static bool flockOrPaused => Game.sceneName == "The Flock" || TimeManager.instance.timeDisable;

    /// <summary>
    /// Hands materials to the inventory, one resource building per non-main duck.
    /// </summary>
    IEnumerator UpdateResources()
    {
        while (true)
        {
            while (flockAndInNightOrPaused) yield return null;

            var placevalue = 30;
            var placemax = 10;

            var placeavg = SaveData.profile.theFlock.GetAverageUpgradeForAll();
            var tv = placeavg.Lerp(placevalue, placemax);

            // If tv comes out as 30, the wait is 150/8 = 18.75 s; if it is 10, the wait is 16.25
            // s.
            yield return new WaitForSeconds((120 + tv) / 2f / 4f);
            if (!flockAndInNightOrPaused)
            {
                var count = ducks.Count(x => !x.IsMainDuck());
                if (count == 0) continue;

                // With enough ducks every building produces, including those with zero-size
                // stacks.
                if (count >= resources.Count)
                {
                    resources.ForEach(x => x.Update());
                    continue;
                }

                // Otherwise a random subset of buildings with a positive stack produces, one per
                // non-main duck.
                resources.Where(x => x.item.stackCount > 0).ToList().Shuffle().Take(ducks.Count(x => !x.IsMainDuck()))
                    .ForEach(x => x.Update());
            }
        }
    }
                

    /// <summary>
    /// Runs twenty sessions per day of attribute decay, with rounds of talking in daytime sessions.
    /// </summary>
    IEnumerator UpdateDucks()
    {
        while (true)
        {
            while (flockOrPaused) yield return null;
            var waitTime = TimeManager.instance.fullDayLength * 0.05f; //Sessions per day
            yield return new WaitForSeconds(waitTime);
            if (!flockOrPaused)
            {
                ducks.ForEach(x => x.Update(waitTime, hasCookingPot));
                if (!flockAndInNightOrPaused)
                {
                    // Example: a 600 s day gives a 30 s wait and 6 rounds of 5 s each. A wait
                    // under 2.5 s gives no rounds.
                    var amount = Mathf.RoundToInt(waitTime / 5f);
                    for (int i = 0; i < amount; i++)
                    {
                        SortDucksAndTalk(waitTime / amount);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pairs the shuffled non-main ducks two by two.
    /// </summary>
    void SortDucksAndTalk(float percentageOfDayGone)
    {
        var tempducks = ducks.Where(x => !x.IsMainDuck()).ToList().Shuffle();

        // With an odd count the last duck sits the round out.
        for (int i = 0; i < tempducks.Count - 1; i += 2)
        {
            tempducks[i].TalkToDuck(tempducks[i + 1].duck, percentageOfDayGone);
        }
    }

    /// <summary>
    /// Every 10 s advances staffed sites, then gives free ducks to unstaffed ones.
    /// </summary>
    IEnumerator UpdateConstruction()
    {
        while (true)
        {
            while (flockAndInNightOrPaused) yield return null;

            var waitTime = 10;
            yield return new WaitForSeconds(waitTime);
            if (!flockAndInNightOrPaused)
            {
                // Free ducks are non-main ducks minus the sites still staffed after this tick.
                int availableDucks = ducks.Count(x => !x.IsMainDuck());
                foreach (var construction in constructions)
                {
                    construction.Update(waitTime);
                    if (construction.assignedDuck)
                    {
                        availableDucks--;
                    }
                }

                // Finished sites were unstaffed in their Update, so they neither held a duck above
                // nor remain in the list.
                var removedBuildings = constructions.RemoveAll(x => !x.flockObjectSerialized.isUnderConstruction);
                foreach (var construction in constructions)
                {
                    if (construction.assignedDuck) continue;
                    if (availableDucks > 0)
                    {
                        construction.assignedDuck = true;
                        availableDucks--;
                    }
                }

                if (removedBuildings > 0)
                {
                    // Rebuilds every list from the save data, replacing the Construction objects
                    // and any assignments just made with ones derived from buildingSiteDuckID.
                    UpdateModel();
                }
            }
        }
    }

    /// <summary>
    /// Every 10 s sends ducks that need the toilet to working toilets.
    /// </summary>
    IEnumerator UpdateToilets()
    {
        while (true)
        {
            while (flockAndInNightOrPaused) yield return null;
            var waitTime = 10;
            yield return new WaitForSeconds(waitTime);
            if (!flockAndInNightOrPaused)
            {
                if (toilets.Count == 0) continue;
                // Only non-main ducks below 0.5 go, in flock order.
                var tempducks = ducks.Where(x => x.duck.attributes.toilet < 0.5f && !x.IsMainDuck()).ToList();
                var counter = 0;
                // One duck per working toilet per tick, stopping when the ducks run out.
                foreach (var toilet in toilets.Where(x => x.state == ToiletFlockObject.State.Working))
                {
                    if (counter >= tempducks.Count) break;
                    toilet.Use(tempducks[counter].duck);
                    counter++;
                }
            }
        }
    }

    /// <summary>
    /// Repairs broken toilets after a delay, but only when a janitor station exists.
    /// </summary>
    IEnumerator UpdateJanitorStation()
    {
        while (true)
        {
            while (flockAndInNightOrPaused) yield return null;
            var waitMaxTime1 = 30;
            var waitMinTime1 = 10;
            // Wait A moves between 30 and 10 s as the non-main duck count goes from 1 to 20. Wait
            // B moves between 100 and 50 s as the plunger level goes from 0 to 2.
            var percentageOfFlockFull =
                ducks.Count(x => !x.IsMainDuck()).InverseLerp(1, 20);
            var waitTimeA = percentageOfFlockFull.Lerp(waitMaxTime1, waitMinTime1);

            var waitMaxTime2 = 100;
            var waitMinTime2 = 50;
            var percentageOfJanitorStationSpeed =
                SaveData.profile.theFlock.GetAbstractUpgrade(AbstractUpgrade.UpgradeType.Plunger).GetLevel()
                    .InverseLerp(0, 2);
            var waitTimeB = percentageOfJanitorStationSpeed.Lerp(waitMaxTime2, waitMinTime2);
            
            // Counted before the wait, so it caps how many toilets get repaired after it.
            var brokenCount = toilets.Count(x => x.state == ToiletFlockObject.State.Broken);

            if (hasJanitorStation)
            {
                if (brokenCount > 0)
                {
                    yield return new WaitForSeconds(waitTimeA + waitTimeB);
                }
                else
                {
                    yield return new WaitForSeconds(10);
                }
            }
            else
            {
                yield return new WaitForSeconds(10);
            }

            // The duck check isn't gated by the time of day, and it skips the repair when only the
            // main duck remains.
            if (ducks.Count(x => !x.IsMainDuck()) == 0) continue;
            if (!flockAndInNightOrPaused)
            {
                if (brokenCount == 0) continue;
                if (hasJanitorStation)
                {
                    // Repairs broken toilets in list order until the count taken before the wait
                    // is used up.
                    foreach (var toilet in toilets)
                    {
                        if (toilet.state != ToiletFlockObject.State.Broken) continue;
                        if (brokenCount > 0)
                        {
                            toilet.SetToiletState(ToiletFlockObject.State.Working);
                        }

                        brokenCount--;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pays the houses ten times per night and resets their fractions while gated.
    /// </summary>
    IEnumerator UpdateHouses()
    {
        while (true)
        {
            while (flockOrPaused)
            {
                houses.ForEach(x => x.Reset());
                yield return null;
            }

            var nightPercentage = 0.1f;
            
            // Waits a tenth of the night length per step, and pays only if it is still night once
            // the wait ends.
            yield return new WaitForSeconds(TimeManager.instance.GetNightLength() * nightPercentage);
            if (!flockOrPaused)
            {
                if (TimeManager.instance.currentTime == TimeManager.DayPart.Night)
                {
                    houses.ForEach(x => x.Update(nightPercentage));
                }
            }
        }
    }

    /// <summary>
    /// Advances all patches at a pace set by how many ducks there are per patch.
    /// </summary>
    IEnumerator UpdateFarming()
    {
        while (true)
        {
            while (flockOrPaused) yield return null;
            
            // Example: 2 ducks on 4 patches give 0.5, so there is a 40 s wait and each patch
            // advances by 20 s. With no patches but some ducks the ratio is infinite and is capped
            // to 1.
            var percentageToAdd = (float) ducks.Count / farmingPatches.Count;
            percentageToAdd = Mathf.Min(percentageToAdd, 1);
            if (percentageToAdd <= 0)
            {
                // With no ducks it re-checks every frame.
                yield return null;
                continue;
            }
            var waitTime = 20 / percentageToAdd;
            yield return new WaitForSeconds(waitTime);
            if (!flockOrPaused)
            {
                farmingPatches.ForEach(x => x.Update(waitTime / 2f));
            }
        }
    }

    /// <summary>
    /// Every 5 s, each pipe that has seed feeds one duck, hungriest first.
    /// </summary>
    IEnumerator UpdateSeedPipe()
    {
        while (true)
        {
            while (flockAndInNightOrPaused) yield return null;
            
            var waitTime = 5;
            yield return new WaitForSeconds(waitTime);
            
            if (!flockAndInNightOrPaused)
            {
                if (!seedPipes.Any(x => x.HasSeed())) continue;

                // Sorted by hunger ascending and not filtered, so the main duck can be fed too.
                var tempDucks = ducks.OrderBy(x => x.duck.attributes.hunger).ToList();
                var counter = 0;
                // Pipes without seed are skipped without taking up a duck.
                foreach (var seedPipe in seedPipes)
                {
                    if (!seedPipe.HasSeed())
                    {
                        continue;
                    }

                    if (counter >= tempDucks.Count) break;
                    seedPipe.FeedSeed(tempDucks[counter]);
                    counter++;
                }
            }
        }
    }
}
