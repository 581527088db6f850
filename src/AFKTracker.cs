/*
 * An on-screen debug overlay that runs only in the Unity editor. It is created from the
 * "AFKTracker" Resources prefab before the first scene loads and kept alive across scenes. Awake
 * publishes the static instance. Each frame, number keys choose a screen, and while one is shown
 * the timers advance and the cached text is rebuilt through Limiter.DoEveryHundredFrames.
 * BuildDebugString runs all three section builders on every rebuild, so their cached state keeps
 * moving even while hidden. Other code reports building changes through UpdateFlockBuildingData,
 * which accumulates per (kind, id) counts that GetFlockBuildingData formats.
 */
using System.Collections.Generic;
using UnityEngine;
using Mivoza;
using System.Linq;

public class AFKTracker : MonoBehaviour
{
    /// <summary>
    /// Cached overlay text that OnGUI draws every frame; only UpdateData replaces it, so between
    /// rebuilds the same text is shown.
    /// </summary>
    private string debugString;

    /// <summary>
    /// Selected page: 0 hides the overlay, 1 shows flock buildings, 2 crystal feathers, 3 duck
    /// stats. Digits 4 to 9 show only the game-time header, because BuildDebugString appends no
    /// section for them.
    /// </summary>
    private int screen;

    /// <summary>
    /// Top-row and keypad digits map to the same screen number, so either row of keys switches
    /// pages.
    /// </summary>
    private Dictionary<KeyCode, int> keyMap;
    public static AFKTracker instance;

    public enum BuildingData
    {
        Resource,
        Crop,
        SeedPipe,
        Seed,
        SeedInventory
    }

    /// <summary>
    /// Per-building tally. count is the net change summed since the last reset, timeSince is the
    /// seconds since the last reported change, and oldTimeSince is the sum of the finished
    /// intervals between changes.
    /// </summary>
    class CountTimeCheck
    {
       public int count;
       public float timeSince;
       public float oldTimeSince;
    }

    /// <summary>
    /// Feather figures are kept in fields between rebuilds because CrystalFeathers refreshes them
    /// only at night; during the day the last night's values are shown again.
    /// </summary>
    int targetFeatherCount;
    int feathersGeneratedToday;
    float todaysFeatherCompletionRate;
    float nightDonePercentage;
    int totalFeathersGenerated;
    int daysPassed;
    float averageFeatherGenerationPerDay;
    float generationSpeed;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void Init ()
    {
        // BeforeSceneLoad makes this run once at startup, and DontDestroyOnLoad keeps the overlay
        // through scene changes.
        DontDestroyOnLoad(Instantiate(Resources.Load<GameObject>("AFKTracker")));
    }

    public void Awake()
    {
        instance = this;
    }

    public AFKTracker ()
    {
        keyMap = new Dictionary<KeyCode, int>
        {
            { KeyCode.Keypad0, 0 },
            { KeyCode.Keypad1, 1 },
            { KeyCode.Keypad2, 2 },
            { KeyCode.Keypad3, 3 },
            { KeyCode.Keypad4, 4 },
            { KeyCode.Keypad5, 5 },
            { KeyCode.Keypad6, 6 },
            { KeyCode.Keypad7, 7 },
            { KeyCode.Keypad8, 8 },
            { KeyCode.Keypad9, 9 },
            { KeyCode.Alpha0, 0 },
            { KeyCode.Alpha1, 1 },
            { KeyCode.Alpha2, 2 },
            { KeyCode.Alpha3, 3 },
            { KeyCode.Alpha4, 4 },
            { KeyCode.Alpha5, 5 },
            { KeyCode.Alpha6, 6 },
            { KeyCode.Alpha7, 7 },
            { KeyCode.Alpha8, 8 },
            { KeyCode.Alpha9, 9 },
        };

        prevDuckAttributes = new Dictionary<string, Duck.Attributes>();
        // Baselines start at 1 so the fields hold a value until Start replaces them with real
        // flock averages.
        prevAverageHunger = 1;
        prevAverageSleepy = 1;
        prevAverageToilet = 1;
        prevAverageHappy = 1;
        prevAverageTotal = 1;

        // Pages are 1-based; DuckAttributes turns page p into the starting duck index (p - 1) * 5.
        currentPage = 1;
        flockBuildingData = new Dictionary<(BuildingData buildingData, int id), CountTimeCheck>();
    }

    private void Update ()
    {
        // Outside the editor, input, timers and rebuilds are all skipped, so debugString never
        // gets text from this method.
        if (!Application.isEditor) {
            return;
        }

        HandleScreen();

        // While hidden (screen 0), the timers stay frozen and nothing is rebuilt.
        if (screen != 0) {
            // Unscaled time keeps the 5 s and 15 s snapshot timers running at real speed whatever
            // the game's time scale is. The building timers below use scaled Time.deltaTime
            // instead.
            duckAttributeTimer += Time.unscaledDeltaTime;
            averageAttributeTimer += Time.unscaledDeltaTime;

            UpdateFlockBuildingTimes();

            Limiter.DoEveryHundredFrames(UpdateData);
        }
    }

    private void HandleScreen ()
    {
        // Only the first pressed key found in the map is taken in a frame, because of the break.
        foreach (var k in keyMap) {
            if (Input.GetKeyDown(k.Key)) {
                screen = k.Value;
                Debug.Log("Screen Changed");

                // Rebuilds at once so a screen change shows without waiting for the next periodic
                // rebuild.
                UpdateData();

                break;
            }
        }

        // Paging keys work only on the duck-stats screen, which is the only paged one.
        if (screen == 3) {
            if (Input.GetKeyDown(KeyCode.Minus)) {
                currentPage -= 1;
                // A partial last page counts as a page. For example, 12 ducks give 3 pages, and
                // at least 1 page always exists.
                currentPage = Mivoza.ExtensionMethods.Clamp(currentPage, 1, Mathf.CeilToInt(SaveData.profile.flockDucks.Count / 5f).Max(1));

                UpdateData();
            }
            // Equals is accepted along with Plus, so the unshifted key also pages forward.
            if (Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.Equals)) {
                currentPage += 1;
                currentPage = Mivoza.ExtensionMethods.Clamp(currentPage, 1, Mathf.CeilToInt(SaveData.profile.flockDucks.Count / 5f).Max(1));

                UpdateData();
            }
        }


    }

    private void UpdateData () {
        debugString = BuildDebugString();
    }

    private void OnGUI ()
    {
        // The chosen colour is used as the text colour: white at night, black otherwise.
        var background = TimeManager.instance.currentTime == TimeManager.DayPart.Night ? Color.white : Color.black;

        // The label is a 300 px wide column, 10 px from the right edge and as tall as the screen.
        // Lower-right alignment makes the text grow upward from the bottom corner.
        GUI.Label(new Rect(Screen.width - 310, 0, 300, Screen.height), debugString, new GUIStyle { alignment = TextAnchor.LowerRight, normal = new GUIStyleState { textColor = background } });
    }

    private string BuildDebugString ()
    {
        // An empty string keeps OnGUI from drawing anything on the hidden screen.
        if (screen == 0) {
            return "";
        }

        string _debugString = "0-Hide 1-FlockBuilding 2-CrystalFeathers 3-DuckStats \n\n";

        float rawGameTime = SaveData.profile.gameTime;
        // Splits total seconds into h:m:s. For example, 3725 s gives floor(3725 / 3600) = 1 h,
        // then floor(125 / 60) = 2 min, then 125 - 120 = 5 s.
        float gameHours = Mathf.Floor(rawGameTime / 3600);
        float gameMinutes = Mathf.Floor((rawGameTime - (3600 * gameHours)) / 60);
        // Seconds below 1 are raised to 1 by Max(1).
        float gameSeconds = (rawGameTime - (3600 * gameHours) - (60 * gameMinutes)).Max(1);

         daysPassed = SaveData.profile.daysPassed;

        _debugString += $"Game time: {gameHours}h:{gameMinutes}m:{gameSeconds.RoundToInt(1)}s\n";
        _debugString += $"Days passed: {daysPassed}\n\n";

        // Each section builder runs even when its text is not shown. This keeps their side effects
        // going: building keys and resets, night feather refreshes and duck snapshot timers.
        if (screen == 1) {
            _debugString += this.FlockBuildings();
        }
        else {
            FlockBuildings();
        }

        if (screen == 2) {
            _debugString += this.CrystalFeathers();
        }
        else {
            CrystalFeathers();
        }

        if (screen == 3) {
            _debugString += this.DuckAttributes();
        }
        else {
            DuckAttributes();
        }

     
        return _debugString;
    }

    private string CrystalFeathers ()
    {
        string _crystalDebugString = "// Crystal Feathers stats \\\\\n\n";

        // These two are computed from the fields as the previous call left them, before the night
        // refresh below, so they lag one rebuild behind.
        averageFeatherGenerationPerDay = totalFeathersGenerated / (float)daysPassed;
        generationSpeed = feathersGeneratedToday / (TimeManager.instance.GetNightLength() * nightDonePercentage);

        _crystalDebugString += $"Total feathers generated: {totalFeathersGenerated}\n";

        _crystalDebugString += $"Average feather generation per day: {averageFeatherGenerationPerDay:F2}\n\n";

        // Fresh values are read only during the night. Otherwise the fields keep their last night
        // values, and the label says "Previous Night".
        if (TimeManager.instance.currentTime == TimeManager.DayPart.Night) {

            targetFeatherCount = SaveData.GetMaxCrystalFeatherGeneration();

            feathersGeneratedToday = SaveData.profile.totalCrystalFeathersGeneratedToday;

            // Completion rate is a fraction printed as a percentage. For example, 30 of 40
            // feathers gives 0.75, shown as 75.00.
            todaysFeatherCompletionRate = (float)(feathersGeneratedToday) / targetFeatherCount;
            nightDonePercentage = TimeManager.instance.GetPercentageNightDone();

            totalFeathersGenerated = SaveData.profile.totalCrystalFeathersGenerated;

            _crystalDebugString += "Current Night \n";
        }
        else {
            _crystalDebugString += "Previous Night \n";
        }

        _crystalDebugString += $"Target feather count:  {targetFeatherCount}\n";
        _crystalDebugString += $"Feathers generated today: {feathersGeneratedToday}\n";
        _crystalDebugString += $"Today's feather completion rate: {todaysFeatherCompletionRate * 100:F2}\n";
        _crystalDebugString += $"Night done: {nightDonePercentage * 100:F2}\n";
        _crystalDebugString += $"Feather generation speed {generationSpeed:F2}\n\n";

        foreach (var duck in SaveData.profile.flockDucks) {
            if (duck.isTrainingInSchool) {
                _crystalDebugString += $"{duck.name} is in school!\n";
            }
            else {
                // Each duck's count today is shown against its own maximum scaled by the feather
                // multiplier and rounded up. For example, 7 × 1.5 = 10.5 is shown as 11.
                _crystalDebugString += $"{duck.name} generation:{SaveData.profile.FindDuckFeatherGeneration(duck.id).totalCrystalFeathersGeneratedToday} /" +
                                   $" {Mathf.CeilToInt(SaveData.profile.FindMaxDuckFeatherGeneration(duck.id) * SaveData.CrystalFeatherMultiplier())}\n";
            }
        }

        return _crystalDebugString;
    }

    private void Start ()
    {
        // Seeds the average baselines from the real flock, so the first comparison is not made
        // against the constructor's placeholder 1s.
        UpdateDuckStorageStats();
    }

    private void UpdateDuckStorageStats ()
    {
        prevAverageHunger = SaveData.profile.flockDucks.Average(x => x.attributes.hunger);
        prevAverageSleepy = SaveData.profile.flockDucks.Average(x => x.attributes.sleepiness);
        prevAverageToilet = SaveData.profile.flockDucks.Average(x => x.attributes.toilet);
        prevAverageHappy = SaveData.profile.flockDucks.Average(x => x.attributes.happiness);
        // The total is the plain mean of the four attribute averages, matching how DuckAttributes
        // computes averageTotal.
        prevAverageTotal = (prevAverageHappy + prevAverageToilet + prevAverageSleepy + prevAverageHunger) / 4;
    }
    /// <summary>
    /// Snapshots of each duck's attributes, keyed by duck name, that the +/- markers compare
    /// against. Ducks that share a name share one snapshot.
    /// </summary>
    Dictionary<string, Duck.Attributes> prevDuckAttributes;

    float prevAverageHunger;
    float prevAverageSleepy;
    float prevAverageToilet;
    float prevAverageHappy;
    float prevAverageTotal;

    /// <summary>
    /// Seconds since the last per-duck snapshot (refreshed after 5 s) and since the last refresh of
    /// the average baselines (after 15 s).
    /// </summary>
    float duckAttributeTimer;
    float averageAttributeTimer;

    int currentPage;
    public string DuckAttributes ()
    {
        // Page 2 starts at index 5 and page 3 at index 10.
        var initial = (currentPage - 1) * 5;
        int maxPages = Mathf.CeilToInt(SaveData.profile.flockDucks.Count / 5f).Max(1);

        string _crystalDebugString = $"// Duck stats +- update every 5 seconds| Page {currentPage}/{maxPages} \\\\\n\n";

        float averageHunger = SaveData.profile.flockDucks.Average(x => x.attributes.hunger);
        float averageSleepy = SaveData.profile.flockDucks.Average(x => x.attributes.sleepiness);
        float averageToilet = SaveData.profile.flockDucks.Average(x => x.attributes.toilet);
        float averageHappy = SaveData.profile.flockDucks.Average(x => x.attributes.happiness);
        float averageTotal = (averageHappy + averageToilet + averageSleepy + averageHunger) / 4;

        // The flock averages are compared with the baselines from UpdateDuckStorageStats, not with
        // the previous rebuild.
        string hungerResult = GetComparisonResult(prevAverageHunger, averageHunger);
        string sleepyResult = GetComparisonResult(prevAverageSleepy, averageSleepy);
        string toiletResult = GetComparisonResult(prevAverageToilet, averageToilet);
        string happyResult = GetComparisonResult(prevAverageHappy, averageHappy);
        string totalAverage = GetComparisonResult(prevAverageTotal, averageTotal);

        _crystalDebugString += $"Ducks in flock: {SaveData.profile.flockDucks.Count}\n";
        _crystalDebugString += $"Average hunger {hungerResult}{averageHunger:F2}\n";
        _crystalDebugString += $"Average sleepy {sleepyResult}{averageSleepy:F2}\n";
        _crystalDebugString += $"Average toilet {toiletResult}{averageToilet:F2}\n";
        _crystalDebugString += $"Average happy {happyResult}{averageHappy:F2}\n";
        _crystalDebugString += $"Total Average {totalAverage}{averageTotal:F2}\n\n";

        // Steps by two so each pass prints a pair of ducks side by side, separated by a run of
        // spaces.
        for (int i = initial; i < SaveData.profile.flockDucks.Count.Min(initial + 5); i += 2) {
            var duck = SaveData.profile.flockDucks[i];

            var hasSecondDuck = SaveData.profile.flockDucks.Count > i + 1;

            var secondDuck = hasSecondDuck ? SaveData.profile.flockDucks[i + 1] : null;
                
            var separation = "         ";

            Duck.Attributes oldAttributes;

            // The first time a duck is seen, a new Attributes object is stored as its baseline.
            // Later passes compare against it until the 5 s copy updates it.
            if (!prevDuckAttributes.TryGetValue(duck.name, out oldAttributes)) {
                oldAttributes = new Duck.Attributes();

                prevDuckAttributes.Add(duck.name, oldAttributes);
            }

            Duck.Attributes oldSecondAttributes = null;

            if (secondDuck != null) {
                if (!prevDuckAttributes.TryGetValue(secondDuck.name, out oldSecondAttributes)) {
                    oldSecondAttributes = new Duck.Attributes();

                    prevDuckAttributes.Add(secondDuck.name, oldSecondAttributes);
                }
            }

            var hungerResultString = GetComparisonResult(oldAttributes.hunger, duck.attributes.hunger);
            var secondHungerResultString = secondDuck == null ? "" : GetComparisonResult(oldSecondAttributes.hunger, secondDuck.attributes.hunger);

            var sleepyResultString = GetComparisonResult(oldAttributes.sleepiness, duck.attributes.sleepiness);
            var secondSleepyResultString = secondDuck == null ? "" : GetComparisonResult(oldSecondAttributes.sleepiness, secondDuck.attributes.sleepiness);

            var happyResultString = GetComparisonResult(oldAttributes.happiness, duck.attributes.happiness);
            var secondHappyResultString = secondDuck == null ? "" : GetComparisonResult(oldSecondAttributes.happiness, secondDuck.attributes.happiness);

            var toiletResultString = GetComparisonResult(oldAttributes.toilet, duck.attributes.toilet);
            var secondToiletResultString = secondDuck == null ? "" : GetComparisonResult(oldSecondAttributes.toilet, secondDuck.attributes.toilet);

            var totalResultString =  GetComparisonResult(oldAttributes.GetAverageAttribute(), duck.attributes.GetAverageAttribute());
            var secondTotalResultSTring = secondDuck == null ? "" : GetComparisonResult(oldSecondAttributes.GetAverageAttribute(), secondDuck.attributes.GetAverageAttribute());

            _crystalDebugString += $"{duck.name}{separation}{(secondDuck == null ? "" : secondDuck.name)} \n";
            _crystalDebugString += $"School: {duck.isTrainingInSchool}{separation}{(secondDuck == null ? "" : (object)secondDuck.isTrainingInSchool)}\n";
            // The cast to object lets the conditional mix an empty string with a float. The F2
            // format applies to the float and has no effect on the empty string.
            _crystalDebugString += $"Hunger {hungerResultString}{duck.attributes.hunger:F2}{separation}{secondHungerResultString}{(secondDuck == null ? "" : (object)secondDuck.attributes.hunger):F2}\n";
            _crystalDebugString += $"Sleepy {sleepyResultString}{duck.attributes.sleepiness:F2}{separation}{secondSleepyResultString}{(secondDuck == null ? "" : (object)secondDuck.attributes.sleepiness):F2}\n";
            _crystalDebugString += $"Happy {happyResultString}{duck.attributes.happiness:F2}{separation}{secondHappyResultString}{(secondDuck == null ? "" : (object)secondDuck.attributes.happiness):F2}\n";
            _crystalDebugString += $"Toilet {toiletResultString}{duck.attributes.toilet:F2}{separation}{secondToiletResultString}{(secondDuck == null ? "" : (object)secondDuck.attributes.toilet):F2}\n";
            _crystalDebugString += $"Total {totalResultString}{duck.attributes.GetAverageAttribute():F2}{separation}{secondTotalResultSTring}{(secondDuck == null ? "" : (object)secondDuck.attributes.GetAverageAttribute()):F2}\n\n";

            // After more than 5 s, the shown ducks' current values are copied into their
            // snapshots, so the next markers show change since then.
            if (duckAttributeTimer > 5) {
                duckAttributeTimer = 0;

                prevDuckAttributes[duck.name].Copy(duck.attributes);

                if (secondDuck != null) {
                    prevDuckAttributes[secondDuck.name].Copy(secondDuck.attributes);
                }
            }
         
            // After more than 15 s, the flock-average baselines are reloaded from the current
            // flock.
            if (averageAttributeTimer > 15) {
                averageAttributeTimer = 0;

                UpdateDuckStorageStats();
            }
        }

        return _crystalDebugString;
    }

    /// <summary>
    /// Returns "+" when the value rose, "-" when it fell and an empty string when it is unchanged.
    /// For example, 0.4 to 0.6 gives "+".
    /// </summary>
    string GetComparisonResult (float prevValue, float newValue)
    {
        if (prevValue < newValue) {
            return "+";
        }
        else if (prevValue > newValue) {
            return "-";
        }

        return "";
    }

    //========================FLOCK BUILDING STUFF=======================\\

    Dictionary<(BuildingData buildingData, int id), CountTimeCheck> flockBuildingData;

    /// <summary>
    /// Zeroes every tally in place and keeps the keys. Only the CountTimeCheck objects change, not
    /// the dictionary, so writing during the foreach does not break the enumeration.
    /// </summary>
    public void ResetFlockBuildingData ()
    {
        foreach (var fbd in flockBuildingData) {
            flockBuildingData[fbd.Key].count = 0;
            flockBuildingData[fbd.Key].timeSince = 0;
            flockBuildingData[fbd.Key].oldTimeSince = 0;
        }
    }

    public void UpdateFlockBuildingTimes () {
        foreach (var fbd in flockBuildingData) {
            // Uses scaled frame time, so these building timers slow down or stop with the game's
            // time scale.
            flockBuildingData[fbd.Key].timeSince += Time.deltaTime;
        }
    }

    /// <summary>
    /// For a known key, the change is added, the open interval is folded into oldTimeSince and the
    /// timer restarts. An unknown key is only registered with zeros, and the changed value passed
    /// with it is not added.
    /// </summary>
    public void UpdateFlockBuildingData (BuildingData buildingData, int id, int changed)
    {
        if (flockBuildingData.ContainsKey((buildingData, id))) {
            flockBuildingData[(buildingData, id)].count += changed;

            flockBuildingData[(buildingData, id)].oldTimeSince += flockBuildingData[(buildingData, id)].timeSince;
            flockBuildingData[(buildingData, id)].timeSince = 0;
        }
        else {
            flockBuildingData.Add((buildingData, id), new CountTimeCheck());
        }
    }

    public string GetFlockBuildingData (BuildingData buildingData, int id, int objectCount = 0)
    {
        // Registers keys on first lookup so the indexers below always find an entry.
        if (!flockBuildingData.ContainsKey((buildingData, id))) {
            UpdateFlockBuildingData(buildingData, id, 0);
        }

        // Seed pipes get a key but no rate text; FlockBuildings prints their counts itself.
        if (buildingData == BuildingData.SeedPipe) {
            return "";
        }

        var count = flockBuildingData[(buildingData, id)].count;

        var timeSince = flockBuildingData[(buildingData, id)].timeSince;

        var oldTimeSince = flockBuildingData[(buildingData, id)].oldTimeSince;

        // The rate is count per completed seconds, scaled to a minute. For example, 6 changes over
        // 120 s gives 3.00 per minute.
        var perMinuteValue = count / oldTimeSince * 60;

        // Splits the rate across the number of objects; 3.00 over 2 objects gives 1.50. Only
        // Resource entries keep this part.
        var perObject = $"| Per: {perMinuteValue / objectCount:F2}";

        if (buildingData != BuildingData.Resource) {
            perObject = "";
        }

        // A positive count gets an explicit "+"; a negative count already prints its own minus
        // sign.
        if (count > 0) {
            return $"+{count} : {timeSince:F1}|{oldTimeSince:F1}| Per Min: {perMinuteValue:F2}{perObject}";
        }
        else if (count < 0) {
            return $"{count} : {timeSince:F1}|{oldTimeSince:F1}| Per Min: {perMinuteValue:F2}{perObject}";
        }
        else {
            // With no change, fixed 0.00 rates are printed instead of dividing.
            return $"{count} : {timeSince:F1}|{oldTimeSince:F1}| Per Min: 0.00 {(buildingData != BuildingData.Resource ? "" : "| Per: 0.00")}";
        }
    }

    public string FlockBuildings ()
    {
        string _debugString = "// Flock Buildings \\\\\n\n";

        var resources = AFK.instance.resources;

        var seedBoxes = AFK.instance.seedBoxes;

        var farmingPatches = AFK.instance.farmingPatches;

        var seedPipes = AFK.instance.seedPipes;

        // While the scene named "The Flock" is active, every rebuild zeroes all tallies first.
        if (Game.sceneName == "The Flock") {
            ResetFlockBuildingData();
        }

        var resourcesGroup = resources.GroupBy(x => x.id);

        // Farming patches are grouped by crop stage and listed in ascending stage order.
        var farmingPatchGroup = farmingPatches.GroupBy(x => x.cropStage).OrderBy(x => x.Key);

        foreach (var seedPipe in seedPipes) {
            // Seed pipes use tally id 1 for super and 0 for basic.
            _debugString += $"{GetSeedPipeIdString(seedPipe.super)}: {GetSeedPipeCountString(seedPipe.super)} :  {GetFlockBuildingData(BuildingData.SeedPipe, seedPipe.super ? 1 : 0)}\n"; 
        }

        foreach (var group in resourcesGroup) {
            var list = group.ToList();

            // A resource line is marked under-leveled only when its tool upgrade grade is Rusty
            // and its id is 1, 2 or 5.
            bool underLeveledResource = SaveData.profile.theFlock.GetAbstractUpgrade(GetResourceIdType(group.Key)).grade == AbstractUpgrade.UpgradeGrade.Rusty;

            underLeveledResource = underLeveledResource && (group.Key == 1 || group.Key == 2 || group.Key == 5);

            _debugString += $"{(underLeveledResource ? "Under Leveled: " : "")} {GetResourceIdString(group.Key)}: {list.Count} : {GetFlockBuildingData(BuildingData.Resource, group.Key, list.Count)}\n";
        }

        if (seedBoxes.Count > 0) {
            _debugString += "\n SeedBoxes\n";
            foreach (var seedBox in seedBoxes) {
                // A box whose stacks are all zero prints "No seeds". All is true on an empty list,
                // so a box with no seed entries prints the same.
                if (seedBox.flockObjectSerialized.seeds.All(x => x.stackCount == 0)) {
                    _debugString += "No seeds\n";
                    continue;
                }

                foreach (var seed in seedBox.flockObjectSerialized.seeds) {
                    _debugString += $"{GetSeedIdString(seed.id)}: {seed.stackCount}: : {GetFlockBuildingData(BuildingData.Seed, seed.id)}\n";
                }

            }
        }
        else {
            _debugString += "No SeedBoxes\n";
        }

        _debugString += "\n Farming \n";

        if (farmingPatches.Count > 0) {
            foreach (var group in farmingPatchGroup) {
                var list = group.ToList();

                _debugString += $"FarmingPatch: {group.Key} {list.Count}\n ";
            }
        }

        _debugString += "\n Crops \n";

        // Crop and inventory-seed tallies are listed for ids 0 to 4, the five names
        // GetSeedIdString knows.
        for (int i = 0; i < 5; i++) {
            _debugString +=  $"{GetSeedIdString(i)}: {GetFlockBuildingData(BuildingData.Crop, i)}\n"; 
        }

        _debugString += "\n Inventory Seeds \n";

        for (int i = 0; i < 5; i++) {
            _debugString += $"{GetSeedIdString(i)}: {GetFlockBuildingData(BuildingData.SeedInventory, i)}\n";
        }

        return _debugString;
    }

    private string GetResourceIdString (int id)
    {
        string res;

        // Ids 0 to 5 have names; any other id gives an empty label.
        switch (id) {
            case 0:
                res = "Flower";
                break;
            case 1:
                res = "Gold";
                break;
            case 2:
                res = "Hardwood";
                break;
            case 3:
                res = "Lumber";
                break;
            case 4:
                res = "Ruby";
                break;
            case 5:
                res = "Sunflower";
                break;
            default:
                res = "";
                break;
        }

        return res;
    }

    private AbstractUpgrade.UpgradeType GetResourceIdType (int id)
    {
        AbstractUpgrade.UpgradeType res;

        // Each resource id maps to the tool upgrade checked for it. Ids outside 0 to 5 fall back
        // to WateringCan.
        switch (id) {
            case 0:
                res = AbstractUpgrade.UpgradeType.GardeningGloves;
                break;
            case 1:
                res = AbstractUpgrade.UpgradeType.Pickaxe;
                break;
            case 2:
                res = AbstractUpgrade.UpgradeType.Hatchet;
                break;
            case 3:
                res = AbstractUpgrade.UpgradeType.Hatchet;
                break;
            case 4:
                res = AbstractUpgrade.UpgradeType.Pickaxe;
                break;
            case 5:
                res = AbstractUpgrade.UpgradeType.GardeningGloves;
                break;
            default:
                res = AbstractUpgrade.UpgradeType.WateringCan;
                break;
        }

        return res;
    }

    private string GetSeedIdString (int id)
    {
        string res;

        switch (id) {
            case 0:
                res = "Duckroot";
                break;
            case 1:
                res = "Seedspice";
                break;
            case 2:
                res = "BeakBlossom";
                break;
            case 3:
                res = "JuiceSpruce";
                break;
            case 4:
                res = "Dazerdish";
                break;
            default:
                res = "";
                break;
        }

        return res;
    }

    private string GetSeedPipeIdString (bool isSuper)
    {
        if (isSuper) {
            return "Super Seed Pipe";
        }

        return "Basic Seed Pipe";
    }

    private string GetSeedPipeCountString (bool isSuper)
    {
        if (isSuper) {
            // Pipe counts come straight from the save profile: the super count for true and the
            // basic count for false.
            return SaveData.profile.superSeedCount.ToString();
        }

        return SaveData.profile.basicSeedCount.ToString();
    }
}
