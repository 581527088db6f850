using System;
using System.Collections.Generic;
using System.Linq;
using Shops;
using SteamCloudSaving;
using UI.Notifications;
using UnityEngine;

/// <summary>
/// The game's save model: three profile slots on disk (through SaveLoadFile, one key a slot), the
/// profile in play, and the settings (kept as JSON in PlayerPrefs). The slots and settings are read
/// the first time anything touches this class.
/// </summary>
public static class SaveData
{
    const string profileKeyPrefix = "SaveData";
    const string settingsKey = "Settings";

    /// <summary>
    /// The profile in play. Until the title screen picks a slot it is a scratch profile that no
    /// slot holds, so Save leaves the slots alone.
    /// </summary>
    public static Profile profile = new Profile();
    public static Profile profile0 = SaveLoadFile.Load(ProfileKey(0));
    public static Profile profile1 = SaveLoadFile.Load(ProfileKey(1));
    public static Profile profile2 = SaveLoadFile.Load(ProfileKey(2));
    public static Settings settings = LoadSettings();

    static string ProfileKey(int slot) => profileKeyPrefix + slot;

    /// <summary>
    /// The slot key of the profile by reference, or null for a profile in no slot (such as the
    /// speedrun profile).
    /// </summary>
    static string SlotKeyOf(Profile p)
    {
        if (p == null) return null;
        if (p == profile0) return ProfileKey(0);
        if (p == profile1) return ProfileKey(1);
        if (p == profile2) return ProfileKey(2);
        return null;
    }

    #region Saving and loading

    /// <summary>
    /// Writes the loaded inventory into the profile, saves the profile to its slot and saves the
    /// settings.
    /// </summary>
    public static void Save()
    {
        // Inventory.Save works from the items in memory, so it only runs once they were loaded
        // from this profile.
        if (Inventory.loaded)
            Inventory.Save();

        var key = SlotKeyOf(profile);
        if (key != null)
            SaveLoadFile.Save(profile, key);

        SaveSettings();
    }

    public static void SaveSettings()
    {
        PlayerPrefs.SetString(settingsKey, JsonUtility.ToJson(settings));
        PlayerPrefs.Save();
    }

    static Settings LoadSettings()
    {
        var json = PlayerPrefs.GetString(settingsKey, "");
        if (string.IsNullOrEmpty(json)) return new Settings();
        try
        {
            return JsonUtility.FromJson<Settings>(json) ?? new Settings();
        }
        catch (Exception e)
        {
            Debug.LogError("Error loading settings " + e);
            return new Settings();
        }
    }

    /// <summary>
    /// Wipes a slot: its file is overwritten with a fresh profile and the slot holds a fresh one.
    /// </summary>
    public static void DeleteProfile(int slot)
    {
        SaveLoadFile.DeleteSave(ProfileKey(slot));
        var fresh = new Profile();
        var old = slot switch
        {
            0 => profile0,
            1 => profile1,
            2 => profile2,
            _ => throw new IndexOutOfRangeException()
        };
        if (slot == 0) profile0 = fresh;
        else if (slot == 1) profile1 = fresh;
        else profile2 = fresh;
        if (profile == old) profile = fresh;
    }

    /// <summary>
    /// Replaces the profile in play with one given as JSON; it takes the slot of the profile it
    /// replaces and is saved there. Text that does not parse changes nothing.
    /// </summary>
    public static void LoadProfileFromString(string json)
    {
        Profile parsed;
        try
        {
            parsed = JsonUtility.FromJson<Profile>(json);
        }
        catch (Exception e)
        {
            Debug.LogError("Error parsing save data" + e);
            return;
        }
        var loaded = CleanseProfile(parsed);
        var key = SlotKeyOf(profile);
        if (key == ProfileKey(0)) profile0 = loaded;
        else if (key == ProfileKey(1)) profile1 = loaded;
        else if (key == ProfileKey(2)) profile2 = loaded;
        profile = loaded;
        // The items in memory belong to the old profile; reloading them keeps Save from writing
        // them over the new one.
        Inventory.ForceLoad();
        Save();
    }

    /// <summary>
    /// Tidies a profile read from JSON: a missing profile becomes a fresh one, empty duck entries
    /// are dropped, and the main duck is joined back to its flock duck (JSON keeps no shared
    /// references, so after loading they are two separate objects).
    /// </summary>
    public static Profile CleanseProfile(Profile p)
    {
        if (p == null) return new Profile();
        p.flockDucks ??= new List<Duck>();
        p.retiredDucks ??= new List<Duck>();
        p.flockDucks.RemoveAll(d => d == null);
        p.retiredDucks.RemoveAll(d => d == null);
        if (p.mainDuck != null)
        {
            var flockDuck = p.flockDucks.Find(d => d.id == p.mainDuck.id);
            if (flockDuck != null) p.mainDuck = flockDuck;
        }
        return p;
    }

    #endregion

    public static void AddCoins(int amount)
    {
        profile.coins += amount;
    }

    #region Areas and races

    /// <summary>
    /// The save state of an area, created the first time it is asked for.
    /// </summary>
    public static OverworldArea GetOverworldArea(WorldMap.Area area)
    {
        var overworldArea = profile.overworldAreas.Find(a => a.area == area);
        if (overworldArea == null)
        {
            overworldArea = new OverworldArea { area = area };
            profile.overworldAreas.Add(overworldArea);
        }
        return overworldArea;
    }

    public static OverworldArea GetCurrentOverworldArea() => GetOverworldArea(profile.currentArea);

    public static int ChampionsBeatenCount() => profile.overworldAreas.Count(a => a.beatenTournamentChampion);

    static RaceState GetRaceState(OverworldArea area, int areaRaceId)
    {
        if (areaRaceId < 0 || areaRaceId >= area.raceStates.Count) return RaceState.NotRaced;
        return area.raceStates[areaRaceId];
    }

    static void SetRaceState(OverworldArea area, int areaRaceId, RaceState state)
    {
        if (areaRaceId < 0) return;
        while (area.raceStates.Count <= areaRaceId)
            area.raceStates.Add(RaceState.NotRaced);
        area.raceStates[areaRaceId] = state;
    }

    public static bool HasDefeatedDuck(WorldMap.Area area, int areaRaceId) => GetRaceState(GetOverworldArea(area), areaRaceId) == RaceState.RacedAndBeaten;

    /// <summary>
    /// Race ids are numbered within an area; this asks about the current one.
    /// </summary>
    public static bool HasDefeatedDuck(int areaRaceId) => HasDefeatedDuck(profile.currentArea, areaRaceId);

    public static bool HasRecruitedDuck(int areaRaceId) => GetCurrentOverworldArea().recruitedRaceDuckIds.Contains(areaRaceId);

    /// <summary>
    /// A win over an area's race duck marks it beaten, gives its dialogue the "_defeated" file,
    /// and, for a recruitable duck, puts it in the recruitment queue.
    /// </summary>
    public static void WinRaceAgainstDuck(Duck duck, int areaRaceId, bool recruit)
    {
        SetRaceState(GetCurrentOverworldArea(), areaRaceId, RaceState.RacedAndBeaten);
        SetDialogueFileSuffixForNpc(duck.name, "_defeated");
        if (recruit)
            RecruitQueue.Push(new RecruitQueue.RecruitQueueDuck { duck = duck, areaRaceId = areaRaceId });
    }

    /// <summary>
    /// A loss gives the duck its "_rematch" dialogue; a duck already beaten stays beaten.
    /// </summary>
    public static void LoseRaceAgainstDuck(Duck duck, int areaRaceId)
    {
        var area = GetCurrentOverworldArea();
        if (GetRaceState(area, areaRaceId) == RaceState.RacedAndBeaten) return;
        SetRaceState(area, areaRaceId, RaceState.RacedAndLost);
        SetDialogueFileSuffixForNpc(duck.name, "_rematch");
    }

    public static void RecruitRaceDuck(Duck duck, int areaRaceId)
    {
        var area = GetCurrentOverworldArea();
        if (!area.recruitedRaceDuckIds.Contains(areaRaceId))
            area.recruitedRaceDuckIds.Add(areaRaceId);
    }

    /// <summary>
    /// A mini game host's ticket won: their dialogue moves to the "_defeated" file.
    /// </summary>
    public static void WinTournamentTicket(string npcName) => SetDialogueFileSuffixForNpc(npcName, "_defeated");

    /// <summary>
    /// A mini game given up: the host's dialogue moves to the "_rematch" file.
    /// </summary>
    public static void LoseTournamentTicket(string npcName) => SetDialogueFileSuffixForNpc(npcName, "_rematch");

    /// <summary>
    /// Keyed the way OverworldNpcManager looks it up: the name without spaces.
    /// </summary>
    static void SetDialogueFileSuffixForNpc(string npcName, string suffix)
    {
        if (string.IsNullOrEmpty(npcName)) return;
        npcName = npcName.Replace(" ", "");
        profile.dialogueFileNamesForNpcs.RemoveAll(d => d.npcName == npcName);
        profile.dialogueFileNamesForNpcs.Add(new Profile.DialogueFileNameForNpc { npcName = npcName, dialogueFileSuffix = suffix });
    }

    public static bool HasCollectedCrystalDesertKey(Profile.CrystalDesertKeyType key) => profile.collectedCrystalDesertKeys.Contains(key);

    public static void CollectCrystalDesertKey(Profile.CrystalDesertKeyType key)
    {
        if (!profile.collectedCrystalDesertKeys.Contains(key))
            profile.collectedCrystalDesertKeys.Add(key);
    }

    #endregion

    #region Characters and resources

    public static OverworldCharacterStatus GetCharacterStatus(OverworldCharacter character)
    {
        var index = (int)character;
        return index < profile.characterStatuses.Count ? profile.characterStatuses[index] : OverworldCharacterStatus.NotFound;
    }

    public static void SetCharacterStatus(OverworldCharacter character, OverworldCharacterStatus status)
    {
        var index = (int)character;
        while (profile.characterStatuses.Count <= index)
            profile.characterStatuses.Add(OverworldCharacterStatus.NotFound);
        profile.characterStatuses[index] = status;
    }

    /// <summary>
    /// Unlocked but not yet placed in the flock: the state in which the character's animal item
    /// belongs in the bag (placing the building uses the item up).
    /// </summary>
    public static bool CharacterUnlocked(OverworldCharacter character) => GetCharacterStatus(character) == OverworldCharacterStatus.Unlocked;

    public static OverworldResourceStatus GetOverworldResourceStatus(OverworldResource resource)
    {
        var index = (int)resource;
        return index < profile.overworldResourceStatuses.Count ? profile.overworldResourceStatuses[index] : OverworldResourceStatus.None;
    }

    public static void SetOverworldResourceStatus(OverworldResource resource, OverworldResourceStatus status)
    {
        var index = (int)resource;
        while (profile.overworldResourceStatuses.Count <= index)
            profile.overworldResourceStatuses.Add(OverworldResourceStatus.None);
        profile.overworldResourceStatuses[index] = status;
    }

    #endregion

    #region Flock buildings

    /// <summary>
    /// The level a saved flock object stands at: one lower while it is being built or upgraded, as
    /// in FlockBuildingDataFinder.FindShopLevel, so a first build counts only once finished.
    /// </summary>
    static int BuiltLevel(FlockObjectSerialized obj) => obj.isUnderConstruction ? obj.level - 1 : obj.level;

    static IEnumerable<FlockObjectSerialized> Built(UpgradeManager.UpgradeUICategory category) =>
        profile.theFlock.serialisedFlockObjects.Where(o => o != null && o.category == category && BuiltLevel(o) > 0);

    public static bool IsBuilt(UpgradeManager.UpgradeUICategory category, int id) => Built(category).Any(o => o.id == id);

    public static int CountBuilt(UpgradeManager.UpgradeUICategory category) => Built(category).Count();

    public static int CountBuilt(UpgradeManager.UpgradeUICategory category, int id) => Built(category).Count(o => o.id == id);

    public static bool IsDecorationBuilt() => CountBuilt(UpgradeManager.UpgradeUICategory.Decoration) > 0;

    /// <summary>
    /// The highest built level of the object, 0 when none is built.
    /// </summary>
    public static int GetSaveDataLevel(UpgradeManager.UpgradeUICategory category, int id) =>
        Built(category).Where(o => o.id == id).Select(BuiltLevel).DefaultIfEmpty(0).Max();

    /// <summary>
    /// Level of a saved building found by its object name (the prefab name the save records).
    /// </summary>
    static int BuildingLevelByName(string buildingName, int levelIfMissing)
    {
        var building = profile.theFlock.serialisedFlockObjects.FirstOrDefault(o => o != null && o.name != null && o.name.StartsWith(buildingName));
        return building == null ? levelIfMissing : BuiltLevel(building);
    }

    /// <summary>
    /// Like ConstructionManager.GetWellLevel, 1 when there is no well, but read from the save so
    /// it works outside the flock.
    /// </summary>
    public static int GetWellLevel() => BuildingLevelByName("Well", 1);

    /// <summary>
    /// The number of unlocked school slots; the slot list grows to match, as SchoolCapsule indexes
    /// it by slot.
    /// </summary>
    public static int GetSchoolLevel()
    {
        var level = Math.Max(0, BuildingLevelByName("School", 0));
        while (profile.schoolDucks.Count < level)
            profile.schoolDucks.Add(new Profile.SchoolDuck());
        return level;
    }

    #endregion

    #region Crystal feathers

    /// <summary>
    /// Houses yield more feathers as the game goes on: one more time over for each tournament
    /// champion beaten.
    /// </summary>
    public static int CrystalFeatherMultiplier() => 1 + ChampionsBeatenCount();

    /// <summary>
    /// The flock's feather cap for one night: each housed duck not at school, at its house's cap.
    /// </summary>
    public static int GetMaxCrystalFeatherGeneration()
    {
        var multiplier = CrystalFeatherMultiplier();
        return profile.flockDucks
            .Where(d => !profile.schoolDucks.Any(s => s != null && s.duckId == d.id))
            .Sum(d => Mathf.CeilToInt(profile.FindMaxDuckFeatherGeneration(d.id) * multiplier));
    }

    #endregion

    [Serializable]
    public class Profile
    {
        [Serializable]
        public class TheFlock
        {
            public List<FlockObjectSerialized> serialisedFlockObjects = new();
            public List<AbstractUpgrade> abstractUpgrades = new();
            public int theFlockUnlockedAreas;
            public bool bramblesUnlocked;
            public bool tenzinUnlocked;
            public bool swimmingAreaUnlocked;
            public List<Duck.Skill> proSkillsUnlocked = new();
            public int upgradesBought;

            /// <summary>
            /// Trainers living in the flock. They join in skill order (a trainer moves in once the
            /// training centre's level passes its number), so the count is also the highest skill
            /// they teach.
            /// </summary>
            public int extraTrainerCount => new[]
            {
                OverworldCharacter.SwimmingTrainer, OverworldCharacter.FlyingTrainer, OverworldCharacter.ClimbingTrainer,
                OverworldCharacter.JumpingTrainer, OverworldCharacter.BalancingTrainer
            }.Count(trainer => GetCharacterStatus(trainer) == OverworldCharacterStatus.InFlock);

            /// <summary>
            /// The tool or flock upgrade of this type, starting Rusty the first time it is asked
            /// for.
            /// </summary>
            public AbstractUpgrade GetAbstractUpgrade(AbstractUpgrade.UpgradeType upgradeType)
            {
                var upgrade = abstractUpgrades.Find(u => u != null && u.upgradeType == upgradeType);
                if (upgrade == null)
                {
                    upgrade = new AbstractUpgrade(upgradeType);
                    abstractUpgrades.Add(upgrade);
                }
                return upgrade;
            }

            /// <summary>
            /// The mean grade of every upgrade type, from 0 (all Rusty) to 1 (all Gold).
            /// </summary>
            public float GetAverageUpgradeForAll()
            {
                var types = (AbstractUpgrade.UpgradeType[])Enum.GetValues(typeof(AbstractUpgrade.UpgradeType));
                return types.Average(t => GetAbstractUpgrade(t).GetLevel() / 2f);
            }
        }

        [Serializable]
        public class SchoolDuck
        {
            public int duckId = -1;
            /// <summary>
            /// An empty slot's timer; SchoolCapsule.Unselect writes the same.
            /// </summary>
            public float timeLeft = 999999;

            /// <summary>
            /// The flock duck in the slot, saved by id.
            /// </summary>
            public Duck duck
            {
                get => duckId < 0 ? null : SaveData.profile.flockDucks.Find(d => d.id == duckId);
                set => duckId = value == null ? -1 : value.id;
            }
        }

        [Serializable]
        public class DialogueFileNameForNpc
        {
            public string npcName;
            public string dialogueFileSuffix;
        }

        [Serializable]
        public class RegularNotificationPush
        {
            public NotificationData.NotificationType type;
            public float timeToCheck;

            public RegularNotificationPush(NotificationData.NotificationType type, float timeToCheck)
            {
                this.type = type;
                this.timeToCheck = timeToCheck;
            }
        }

        [Serializable]
        public class DuckFeatherGeneration
        {
            public int duckId;
            public int totalCrystalFeathersGeneratedToday;
        }

        public enum CrystalDesertKeyType
        {
            Archery,
            Valley,
            HotAirBalloon
        }

        public Duck mainDuck;
        public List<Duck> flockDucks = new();
        public List<Duck> retiredDucks = new();
        public List<RecruitQueue.RecruitQueueDuck> recruitmentQueue = new();
        public int recruitedCount;
        public List<SchoolDuck> schoolDucks = new();
        public bool duckGraduated;
        public TheFlock theFlock = new();
        public List<Inventory.SerialisedItem> serialisedInventoryItems = new();
        public List<int> viewedItemHashes = new();
        public List<HUD.ButtonType> hudButtonsWithAlerts = new();

        // Coins, crystal feathers and jelly coins are the inventory's currency items 0, 1 and 2 (prizes, rewards and
        // the developer commands add them there), read and spent here for the profile in play.
        public int coins { get => GetCurrency(0); set => SetCurrency(0, value); }
        public int crystalFeathers { get => GetCurrency(1); set => SetCurrency(1, value); }
        public int jellyCoins { get => GetCurrency(2); set => SetCurrency(2, value); }
        static int GetCurrency(int id)
        {
            Inventory.Load();
            return Inventory.GetCount(new CurrencyItem(id, 0));
        }

        static void SetCurrency(int id, int value)
        {
            int change = value - GetCurrency(id);
            if (change > 0) Inventory.AddItem(new CurrencyItem(id, change));
            else if (change < 0) Inventory.RemoveItems(new CurrencyItem(id, 0), -change);
        }

        public int totalCrystalFeathersGenerated;
        public int totalCrystalFeathersGeneratedToday;
        public List<DuckFeatherGeneration> duckFeatherGenerations = new();

        public float gameTime;
        public float clockTime;
        public int daysPassed;

        public bool soundEnabled = true;
        public bool hapticsEnabled = true;
        public bool tutorialComplete;
        public List<string> seenTutorials = new();

        public WorldMap.Area currentArea;
        /// <summary>
        /// One entry for every area from the start (GetOverworldArea adds any an older save lacks).
        /// </summary>
        public List<OverworldArea> overworldAreas = ((WorldMap.Area[])Enum.GetValues(typeof(WorldMap.Area))).Distinct().Select(a => new OverworldArea { area = a }).ToList();
        public List<OverworldCharacterStatus> characterStatuses = new();
        public List<OverworldResourceStatus> overworldResourceStatuses = new();
        public List<OverworldCharacter> completedFlockChecks = new();
        public List<DialogueFileNameForNpc> dialogueFileNamesForNpcs = new();
        public string tournamentTeamName = "";

        public bool owlTasksActivated;
        public List<int> rewardedOwlTaskIds = new();
        public bool mallardTasksActivated;
        public List<int> rewardedMallardTaskIds = new();

        /// <summary>
        /// JsonUtility does not save a Stack, so the notifications already shown live only for the
        /// session.
        /// </summary>
        public Stack<NotificationData> pushedNotifications = new();
        public List<NotificationData> unpushedNotifications = new();
        public List<RegularNotificationPush> regularlyPushedNotificationTypes = new();

        public int runningBeginnerBestScore;
        public int runningProBestScore;
        public int swimmingBeginnerBestScore;
        public int swimmingProBestScore;
        public int flyingBeginnerBestScore;
        public int flyingProBestScore;
        public int climbingBeginnerBestScore;
        public int climbingProBestScore;
        public int jumpingBeginnerBestScore;
        public int jumpingProBestScore;
        public int balancingBestScore;
        public int balancingProBestScore;
        public List<int> balancingLevelsCompleted = new();

        public int shopStockRandomSeed = -1;
        public ShopData<Costume> costumeShopData;
        public ShopData<Hat> hatShopData;
        public ShopData<Shoe> shoeShopData;
        public bool boughtClothing;
        public bool boughtHat;
        public bool wonClothing;
        public bool dyedItem;
        public bool givenTattoo;
        public bool haircutGiven;
        public int tShirtCount;

        public int basicSeedCount;
        public int superSeedCount;
        public bool grownDuckroot;
        public bool grownDazeradish;
        public bool grownJuicespruce;
        public int duckrootsGrown;
        public int sunflowerAttempts;
        public List<int> farmingIds = new();

        public bool cookingTutorialAlmostComplete;
        public bool cookingTutorialComplete;
        public bool cookedTacos;
        public bool cookedPie;
        public bool cookedPlatter;
        public bool cookedCocktail;
        public List<int> unlockedRecipes = new();
        public List<int> cookingIds = new();

        public List<int> fishCaught = new();
        public List<int> fishingIds = new();
        public bool caughtWhopper;
        public bool caughtLunker;
        public bool caughtBlighter;

        public bool upgradedToFancyTent;
        public bool upgradedToFancyHouse;

        public List<int> abilityItemIdsReceived = new();
        public List<string> openedChests = new();
        public List<int> mazeGatesOpened = new();
        public int quackbeardsCoveTreasureHuntProgress;
        public bool loversSpringChestOpened;
        public int loversSpringQuestProgress;
        public bool hasBuiltFishingBeachPier;
        public bool hasOpenedFishingBeachCave;
        public bool hasRunUpFlockStairs;
        public bool hasUnfurledSunflowerLeaf;
        public bool hasUnlockedHotAirBalloon;
        public bool collectedFirstCloudKey;
        public bool collectedStormCloudKey;
        public bool collectedCloudPrincessGem;
        public bool collectedCloudKingdomSkillKey;
        public List<int> cloudKingdomSkillDucksDefeated = new();
        public List<int> cloudElevatorsUnlocked = new();
        public List<CrystalDesertKeyType> collectedCrystalDesertKeys = new();
        public bool hasOpenedCrystalDesertGate;
        public bool hasFixedCrystalDesertBridge;
        public bool hasUnlockedVolcanoCentre;
        public bool hasSolidifiedLavaStream;
        public bool hasDroppedCastleDrawbridge;
        public bool hasUnlockedDragonCave;
        public bool hasSpokenToDragon;

        /// <summary>
        /// A slot is in use once it has a duck; a new game has none until one hatches.
        /// </summary>
        public bool isInitialised => flockDucks != null && flockDucks.Count > 0;

        public void AddCookingId(int id)
        {
            if (!cookingIds.Contains(id)) cookingIds.Add(id);
        }

        public void AddFarmingId(int id)
        {
            if (!farmingIds.Contains(id)) farmingIds.Add(id);
        }

        public void AddFishingId(int id)
        {
            if (!fishingIds.Contains(id)) fishingIds.Add(id);
        }

        public DuckFeatherGeneration FindDuckFeatherGeneration(int duckId)
        {
            var generation = duckFeatherGenerations.Find(g => g.duckId == duckId);
            if (generation == null)
            {
                generation = new DuckFeatherGeneration { duckId = duckId };
                duckFeatherGenerations.Add(generation);
            }
            return generation;
        }

        /// <summary>
        /// The base nightly feathers of the house the duck lives in, 0 without a house.
        /// </summary>
        public int FindMaxDuckFeatherGeneration(int duckId)
        {
            var house = theFlock.serialisedFlockObjects.FirstOrDefault(o => o != null && o.category == UpgradeManager.UpgradeUICategory.Housing && o.housingDuckID == duckId);
            return house == null ? 0 : AFK.HouseCrystalGeneration(house.id);
        }

        public void AddCrystalFeather(int count, int duckId)
        {
            totalCrystalFeathersGenerated += count;
            totalCrystalFeathersGeneratedToday += count;
            FindDuckFeatherGeneration(duckId).totalCrystalFeathersGeneratedToday += count;
        }

        public void ResetCrystalFeathersGeneratedToday()
        {
            totalCrystalFeathersGeneratedToday = 0;
            duckFeatherGenerations.ForEach(g => g.totalCrystalFeathersGeneratedToday = 0);
        }

        /// <summary>
        /// Tournaments counted in well levels: a champion beaten is 1, qualifiers only are 0.5.
        /// </summary>
        public float GetTournamentCompletionLevel() =>
            overworldAreas.Sum(a => a.beatenTournamentChampion ? 1f : a.beatenTournamentQualifiers ? 0.5f : 0f);

        /// <summary>
        /// Progress from 0 to 1: the mean of the seven tournament champions, the five area mini
        /// games, and the owl's and mallard's task lists.
        /// </summary>
        public float GetCompletion()
        {
            float champions = overworldAreas.Count(a => a.beatenTournamentChampion) / 7f;
            float miniGames = overworldAreas.Count(a => a.beatenMiniGame) / 5f;
            float owlTasks = rewardedOwlTaskIds.Distinct().Count() / (float)OwlTasks.owlTasks.Length;
            float mallardTasks = rewardedMallardTaskIds.Distinct().Count() / (float)MallardTasks.mallardTasks.Length;
            return Mathf.Clamp01((Mathf.Clamp01(champions) + Mathf.Clamp01(miniGames) + Mathf.Clamp01(owlTasks) + Mathf.Clamp01(mallardTasks)) / 4f);
        }
    }

    [Serializable]
    public class Settings
    {
        [Serializable]
        public class GamepadSetting
        {
            public GameInputManager.Control control;
            public GameInputManager.GamepadAxis axisControl;
            public int axis;
            public bool inverted;
            // JsonUtility cannot save a nullable, so the key is kept as a flag and a value.
            public bool hasKey;
            public KeyCode keyCode;

            public KeyCode? key
            {
                get => hasKey ? keyCode : null;
                set
                {
                    hasKey = value.HasValue;
                    keyCode = value.GetValueOrDefault();
                }
            }

            public GamepadSetting(GameInputManager.Control control, GameInputManager.GamepadAxis axisControl, KeyCode? key, int axis, bool inverted)
            {
                this.control = control;
                this.axisControl = axisControl;
                this.key = key;
                this.axis = axis;
                this.inverted = inverted;
            }
        }

        // Defaults as SettingsManager.ResetSettings sets them.
        public float musicVolume = 0.7f;
        public float sfxVolume = 1f;
        public float voiceVolume = 1f;
        public int textSpeed = 2;
        public bool antiAliasing = true;
        public bool rumble = true;
        public bool setResolution;
        /// <summary>
        /// Empty until GameInputManager fills in its twelve defaults.
        /// </summary>
        public List<GamepadSetting> gamepadSettings = new();
    }

    [Serializable]
    public class OverworldArea
    {
        public WorldMap.Area area;
        public bool beatenTournamentQualifiers;
        public bool beatenTournamentChampion;
        public bool postTournamentCutsceneViewed;
        /// <summary>
        /// Holding the area's ticket item is what counts; setting it gives the ticket once.
        /// </summary>
        public bool collectedTournamentTicket
        {
            get => Inventory.ContainsItem(SpecialItem.TournamentTicketForArea(area));
            set { if (value && !collectedTournamentTicket) Inventory.AddItem(SpecialItem.TournamentTicketForArea(area)); }
        }
        public bool beatenMiniGame;
        public List<int> collectedCoinIds = new();
        /// <summary>
        /// Indexed by the area race id of each race duck.
        /// </summary>
        public List<RaceState> raceStates = new();
        public List<int> recruitedRaceDuckIds = new();
    }

    public enum RaceState
    {
        NotRaced,
        RacedAndLost,
        RacedAndBeaten
    }

    /// <summary>
    /// The trainers share their numbers with Duck.Skill and with the training centre level that
    /// moves them into the flock; Chicken and above are animal companions.
    /// </summary>
    public enum OverworldCharacter
    {
        Duck,
        SwimmingTrainer,
        FlyingTrainer,
        ClimbingTrainer,
        JumpingTrainer,
        BalancingTrainer,
        CostumeShopkeeper,
        SalonShopkeeper,
        FoodShopkeeper,
        TattooShopkeeper,
        ShoeShopkeeper,
        HatShopkeeper,
        DyeShopkeeper,
        SchoolHeadmaster,
        JellyCoinDuck,
        Chicken
    }

    public enum OverworldCharacterStatus
    {
        /// <summary>
        /// Not met yet: every character starts here.
        /// </summary>
        NotFound,
        /// <summary>
        /// The older name for NotFound (the shout zones call a trainer "ready to meet" until met).
        /// </summary>
        ReadyToMeet = NotFound,
        Locked,
        Unlocked,
        InFlock,
        BuildingDestroyed,
        Unavailable
    }

    public enum OverworldResource
    {
        None,
        Flower,
        Gold,
        Hardwood,
        Lumber,
        Ruby,
        Sunflower
    }

    public enum OverworldResourceStatus
    {
        None,
        Found
    }
}
