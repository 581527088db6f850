using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using The_Flock;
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
        clock.AddComponent<ClockManager>().clockRectTransform = new GameObject("Hand").AddComponent<RectTransform>();
        clock.GetComponent<ClockManager>().day = new GameObject("Day");
        clock.GetComponent<ClockManager>().night = new GameObject("Night");
        clock.GetComponent<ClockManager>().textCenterPoint = new GameObject("Text");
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
        // Awake looks the clock up after deactivating it, which the engine stand-in answers with null.
        typeof(TimeManager).GetField("clockManager", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tm, clock.GetComponent<ClockManager>());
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
}
