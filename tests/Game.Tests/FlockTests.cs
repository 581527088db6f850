using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using The_Flock;
using TMPro;
using UnityEngine.UI;
using Xunit;

public class FlockTests
{
    public FlockTests()
    {
        Engine.Reset(Path.Combine(Path.GetTempPath(), "flock-" + Path.GetRandomFileName()));
        SaveData.profile = new SaveData.Profile();
        Inventory.ForceLoad();
        // AFK starts its simulation once a run; each test is a fresh run.
        typeof(AFK).GetField("initialised", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    }

    // A component on an object that wakes only once setup has filled its fields, as a prefab would.
    internal static T Make<T>(Action<T> setup = null) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        var c = go.AddComponent<T>();
        setup?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    // The "TimeManager" prefab's parts: a 100 second day, a clock, the weathers and the rain.
    internal static TimeManager MakeTimeManager(float clockTime)
    {
        SaveData.profile.clockTime = clockTime;
        var clock = new GameObject("Clock");
        clock.AddComponent<RectTransform>();
        GameObject Part(string name) { var p = new GameObject(name); p.transform.SetParent(clock.transform); return p; }
        var manager = clock.AddComponent<ClockManager>();
        manager.clockRectTransform = Part("Hand").AddComponent<RectTransform>();
        (manager.day, manager.night, manager.textCenterPoint) = (Part("Day"), Part("Night"), Part("Text"));
        var tm = Make<TimeManager>(t =>
        {
            t.gameObject.AddComponent<Volume>();
            t.fullDayLength = 100;
            t.clockPrefab = clock;
            t.rainParticles = t.gameObject.AddComponent<ParticleSystem>();
            t.onDayPartChange = new UnityEvent<TimeManager.DayPart>();
            t.weathers = new List<TimeManager.Weather>();
            foreach (TimeManager.Weather.Type type in Enum.GetValues(typeof(TimeManager.Weather.Type)))
                t.weathers.Add(new TimeManager.Weather { type = type, rainStrength = type == TimeManager.Weather.Type.Thunder ? 1 : 0 });
        });
        return tm;
    }

    [Fact]
    public void TheClockRunsThroughNightSunriseAndDayCountingEachNewDay()
    {
        var tm = MakeTimeManager(9);
        var parts = new List<TimeManager.DayPart>();
        tm.onDayPartChange.AddListener(parts.Add);
        Assert.Equal(0.95f, tm.GetPercentageNightDone(), 3);

        Engine.Frames(60 * 12); // 12 s: night -> sunrise (0.1) -> day (0.2)

        Assert.Equal(new[] { TimeManager.DayPart.Sunrise, TimeManager.DayPart.Day }, parts);
        Assert.Equal(1, SaveData.profile.daysPassed);
        Assert.Equal(21, SaveData.profile.clockTime, 0);
        Assert.Equal(0f, tm.GetPercentageNightDone());
    }

    [Fact]
    public void NightSpansTheMidnightWrapAndALongDayWrapsTheClock()
    {
        var tm = MakeTimeManager(95);
        Assert.Equal(TimeManager.DayPart.Night, tm.CheckDayNightCycle());
        Assert.Equal(0.25f, tm.GetPercentageNightDone(), 3);
        SaveData.profile.clockTime = 5;
        tm.ReloadSave();
        Assert.Equal(0.75f, tm.GetPercentageNightDone(), 3);

        foreach (var (clock, part) in new[] { (10f, TimeManager.DayPart.Night), (20f, TimeManager.DayPart.Sunrise),
                     (70f, TimeManager.DayPart.Day), (90f, TimeManager.DayPart.Sunset) })
        {
            SaveData.profile.clockTime = clock;
            tm.ReloadSave();
            Assert.Equal(part, tm.CheckDayNightCycle());
        }

        SaveData.profile.clockTime = 105;
        tm.ReloadSave();
        Assert.Equal(0f, tm.time);
    }

    [Fact]
    public void TheTitleScreenStopsTheClock()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("Title Screen");
        Engine.Frame();
        MakeTimeManager(50);
        Engine.Frames(120);
        Assert.Equal(50, SaveData.profile.clockTime);
    }

    [Fact]
    public void AwayFromTheFlockTheDucksGatherGetHungryAndEarnCrystalFeathersAtNight()
    {
        var main = Duck.RandomDuck(0);
        var worker = Duck.RandomDuck(1);
        (main.id, worker.id) = (10, 11);
        SaveData.profile.flockDucks = new List<Duck> { main, worker };
        SaveData.profile.mainDuck = main;
        SaveData.profile.theFlock.serialisedFlockObjects = new List<FlockObjectSerialized>
        {
            new() { category = UpgradeManager.UpgradeUICategory.Resources, id = 3, housingDuckID = -1, buildingSiteDuckID = -1 }, // lumber
            new() { category = UpgradeManager.UpgradeUICategory.Housing, id = 2, housingDuckID = worker.id, buildingSiteDuckID = -1 },
        };
        worker.attributes = new Duck.Attributes { happiness = 1, hunger = 1, sleepiness = 1, toilet = 1 };
        MakeTimeManager(60); // day, night from 90
        Make<AFKTracker>();
        var afk = Make<AFK>();
        afk.StartAfk();
        Assert.Single(afk.houses);
        Assert.Single(afk.resources);

        Engine.Frames(60 * 40); // day 60..100, night from 90

        Assert.True(Inventory.GetCount(new MaterialItem(0)) >= 1);
        Assert.True(worker.attributes.hunger < 1);
        Assert.True(worker.attributes.toilet < 1);
        Assert.True(Inventory.GetCount(CurrencyItem.CrystalFeathers(0)) > 0);
        Assert.True(SaveData.profile.FindDuckFeatherGeneration(worker.id).totalCrystalFeathersGeneratedToday > 0);
    }

    [Fact]
    public void OwnedCopiesRaiseThePriceMultiplierRoundedToTheNearestWhole()
    {
        var construction = Make<ConstructionManager>();
        var data = ScriptableObject.CreateInstance<FlockObjectScriptable>();
        data.canPurchaseMany = true;
        FlockObject AddCopy() => Make<FlockObject>(f =>
        {
            f.mainGraphic = new GameObject("Graphic");
            f.linkedFlockData = data;
            construction.spawnedFlockObjects.Add(f);
        });

        var first = AddCopy();
        Assert.Equal(1, UpgradeManager.GetObjectMultiplier(true, first, true, data)); // refunding leaves itself out: 1^1
        Assert.Equal(2, UpgradeManager.GetObjectMultiplier(true, first, false, data)); // 2^(1+1/70) = 2.02

        // owned n: (n+1)^(1+n/70), e.g. 5^1.057 = 5.48 -> 5, 6^1.071 = 6.82 -> 7
        var expected = new Dictionary<int, int> { [4] = 5, [5] = 7, [35] = 216, [70] = 5041 };
        for (int owned = 1; owned <= 70; owned++)
        {
            AddCopy();
            if (expected.TryGetValue(owned, out var multiplier))
                Assert.Equal(multiplier, UpgradeManager.GetObjectMultiplier(true, first, true, data));
        }

        Assert.Equal(1, UpgradeManager.GetObjectMultiplier(false, first, false, data));
    }

    static object Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);

    static void SetField(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    [Fact]
    public void ABuildingBoughtAndUpgradedAtTheWellPaysItsScaledPriceAndIsSavedAtItsLevel()
    {
        // The flock scene's parts the purchase touches: its managers, the camera, a ground grid and the placeable area.
        Tutorial.showTutorial = false;
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        var ground = new GameObject("Ground");
        ground.AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
        var scene = new GameObject("The Flock Manager");
        scene.SetActive(false);
        scene.AddComponent<FlockAIGrid>().gridObjects = new[] { ground };
        var construction = scene.AddComponent<ConstructionManager>();
        construction.cancelBuildCanvas = new GameObject("Cancel Build");
        construction.grassParent = new GameObject("Grass");
        var flock = scene.AddComponent<TheFlockManager>();
        flock.directFlag = new GameObject("Direct Flag");
        flock.jellyCoinMachineAlert = new GameObject("Alert");
        flock.duckAIs = new List<DuckAI>();
        scene.SetActive(true);
        var area = (HashSet<Vector2Int>)typeof(ConstructionManager).GetField("placeableArea", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(construction);
        for (int x = -9; x <= 9; x++)
            for (int z = -9; z <= 9; z++)
                area.Add(new Vector2Int(x, z));
        Mivoza.PopupManager.instance = new GameObject("Popup Manager").AddComponent<Mivoza.PopupManager>();
        var idle = new GameObject("Idle");
        idle.SetActive(false);
        FlockCamera.instance = idle.AddComponent<FlockCamera>();
        SetField(FlockCamera.instance, "cameraBounds", new List<FlockCamera.CameraBounds> { new() { bounds = new Bounds(Vector3.zero, Vector3.one * 40) } });
        new GameObject("Canvas Objects").AddComponent<CanvasObjectSpawner>(); // hidden while building
        FlockHUD.instance = idle.AddComponent<FlockHUD>();
        FlockHUD.instance.menuPanelAnimation = FlockHUD.instance.mainPanelAnimation = idle.AddComponent<RopeAnimationUI>();
        FlockHUD.instance.coinCounter = idle.AddComponent<CoinCounter>();
        FlockHUD.instance.coinCounter.coinPanel = idle;
        FlockHUD.instance.bgBlur = idle.AddComponent<CanvasGroup>();
        // The prefabs a placement and an upgrade spawn.
        var cache = (Dictionary<string, GameObject>)typeof(Mivoza.ResourcesCache).GetField("gameObjects", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
        cache["Smoke Particles"] = idle.AddComponent<ParticleSystem>().gameObject;
        var site = new GameObject("Building Site");
        site.SetActive(false);
        var buildingSite = site.AddComponent<BuildingSite>();
        buildingSite.boxCollider = site.AddComponent<BoxCollider>();
        buildingSite.meshFilter = site.AddComponent<MeshFilter>();
        buildingSite.constructionMeshes = new[] { new BuildingSite.ConstructionMesh { size = new Vector2Int(1, 1), mesh = new Mesh() } };
        cache["Building Site"] = site;

        // Catalogue entries: a lumber tree bought many times for 10 coins, a training centre built for 20 and upgraded for 30.
        FlockObjectScriptable Catalogue(UpgradeManager.UpgradeUICategory category, int id, bool many, params int[] coins)
        {
            var data = ScriptableObject.CreateInstance<FlockObjectScriptable>();
            (data.menuCategory, data.id, data.canPurchaseMany, data.abstractUpgrade) = (category, id, many, new AbstractUpgrade(AbstractUpgrade.UpgradeType.Hammer));
            var prefab = Make<FlockObject>(f =>
            {
                f.mainGraphic = new GameObject("Graphic");
                f.mainGraphic.transform.SetParent(f.transform);
                (f.linkedFlockData, f.id, f.size) = (data, id, new Vector2Int(1, 1));
            }).gameObject;
            data.itemLevels = coins.Select(c => new ItemLevel { wellLevelUnlock = 1, flockObjectPrefab = prefab, objectPrice = new ObjectPrice(), itemPrices = new[] { new ItemPrice { item = new CurrencyItem(0, c) } } }).ToArray();
            return data;
        }
        var tree = Catalogue(UpgradeManager.UpgradeUICategory.Resources, 3, true, 10);
        var centre = Catalogue(UpgradeManager.UpgradeUICategory.ShopsTrainingCenter, 0, false, 20, 30);

        // The menu's card for an entry, showing the spawned copy it was built with, and its build button clicked.
        void Click(FlockObjectScriptable data)
        {
            var menu = new GameObject("Upgrade Menu");
            menu.SetActive(false);
            var card = menu.AddComponent<UpgradeUIItem>();
            card.itemName = card.level = card.alertState = menu.AddComponent<TextMeshProUGUI>();
            card.alert = card.shine = menu;
            card.icon = menu.AddComponent<Image>();
            UpgradeManager.TryFindSpawnedBuilding(data, out var spawned);
            SetField(card, "image", card.icon);
            SetField(card, "upgradeItem", UpgradeManager.CreateUpgradeItem(data));
            SetField(card, "flockObjectScriptable", data);
            SetField(card, "flockObject", spawned);
            Call(menu.AddComponent<UpgradeManager>(), "UpgradeBuildButtonClicked", card);
        }
        // Build mode starts next frame; the building is then put down at a tile.
        void BuyAndPlace(FlockObjectScriptable data, Vector3Int at)
        {
            Click(data);
            Engine.Frame();
            Call(construction, "MoveItem", at);
            Call(construction, "PlaceObject", at);
            Engine.Frames(3);
        }
        Inventory.AddItem(new CurrencyItem(0, 100));

        BuyAndPlace(tree, new Vector3Int(0, 0, 0)); // none owned: 10 x 1
        BuyAndPlace(tree, new Vector3Int(4, 0, 0)); // one owned: 10 x 2
        Assert.Equal(70, Inventory.GetCount(CurrencyItem.Coins(0)));
        BuyAndPlace(centre, new Vector3Int(0, 0, 4));
        Assert.Equal(50, Inventory.GetCount(CurrencyItem.Coins(0)));
        Click(centre); // level 1 -> 2 for the second level's 30
        Engine.Frames(3);

        Assert.Equal(20, Inventory.GetCount(CurrencyItem.Coins(0)));
        var saved = SaveData.profile.theFlock.serialisedFlockObjects;
        Assert.Equal(new[] { (new Vector3Int(0, 0, 0), 1, "Lumber Tree"), (new Vector3Int(4, 0, 0), 1, "Lumber Tree") },
            saved.Where(s => s.category == UpgradeManager.UpgradeUICategory.Resources && s.id == 3).Select(s => (s.position, s.level, s.name)));
        var upgraded = Assert.Single(saved, s => s.category == UpgradeManager.UpgradeUICategory.ShopsTrainingCenter);
        Assert.Equal((0, new Vector3Int(0, 0, 4), 2), (upgraded.id, upgraded.position, upgraded.level));
        Assert.Equal(3, saved.Count);

        // A third tree would cost 10 x 3 = 30, more than the 20 left: the menu won't sell it.
        UpgradeManager.TryFindSpawnedBuilding(tree, out var owned);
        Assert.Equal(UpgradeManager.UpgradeItemState.NotEnoughMaterials,
            UpgradeManager.CalculateUpgradeItemState(UpgradeManager.CreateUpgradeItem(tree), tree, owned));
        Inventory.AddItem(new CurrencyItem(0, 10));
        Assert.Equal(UpgradeManager.UpgradeItemState.AvailableToBuy,
            UpgradeManager.CalculateUpgradeItemState(UpgradeManager.CreateUpgradeItem(tree), tree, owned));
    }
}
