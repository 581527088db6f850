/*
 * Drives the flock's clock, its away-from-flock simulation, price scaling and the upgrade menu
 * through the Engine helper, which resets a temporary save folder, steps frames and feeds keyboard
 * presses. The constructor gives each test a fresh profile and inventory and clears AFK's private
 * static started flag, so state from one test does not reach the next. Make and MakeTimeManager
 * assemble components the way prefabs would, filling fields while the object is inactive. The
 * purchase test adds the flock scene, the HUD and a menu template from UpgradeMenuPrefab, using
 * the shelf and row helpers imported from FlockLifeTests, and reads the results back from
 * SaveData.profile and Inventory.
 */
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
using PopupManager = Mivoza.PopupManager;
using Category = UpgradeManager.UpgradeUICategory;
using static FlockLifeTests;

public class FlockTests
{
    /// <summary>
    /// Runs before every test, since xUnit builds a new instance of the class for each one.
    /// </summary>
    public FlockTests()
    {
        // A random folder name under the temp path keeps each test's saved files apart from those
        // of every other test.
        Engine.Reset(Path.Combine(Path.GetTempPath(), "flock-" + Path.GetRandomFileName()));
        SaveData.profile = new SaveData.Profile();
        // Called after the profile is replaced, so the inventory is rebuilt from the new, empty
        // profile.
        Inventory.ForceLoad();
        // AFK starts its simulation once a run; each test is a fresh run.
        typeof(AFK).GetField("initialised", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
    }

    // A component on an object that wakes only once setup has filled its fields, as a prefab would.
    internal static T Make<T>(Action<T> setup = null, GameObject go = null) where T : Component
    {
        // When go is given, the component joins that object, and the object is left active
        // afterwards whatever its state was before.
        go ??= new GameObject(typeof(T).Name);
        // While the object is inactive, the new component's Awake and OnEnable wait until it is
        // reactivated below, after setup has run.
        go.SetActive(false);
        var c = go.AddComponent<T>();
        setup?.Invoke(c);
        go.SetActive(true);
        return c;
    }

    // The "TimeManager" prefab's parts: a 100 second day, a clock, the weathers and the rain.
    internal static TimeManager MakeTimeManager(float clockTime)
    {
        // Written before the TimeManager exists, so it starts from this time.
        SaveData.profile.clockTime = clockTime;
        var clock = new GameObject("Clock");
        clock.AddComponent<RectTransform>();
        // Each part is parented under the clock, so the clock's children hold the hand, day, night
        // and text pieces.
        GameObject Part(string name) { var p = new GameObject(name); p.transform.SetParent(clock.transform); return p; }
        var manager = clock.AddComponent<ClockManager>();
        manager.clockRectTransform = Part("Hand").AddComponent<RectTransform>();
        (manager.day, manager.night, manager.textCenterPoint) = (Part("Day"), Part("Night"), Part("Text"));
        var tm = Make<TimeManager>(t =>
        {
            t.gameObject.AddComponent<Volume>();
            t.fullDayLength = 100;
            // The clock built above, not a loaded asset, fills the prefab field.
            t.clockPrefab = clock;
            t.rainParticles = t.gameObject.AddComponent<ParticleSystem>();
            t.onDayPartChange = new UnityEvent<TimeManager.DayPart>();
            t.weathers = new List<TimeManager.Weather>();
            // One Weather entry per value of the Type enum; Thunder gets a rain strength of 1 and
            // every other type 0.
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
        // The day is 100 units, and these fractions fit a 20 unit night from 90 across the wrap to
        // 10: at 9, 19 of the 20 units are done, 19/20 = 0.95.
        Assert.Equal(0.95f, tm.GetPercentageNightDone(), 3);

        // 720 frames move the clock from 9 to 21, past the boundary at 10 and the one at 20, so
        // two part changes reach the listener in that order.
        Engine.Frames(60 * 12); // 12 s: night -> sunrise (0.1) -> day (0.2)

        Assert.Equal(new[] { TimeManager.DayPart.Sunrise, TimeManager.DayPart.Day }, parts);
        Assert.Equal(1, SaveData.profile.daysPassed);
        // Compared to zero decimal places, so a time a fraction away from 21 still passes.
        Assert.Equal(21, SaveData.profile.clockTime, 0);
        // Once it is day, none of the night counts as done.
        Assert.Equal(0f, tm.GetPercentageNightDone());
    }

    [Fact]
    public void NightSpansTheMidnightWrapAndALongDayWrapsTheClock()
    {
        var tm = MakeTimeManager(95);
        Assert.Equal(TimeManager.DayPart.Night, tm.CheckDayNightCycle());
        // At 95, 5 of the 20 night units are done, giving 0.25; after the reload at 5, 15 units
        // are done, giving 0.75.
        Assert.Equal(0.25f, tm.GetPercentageNightDone(), 3);
        SaveData.profile.clockTime = 5;
        // ReloadSave rereads clockTime from the profile, so the new time applies without
        // rebuilding the manager.
        tm.ReloadSave();
        Assert.Equal(0.75f, tm.GetPercentageNightDone(), 3);

        // 10 still gives night and 20 still gives sunrise, so those boundaries belong to the part
        // that ends there; 90 already gives sunset.
        foreach (var (clock, part) in new[] { (10f, TimeManager.DayPart.Night), (20f, TimeManager.DayPart.Sunrise),
                     (70f, TimeManager.DayPart.Day), (90f, TimeManager.DayPart.Sunset) })
        {
            SaveData.profile.clockTime = clock;
            tm.ReloadSave();
            Assert.Equal(part, tm.CheckDayNightCycle());
        }

        // A saved time past the 100 unit day comes back as 0, not as 105 − 100 = 5.
        SaveData.profile.clockTime = 105;
        tm.ReloadSave();
        Assert.Equal(0f, tm.time);
    }

    [Fact]
    public void TheTitleScreenStopsTheClock()
    {
        // The scene change takes effect on the next frame, so the TimeManager is made only once
        // the title screen is active.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Title Screen");
        Engine.Frame();
        MakeTimeManager(50);
        Engine.Frames(120);
        Assert.Equal(50, SaveData.profile.clockTime);
    }

    [Fact]
    public void AwayFromTheFlockTheDucksGatherGetHungryAndEarnCrystalFeathersAtNight()
    {
        // The ids are set apart because the house below names its resident by id.
        var main = Duck.RandomDuck(0);
        var worker = Duck.RandomDuck(1);
        (main.id, worker.id) = (10, 11);
        SaveData.profile.flockDucks = new List<Duck> { main, worker };
        SaveData.profile.mainDuck = main;
        // One resource with -1 in both duck fields and one house whose housingDuckID is the
        // worker's id.
        SaveData.profile.theFlock.serialisedFlockObjects = new List<FlockObjectSerialized>
        {
            new() { category = UpgradeManager.UpgradeUICategory.Resources, id = 3, housingDuckID = -1, buildingSiteDuckID = -1 }, // lumber
            new() { category = UpgradeManager.UpgradeUICategory.Housing, id = 2, housingDuckID = worker.id, buildingSiteDuckID = -1 },
        };
        // Every need starts at 1, so any drop during the run shows in the checks.
        worker.attributes = new Duck.Attributes { happiness = 1, hunger = 1, sleepiness = 1, toilet = 1 };
        MakeTimeManager(60); // day, night from 90
        Make<AFKTracker>();
        var afk = Make<AFK>();
        // StartAfk reads the saved flock objects and sorts them into one house and one resource.
        afk.StartAfk();
        Assert.Single(afk.houses);
        Assert.Single(afk.resources);

        // 2400 frames move the clock from 60 to 100, so the last 10 units of the run fall in the
        // night.
        Engine.Frames(60 * 40); // day 60..100, night from 90

        Assert.True(Inventory.GetCount(new MaterialItem(0)) >= 1);
        Assert.True(worker.attributes.hunger < 1);
        Assert.True(worker.attributes.toilet < 1);
        Assert.True(Inventory.GetCount(CurrencyItem.CrystalFeathers(0)) > 0);
        // The worker's own feather record for the day also counts the night's earnings.
        Assert.True(SaveData.profile.FindDuckFeatherGeneration(worker.id).totalCrystalFeathersGeneratedToday > 0);
    }

    [Fact]
    public void OwnedCopiesRaiseThePriceMultiplierRoundedToTheNearestWhole()
    {
        // Every copy is added to this manager's spawnedFlockObjects list, alongside all the others
        // that share the data below.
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
        // After each pass there are owned + 1 copies; asking with refunding set leaves first out,
        // so exactly owned copies are counted.
        for (int owned = 1; owned <= 70; owned++)
        {
            AddCopy();
            if (expected.TryGetValue(owned, out var multiplier))
                Assert.Equal(multiplier, UpgradeManager.GetObjectMultiplier(true, first, true, data));
        }

        // With the first argument false the result is 1, even with 71 copies present.
        Assert.Equal(1, UpgradeManager.GetObjectMultiplier(false, first, false, data));
    }

    [Fact]
    public void ABuildingBoughtAndUpgradedAtTheWellPaysItsScaledPriceAndIsSavedAtItsLevel()
    {
        // The catalogue: the well, a lumber tree bought many times for 10 coins, a training centre upgraded for 30.
        Tutorial.showTutorial = false;
        NewShelf();
        WellRow();
        // Row finds the catalogue entry by category, id and optional level; its scriptable is what
        // gets flagged and priced below.
        var tree = Row<FlockObject>(Category.Resources, 3).linkedFlockData;
        var centre = Row<FlockObject>(Category.ShopsTrainingCenter, 0, 2).linkedFlockData;
        tree.canPurchaseMany = true;
        // Level 0 of the tree costs 10 coins and level 1 of the centre costs 30, so the two
        // purchases cost 10 × 2 and 30.
        tree.itemLevels[0].itemPrices = new[] { new ItemPrice { item = new CurrencyItem(0, 10) } };
        centre.itemLevels[1].itemPrices = new[] { new ItemPrice { item = new CurrencyItem(0, 30) } };
        // The flock holds the well, one tree and the centre at level 1.
        var flock = LoadFlock(new List<Duck> { Duck.RandomDuck(0) }, Saved(Category.ShopsTrainingCenter, 10, -6, -6, 2),
            Saved(Category.Resources, 3, 4, 0), Saved(Category.ShopsTrainingCenter, 0, 0, 4));
        // Every scriptable in the flock's catalogue gets a Hammer abstract upgrade.
        foreach (var data in flock.allFlockObjectsScriptables.flockObjectScriptables)
            data.abstractUpgrade = new AbstractUpgrade(AbstractUpgrade.UpgradeType.Hammer);
        PopupManager.instance = new GameObject("Popup Manager").AddComponent<PopupManager>(); // started at boot
        new GameObject("Event System").AddComponent<UnityEngine.EventSystems.EventSystem>();
        new GameObject("Canvas Objects").AddComponent<CanvasObjectSpawner>(); // hidden while building
        FlockHud();
        UpgradeMenuPrefab();
        Prefab("Highlighter RoundedRectangle").AddComponent<RectTransform>().gameObject.AddComponent<Image>(); // a selected button's outline
        Prefab("Smoke Particles").AddComponent<ParticleSystem>();
        var site = Prefab("Building Site").AddComponent<BuildingSite>();
        site.boxCollider = site.gameObject.AddComponent<BoxCollider>();
        site.meshFilter = site.gameObject.AddComponent<MeshFilter>();
        site.constructionMeshes = new[] { new BuildingSite.ConstructionMesh { size = new Vector2Int(1, 1), mesh = new Mesh() } };
        // 100 coins: after 20 for the tree and 30 for the centre, 50 remain.
        Inventory.AddItem(new CurrencyItem(0, 100));
        // A few frames let the flock scene and HUD finish starting before any key is pressed.
        Engine.Frames(5);

        // B opens the menu; a category tab, a card and the build button are clicked as the player would.
        void Buy(Category category, string card)
        {
            Keyboard.Press(KeyCode.B);
            // Waits up to 120 frames for a window that is not closing, so the clicks below land on
            // the open menu.
            Assert.True(Engine.RunUntil(() => PopupManager.instance.window && !PopupManager.instance.IsClosing(), 120));
            Engine.Frame(); // the menu starts on its first tab
            var menu = PopupManager.instance.window.GetComponent<UpgradeManager>();
            // Single fails the test unless exactly one tab has this category.
            var tab = menu.GetComponentsInChildren<UpgradeSelection>().Single(s => s.uiCategory == category);
            tab.GetComponent<ButtonMivoza>().onClick.AddListener(() => menu.CategoryButtonPressed(tab)); // the scene's listener
            tab.GetComponent<ButtonMivoza>().onClick.Invoke();
            Engine.Frame();
            // The card is found by the name it shows; clicking it selects it for the large
            // display.
            menu.GetComponentsInChildren<UpgradeUIItem>().Single(c => c.itemName.text == card).buttonMivoza.onClick.Invoke();
            Engine.Frames(30); // the large display shows the card's price
            Assert.True(menu.upgradeBuildButton.interactable);
            menu.upgradeBuildButton.onClick.Invoke();
            // Waits until neither the menu nor any popup it raised is showing.
            Assert.True(Engine.RunUntil(() => !PopupManager.popupShowing, 120));
        }

        Buy(Category.Resources, "Lumber Tree"); // one owned: 10 x 2
        Keyboard.Press(KeyCode.Return); // put down where the pointer is
        Engine.Frames(3);
        // 100 − 10 × 2 = 80: with one tree already owned, the multiplier is 2^(1+1/70) = 2.02,
        // rounded to 2.
        Assert.Equal(80, Inventory.GetCount(CurrencyItem.Coins(0)));
        Buy(Category.ShopsTrainingCenter, "Training Centre"); // level 1 -> 2 for 30
        Engine.Frames(3);

        // 80 − 30 = 50 after the upgrade.
        Assert.Equal(50, Inventory.GetCount(CurrencyItem.Coins(0)));
        var saved = SaveData.profile.theFlock.serialisedFlockObjects;
        // The loaded tree keeps its place at (4, 0, 0) and the new one lands at the origin, both
        // at level 1, listed in that order.
        Assert.Equal(new[] { (new Vector3Int(4, 0, 0), 1, "Lumber Tree"), (new Vector3Int(0, 0, 0), 1, "Lumber Tree") },
            saved.Where(s => s.category == Category.Resources).Select(s => (s.position, s.level, s.name)));
        var upgraded = Assert.Single(saved, s => s.category == Category.ShopsTrainingCenter && s.id == 0);
        // The upgrade keeps its position and moves from level 1 to 2.
        Assert.Equal((new Vector3Int(0, 0, 4), 2), (upgraded.position, upgraded.level));
    }

    // The "UpgradeMenu" prefab: category tabs, the card list and its card prefab, the large display and its buttons.
    static void UpgradeMenuPrefab()
    {
        var menu = Prefab("UpgradeMenu");
        // Kept inactive so the card and price templates do not start as live objects of their own.
        var held = new GameObject("Card Prefabs");
        held.SetActive(false);
        T Part<T>(string name, GameObject parent = null) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent((parent ?? menu).transform, false);
            // When T is RectTransform, the first AddComponent already returns it; for any other T
            // the cast gives null and T is added alongside.
            return go.AddComponent<RectTransform>() as T ?? go.AddComponent<T>(); // every UI part has a RectTransform
        }
        var card = Part<UpgradeUIItem>("Card", held);
        Part<Image>("Background", card.gameObject);
        card.icon = Part<Image>("Icon", card.gameObject);
        card.itemName = Part<TextMeshProUGUI>("Name", card.gameObject);
        card.level = Part<TextMeshProUGUI>("Level", card.gameObject);
        card.alertState = Part<TextMeshProUGUI>("State", card.gameObject);
        card.alert = Part<Image>("Alert", card.gameObject).gameObject;
        card.shine = Part<Image>("Shine", card.gameObject).gameObject;
        card.glimmerContainer = card.alert.transform;
        card.glimmers = new UpgradeUIItem.Glimmer[0];
        card.canvasGroup = card.gameObject.AddComponent<CanvasGroup>();
        card.buttonMivoza = Part<ButtonMivoza>("Inside", card.gameObject);
        card.inside = card.buttonMivoza.transform;

        var manager = menu.AddComponent<UpgradeManager>();
        manager.upgradeItemPrefab = card.gameObject;
        manager.upgradeBuildButton = Part<ButtonMivoza>("Build");
        manager.upgradeBuildButton.gameObject.AddComponent<CanvasGroup>();
        manager.exitButton = manager.firstButton = Part<ButtonMivoza>("Exit");
        manager.verticalScrollBar = Part<Image>("Scroll Bar").gameObject;
        manager.fadeBottom = Part<Image>("Fade Bottom");
        manager.fadeTop = Part<Image>("Fade Top");
        manager.noUpgradesText = Part<TextMeshProUGUI>("No Upgrades");
        manager.noUpgradesText.gameObject.AddComponent<CanvasGroup>();
        manager.noUpgradesBox = manager.noUpgradesText.gameObject;
        var scroll = Part<ScrollRect>("Scroll");
        scroll.content = Part<RectTransform>("Contents", scroll.gameObject);
        // One tab per category value, each with alert, image and icon children, so the Buy helper
        // can find any category's tab.
        foreach (Category category in Enum.GetValues(typeof(Category)))
        {
            var tab = Part<ButtonMivoza>(category.ToString()).gameObject.AddComponent<UpgradeSelection>();
            (tab.uiCategory, tab.alertIcon, tab.buttonImage, tab.icon) = (category, Part<Image>("Alert", tab.gameObject).gameObject, Part<Image>("Image", tab.gameObject), Part<Image>("Icon", tab.gameObject));
        }
        var display = Part<UpgradeLargeDisplay>("Large Display");
        display.icon = Part<Image>("Icon", display.gameObject);
        // All seven text fields share one TextMeshPro object.
        display.itemName = display.level = display.description = display.upgradeLevel = display.upgradeText = display.upgradeButtonText = display.lvLabel = Part<TextMeshProUGUI>("Text", display.gameObject);
        display.priceBuilder = Part<PriceBuilder>("Prices", display.gameObject);
        display.priceBuilder.gameObject.AddComponent<CanvasGroup>();
        // The price template sits under the inactive holder, with a Count text child added next.
        display.priceBuilder.pricePrefab = Part<Image>("Price", held).gameObject;
        Part<TextMeshProUGUI>("Count", display.priceBuilder.pricePrefab);
    }
}
