/*
 * Tests that drive the flock scene, a training game and the title screen through the Engine frame
 * by frame. The constructor starts a fresh run before every test; each test then registers
 * catalogue rows and prefabs under the inactive shelf, builds the scene with LoadFlock or
 * Engine.Boot, advances frames and checks duck states, saved data or shown text. The shelf and
 * catalogue are static and shared between helpers, so rows must be registered before LoadFlock,
 * which copies the catalogue into the flock manager. Prefab makes a prefab findable by name both
 * through MenusTests and through the engine's Resources cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using The_Flock;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using TMPro;
using UnityEngine.Video;
using Category = UpgradeManager.UpgradeUICategory;
using PopupManager = Mivoza.PopupManager;

public class FlockLifeTests
{
    /// <summary>
    /// Private and public instance members, so Set can reach serialized private fields; a misspelt
    /// field name makes GetField return null and Set throw.
    /// </summary>
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    // Prefabs sit under an inactive holder, so they wake only as the copies the game instantiates.
    static GameObject shelf;
    /// <summary>
    /// Each Row's FlockObjectScriptable in the order registered; LoadFlock takes a copy, so a row
    /// added after it is not seen by that flock.
    /// </summary>
    static readonly List<FlockObjectScriptable> catalogue = new List<FlockObjectScriptable>();

    /// <summary>
    /// xUnit builds a new instance for every test, so this runs before each one; with parallel runs
    /// off, no two tests share the static engine state at once.
    /// </summary>
    public FlockLifeTests()
    {
        // Each test gets its own random temporary directory path, so files written by one test are
        // not found by the next.
        Engine.Reset(Path.Combine(Path.GetTempPath(), "flocklife-" + Path.GetRandomFileName()));
        // A new profile, so ducks, flock objects and seed counts left by an earlier test do not
        // carry over.
        SaveData.profile = new SaveData.Profile();
        Inventory.ForceLoad();
        Tutorial.showTutorial = false;
        Mivoza.Transition.transitioning = false; // a scene change left mid-way freezes the ducks
        // Made after Engine.Reset, so the shelf belongs to the new run.
        NewShelf();
    }

    // An empty shelf and catalogue for the next scene's prefabs.
    internal static void NewShelf()
    {
        catalogue.Clear();
        shelf = new GameObject("Prefabs");
        // Deactivated before anything is added under it, so no prefab component wakes on the shelf
        // itself.
        shelf.SetActive(false);
    }

    /// <summary>
    /// Writes a field by reflection, for serialized fields the tests cannot set directly.
    /// </summary>
    static void Set(object target, string field, object value) => target.GetType().GetField(field, Any).SetValue(target, value);

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        // worldPositionStays false keeps the child at its parent's origin rather than where it was
        // made.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    // A catalogue row and its one-tile prefab, worked from the tile in front of it.
    internal static T Row<T>(Category category, int id, int levels = 1, Action<T> setup = null) where T : FlockObject
    {
        // A fresh catalogue asset per row; Row<Well>(ShopsTrainingCenter, 10, 3) gives an asset
        // with category ShopsTrainingCenter, id 10 and three item levels.
        var data = ScriptableObject.CreateInstance<FlockObjectScriptable>();
        (data.menuCategory, data.id) = (category, id);
        var flockObject = Child(shelf, typeof(T).Name).AddComponent<T>();
        flockObject.mainGraphic = Child(flockObject.gameObject, "Graphic");
        (flockObject.linkedFlockData, flockObject.id, flockObject.size, flockObject.workPositions) = (data, id, new Vector2Int(1, 1), new[] { new Vector2Int(0, -1) });
        // Runs after the defaults above, so a setup may add components to the prefab or overwrite
        // any of those fields.
        setup?.Invoke(flockObject);
        // Every level points at the same prefab, unlocks at well level 1 and has empty prices, so
        // buying or upgrading costs nothing.
        data.itemLevels = Enumerable.Range(0, levels).Select(_ => new ItemLevel { wellLevelUnlock = 1, flockObjectPrefab = flockObject.gameObject, objectPrice = new ObjectPrice(), itemPrices = new ItemPrice[0] }).ToArray();
        catalogue.Add(data);
        return flockObject;
    }

    // An urge falling from top when the duck has none of the need to 0 when it has max.
    static UtilityItem Urge(FlockNeed need, int max = 1, float top = 1, params FlockNeed[] linked) =>
        new UtilityItem { need = need, maxValue = max, secondaryLinkedNeeds = linked, curve = new AnimationCurve(new Keyframe(0, top, -top, -top), new Keyframe(1, 0, -top, -top)) };

    /// <summary>
    /// ToList copies the items, so the asset keeps its own list. Each item's curve is a straight
    /// line (both tangents equal the slope, -top), so halfway along it gives half of top: 0.25 for
    /// the Lumber urge below.
    /// </summary>
    static UtilityBlock Block(float influence, params UtilityItem[] items)
    {
        var block = ScriptableObject.CreateInstance<UtilityBlock>();
        block.blockInfluence = influence;
        block.utilityItems = items.ToList();
        return block;
    }

    // The flock's duck prefab: a talkative duck with its body, avatar, speech and held items.
    static TalkativeAIDuck DuckPrefab()
    {
        // Built under the inactive shelf, so the duck's components wake only in the copies the
        // flock manager spawns.
        var go = Child(shelf, "Duck AI");
        var body = Child(go, "Body");
        body.AddComponent<Rigidbody>();
        body.AddComponent<CapsuleCollider>();
        var avatarObject = Child(go, "Avatar");
        var avatar = avatarObject.AddComponent<Avatar>();
        avatar.front = new Avatar.RendererGroup();
        avatar.back = new Avatar.RendererGroup();
        avatar.forwards = new Avatar.RendererGroup();
        avatar.backwards = new Avatar.RendererGroup();
        avatar.waterSettings = new Avatar.WaterSettings();
        avatar.shadow = Child(avatarObject, "Shadow").transform;
        // The controller's only clip, named for the happy expression.
        var clip = new AnimationClip { name = "ExpressionHappy" };
        avatarObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { clip } };
        // No "Tree Cut" file exists under Resources, so the load returns a blank AudioClip named
        // after the path rather than null.
        avatarObject.AddComponent<DuckAnimation>().treeCut = Resources.Load<AudioClip>("Tree Cut");
        var talking = avatarObject.AddComponent<DuckTalking>();
        talking.headRenderer = avatarObject.AddComponent<SkinnedMeshRenderer>();
        // One array with one 1x1 texture serves all three mouth sets.
        talking.neutralMouthSprites = talking.sadMouthSprites = talking.happyMouthSprites = new[] { new Texture2D(1, 1) };
        go.AddComponent<AIPathfinder>();
        go.AddComponent<NeedsManager>();
        go.AddComponent<DuckAIAnimationControl>().runSpeed = 20;
        go.AddComponent<DuckAIMovementControl>();
        var speech = go.AddComponent<DuckAISpeech>();
        // The speech fields are private, hence Set; thoughts gets one sprite per ThoughtType
        // value, so indexing it by any thought type stays in range.
        Set(speech, "thoughtLocation", Child(go, "Thought").transform);
        Set(speech, "speakLocation", Child(go, "Speak").transform);
        Set(speech, "thoughts", Enum.GetValues(typeof(TalkativeAIDuck.ThoughtType)).Cast<object>().Select(_ => Sprite.Create(null, default, default)).ToArray());
        var ai = go.AddComponent<TalkativeAIDuck>();
        talking.talkativeAIDuck = ai;
        var personality = ScriptableObject.CreateInstance<UtilityPersonality>();
        personality.currentTaskMultiplier = 1.2f;
        personality.distanceUtility = Block(0, Urge(FlockNeed.Other));
        // An unhappy duck would rather chat than see to a need that is not yet pressing; it chops
        // when nothing else calls.
        personality.coreUtility = Block(1, Urge(FlockNeed.Toilet), Urge(FlockNeed.Hunger), Urge(FlockNeed.Sleep), Urge(FlockNeed.Happiness, 2, 1, FlockNeed.Speaking));
        personality.resourceUtility = Block(1, Urge(FlockNeed.Lumber, 10, 0.5f));
        personality.trainingUtility = Block(1, Urge(FlockNeed.Other));
        personality.constructionUtility = Block(1);
        ai.decisionMaking = new DecisionMaking { utilityPersonality = personality };
        ai.sleepingCollider = Child(go, "Sleeping Collider");
        ai.capsuleCollider = body;
        ai.shadow = Child(go, "Shadow");
        ai.sleepingParticleSystem = go.AddComponent<ParticleSystem>();
        // The seed and the back-hand item both sit on the duck's root transform.
        ai.seedTransform = ai.backHandItem = go.transform;
        ai.hatchet = new Tool(Tool.ToolType.Hatchet);
        // Fills the sixteen item fields named like waterObjectFront and plungerObjectBackBack,
        // each with its own child.
        foreach (var item in new[] { "water", "rake", "gloves", "plunger" })
            foreach (var side in new[] { "Front", "Back", "FrontFront", "BackBack" })
                Set(ai, item + "Object" + side, Child(go, item + side));
        ai.leftItemSprite = Child(go, "Left").AddComponent<SpriteRenderer>();
        ai.rightItemSprite = Child(go, "Right").AddComponent<SpriteRenderer>();
        return ai;
    }

    /// <summary>
    /// Saved(Housing, 1, -5, 4, 1, 1) is a level-1 tent at x -5, z 4 with housingDuckID 1; the
    /// building-site duck id is always -1.
    /// </summary>
    internal static FlockObjectSerialized Saved(Category category, int id, int x, int z, int level = 1, int housingDuckID = -1, int objectState = 0) =>
        new FlockObjectSerialized { category = category, id = id, position = new Vector3Int(x, 0, z), level = level, housingDuckID = housingDuckID, buildingSiteDuckID = -1, objectState = objectState };

    // The flock scene as it holds its managers: the grid, construction and flock managers on one
    // object, the camera, clock, HUD and canvas, then the saved flock loaded by their Starts.
    internal static TheFlockManager LoadFlock(List<Duck> ducks, params FlockObjectSerialized[] saved)
    {
        // The profile is filled first, since the managers' Starts load the flock from it.
        SaveData.profile.flockDucks = ducks;
        SaveData.profile.mainDuck = ducks[0];
        SaveData.profile.theFlock.serialisedFlockObjects = saved.ToList();
        // Tagged MainCamera so lookups of the main camera find it before the flock camera is made.
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        FlockTests.MakeTimeManager(50);
        FlockTests.Make<FlockCamera>(c => c.initialBounds = new FlockCamera.CameraBounds { bounds = new Bounds(Vector3.zero, Vector3.one * 40) });
        var canvas = new GameObject("Canvas").AddComponent<Canvas>();
        new GameObject("Menu Control").AddComponent<MenuControlHelper>();

        var ground = new GameObject("Ground");
        ground.AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
        var area = new GameObject("Placeable Area");
        area.AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
        var scene = new GameObject("The Flock Manager");
        // Kept inactive while the grid, construction and flock managers get their fields, so none
        // of them wakes with another's fields still unset.
        scene.SetActive(false);
        var grid = scene.AddComponent<FlockAIGrid>();
        grid.gridObjects = new[] { ground };
        grid.waterGridObjects = new GameObject("Water");
        var construction = scene.AddComponent<ConstructionManager>();
        construction.cancelBuildCanvas = new GameObject("Cancel Build");
        construction.grassParent = new GameObject("Grass");
        construction.placeableAreaObjects = new[] { area };
        var flock = scene.AddComponent<TheFlockManager>();
        flock.directFlag = new GameObject("Direct Flag");
        flock.directDuckHover = new GameObject("Direct Hover").AddComponent<LineRenderer>();
        flock.jellyCoinMachineAlert = new GameObject("Alert");
        flock.backgroundClicker = new GameObject("Background Clicker");
        flock.environmentContainer = new GameObject("Environment").transform;
        flock.pathMaterial = new Material((Shader)null);
        flock.newWellItemAlert = Child(canvas.gameObject, "Well Alert").AddComponent<Image>();
        // Built after the rows, on the same shelf, so it stays asleep until the flock spawns a
        // duck.
        flock.duckAIPrefab = DuckPrefab().gameObject;
        flock.allFlockObjectsScriptables = ScriptableObject.CreateInstance<AllFlockObjectsScriptable>();
        // A copy taken now; rows registered later are not in it.
        flock.allFlockObjectsScriptables.flockObjectScriptables = catalogue.ToArray();
        flock.duckAIs = new List<DuckAI>();
        // Activating wakes all three managers together with everything set.
        scene.SetActive(true);
        return flock;
    }

    // The scene's HUD, which hides while a menu, build mode or the welcome holds the screen.
    internal static void FlockHud()
    {
        var hud = new GameObject("HUD");
        hud.SetActive(false);
        // The instance is assigned by hand, since the HUD object stays inactive.
        FlockHUD.instance = hud.AddComponent<FlockHUD>();
        // One rope animation serves as both the menu panel and the main panel.
        FlockHUD.instance.menuPanelAnimation = FlockHUD.instance.mainPanelAnimation = hud.AddComponent<RopeAnimationUI>();
        FlockHUD.instance.coinCounter = hud.AddComponent<CoinCounter>();
        FlockHUD.instance.coinCounter.coinPanel = hud;
        FlockHUD.instance.bgBlur = hud.AddComponent<CanvasGroup>();
    }

    /// <summary>
    /// Id 10 with three levels; the tests save the well at level 2.
    /// </summary>
    internal static Well WellRow() => Row<Well>(Category.ShopsTrainingCenter, 10, 3, w =>
    {
        w.upgradeAnimator = w.gameObject.AddComponent<Animator>();
        w.mesh = w.mainGraphic;
        w.gameObject.AddComponent<DrawHighlight>();
    });

    internal static HouseFlockObject TentRow() => Row<HouseFlockObject>(Category.Housing, 1, 1, h =>
    {
        h.sleepy = h.gameObject.AddComponent<ParticleSystem>();
        h.iconRenderer = Child(h.gameObject, "Icon").AddComponent<MeshRenderer>();
        h.menuPoint = h.transform;
        h.houseHighlight = Child(h.gameObject, "Highlight");
        // One empty sprite serves all four tent states.
        h.open = h.closed = h.maskOpen = h.maskClosed = Sprite.Create(null, default, default);
    });

    [Fact]
    public void ASavedFlockSpawnsEachDuckNextToABuildingOnceTheGridHoldsThem()
    {
        WellRow();
        TentRow();
        var ducks = new List<Duck> { Duck.RandomDuck(0), Duck.RandomDuck(1) };
        (ducks[0].id, ducks[1].id) = (1, 2);
        var flock = LoadFlock(ducks, Saved(Category.ShopsTrainingCenter, 10, 0, 0, 2),
            Saved(Category.Housing, 1, -5, 4, 1, 1), Saved(Category.Housing, 1, 5, 4, 1, 2));

        // Five frames let the managers' Starts load the flock and spawn a duck for each saved
        // duck.
        Engine.Frames(5);

        var buildings = ConstructionManager.instance.spawnedFlockObjects.SelectMany(b => b.GetOccupiedTiles()).ToList();
        // Spawn order follows the profile's duck order.
        Assert.Equal(new[] { 1, 2 }, flock.duckAIs.Select(ai => ai.GetDuck().id));
        foreach (var ai in flock.duckAIs)
        {
            var at = new Vector2Int(Mathf.RoundToInt(ai.transform.position.x), Mathf.RoundToInt(ai.transform.position.z));
            // Next to a building means Manhattan distance 1 from an occupied tile: a duck at (-5,
            // 3) sits beside the tent tile (-5, 4).
            Assert.Contains(buildings, tile => Mathf.Abs(tile.x - at.x) + Mathf.Abs(tile.y - at.y) == 1);
        }
    }

    [Fact]
    public void ASavedBuildingStillUnderConstructionLoadsAsASiteWithItsRemainingTime()
    {
        WellRow();
        // A misc building whose only level takes 60 s to build, set through its private field.
        Set(Row<FlockObject>(Category.Misc, 4).linkedFlockData.itemLevels[0], "buildTimeLengthPC", 60f); // a 60 s build
        Prefab("Smoke Particles").AddComponent<ParticleSystem>();
        // The "Building Site" prefab, with the countdown shown over it.
        var site = Prefab("Building Site", ("Timer", new[] { typeof(UITimer), typeof(RectTransform), typeof(TextMeshProUGUI), typeof(Image), typeof(SpriteRenderer) })).AddComponent<BuildingSite>();
        (site.boxCollider, site.meshFilter) = (site.gameObject.AddComponent<BoxCollider>(), site.gameObject.AddComponent<MeshFilter>());
        site.constructionMeshes = new[] { new BuildingSite.ConstructionMesh { size = new Vector2Int(1, 1), mesh = new Mesh() } };
        var timer = site.GetComponentInChildren<UITimer>(true);
        (timer.timerText, timer.radialMask, timer.background) = (timer.GetComponent<TextMeshProUGUI>(), timer.GetComponent<Image>(), timer.GetComponent<SpriteRenderer>());
        var building = Saved(Category.Misc, 4, 4, 4);
        (building.isUnderConstruction, building.buildTimeRemaining) = (true, 40); // 20 s of 60 built, no duck on it
        LoadFlock(new List<Duck> { Duck.RandomDuck(0) }, Saved(Category.ShopsTrainingCenter, 10, 0, 0, 2), building);

        Engine.Frames(5);

        // It comes back as a site with 40 s to go, and the flock's re-save on load keeps that.
        var loaded = ConstructionManager.instance.spawnedFlockObjects.Single(b => b.id == 4);
        Assert.True(loaded.isBuildingSiteActive);
        // Compared to three decimal places, so 40 s read back from the site passes.
        Assert.Equal(40, loaded.GetConstructionTime(), 3);
        var saved = SaveData.profile.theFlock.serialisedFlockObjects.Single(s => s.id == 4);
        // The re-save on load keeps both the flag and the time left.
        Assert.Equal((true, 40f), (saved.isUnderConstruction, saved.buildTimeRemaining));
    }

    // A prefab the code instantiates by name: its parts are built under the shelf and it is registered
    // where ResourcesCache and the engine's Resources look it up.
    internal static GameObject Prefab(string name, params (string child, Type[] components)[] parts)
    {
        var prefab = Child(shelf, name);
        foreach (var (child, components) in parts)
        {
            var go = Child(prefab, child);
            foreach (var type in components) go.AddComponent(type);
        }
        MenusTests.Prefab(name, prefab);
        ((Dictionary<(string, Type), UnityEngine.Object>)typeof(Resources).GetField("cache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[(name, typeof(GameObject))] = prefab;
        return prefab;
    }

    // The prefab a duck's picture is drawn with: its avatar and the camera on it.
    internal static void AvatarImageHelper()
    {
        var helper = Prefab("Avatar Image Helper", ("Avatar", new[] { typeof(Avatar), typeof(Animator), typeof(DuckAnimation) }), ("Camera", new[] { typeof(Camera) }));
        var avatar = helper.GetComponentInChildren<Avatar>(true);
        // All four renderer groups share one object.
        avatar.front = avatar.back = avatar.forwards = avatar.backwards = new Avatar.RendererGroup();
        avatar.waterSettings = new Avatar.WaterSettings();
    }

    /// <summary>
    /// The same name and component types repeated: Many(2, "Icon", typeof(RawImage)) yields two
    /// entries named Icon, each with a RawImage.
    /// </summary>
    static (string, Type[])[] Many(int count, string name, params Type[] components) => Enumerable.Repeat((name, components), count).ToArray();

    [Fact]
    public void TheTrainingOutroCountsTheLevelUpToTheDucksLevelAfterARunWithNoLevelUp()
    {
        Engine.Boot(typeof(PopupManager).Assembly, "Swimming Beginner");
        var duck = new Duck { name = "Trainee" };
        // The XP at which level 80 starts; one point above it puts the duck just into level 80.
        var level80 = duck.stats.GetXp(80);
        duck.stats.swimming.xp = level80 + 1;
        SaveData.profile.mainDuck = duck;
        SaveData.profile.flockDucks = new List<Duck> { duck };
        FlockTests.MakeTimeManager(50);
        var text = new[] { typeof(RectTransform), typeof(TextMeshProUGUI) };
        var meter = Child(Prefab("TrainingUI"), "Meter");
        meter.AddComponent<CanvasGroup>();
        foreach (var (name, types) in Many(5, "Text", text).Concat(Many(8, "Image", typeof(Image))).Append(("Icon", new[] { typeof(RawImage) })))
            foreach (var type in types) Child(meter, name).AddComponent(type);
        Prefab("TrainingGameIntro", Many(5, "Text", text).Concat(Many(2, "Icon", typeof(RawImage))).Concat(Many(2, "Button", typeof(ButtonMivoza)))
            .Append(("Rope", new[] { typeof(RopeAnimationUI) })).Append(("Video", new[] { typeof(VideoPlayer) })).ToArray());
        var outro = Prefab("TrainingGameOutro", Many(16, "Image", typeof(Image)).Concat(Many(11, "Text", text)).Concat(Many(3, "Icon", typeof(RawImage)))
            .Concat(Many(2, "Button", typeof(Button), typeof(CanvasGroup))).Append(("Rope", new[] { typeof(RopeAnimationUI) })).ToArray());
        outro.AddComponent<OutroStorage>();
        AvatarImageHelper();
        var game = FlockTests.Make<TrainingGame>(g => g.skill = Duck.Skill.Swimming);

        Engine.Frames(2);
        // The first ButtonMivoza in the popup window is the intro's start button.
        PopupManager.instance.window.GetComponentsInChildren<ButtonMivoza>()[0].onClick.Invoke(); // start
        Engine.Frames(60);
        // Half the XP between levels 80 and 81, so after one extra point the duck still ends the
        // run below level 81.
        duck.stats.swimming.xp += (duck.stats.GetXp(81) - level80) / 2; // half a level earned on the run
        game.GameOver();
        // Five seconds at 60 frames, for the outro to count up.
        Engine.Frames(60 * 5);

        var shown = PopupManager.instance.window.GetComponentsInChildren<TextMeshProUGUI>();
        // The tenth text in the outro window is where the reached level is shown.
        Assert.Equal("80", shown[9].text);
    }

    void FlockRows()
    {
        WellRow();
        TentRow();
        Row<ToiletFlockObject>(Category.Misc, 3, 1, t =>
        {
            t.buildingAnimator = t.gameObject.AddComponent<Animator>();
            // A straight line from 0 to 1 over one second, for opening and closing the door.
            t.toiletDoorOpen = t.toiletDoorClose = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
            t.toiletDoor = Child(t.gameObject, "Door");
            t.brokenParticleSystem = t.gameObject.AddComponent<ParticleSystem>();
            t.toiletLength = 3;
        });
        Row<FoodPipe>(Category.Misc, 5, 1, f => f.countText = Child(f.gameObject, "Count").AddComponent<TextMeshPro>());
        Row<LumberResource>(Category.Resources, 3, 1, tree =>
        {
            (tree.action, tree.toolType, tree.initialHealth, tree.timeToRefresh, tree.initialBreakChance) = (DuckAI.State.Chopping, AbstractUpgrade.UpgradeType.Hatchet, 3, 30, 1);
            tree.graphicContainer = Child(tree.gameObject, "Graphics").transform;
            tree.image = Child(tree.graphicContainer.gameObject, "Image").AddComponent<SpriteRenderer>();
            tree.menuPoint = Child(tree.gameObject, "Menu Point").transform;
            tree.cutMenuPoint = Child(tree.gameObject, "Cut Menu Point").transform;
            tree.fullGrownCollider = Child(tree.graphicContainer.gameObject, "Grown Collider");
            tree.cutCollider = Child(tree.graphicContainer.gameObject, "Cut Collider");
        });
    }

    /// <summary>
    /// Ducks with ids 1 to count, every need attribute at 1, so none has anything pressing until a
    /// test lowers it.
    /// </summary>
    static List<Duck> RestedDucks(int count) => Enumerable.Range(1, count).Select(i =>
    {
        var duck = Duck.RandomDuck(i);
        duck.id = i;
        duck.attributes = new Duck.Attributes { happiness = 1, hunger = 1, sleepiness = 1, toilet = 1 };
        return duck;
    }).ToList();

    [Fact]
    public void TheFlocksDucksUseTheToiletChopLumberIntoTheBagAndEatFromThePipe()
    {
        FlockRows();
        Prefab("Splinter Particles");
        var collected = Prefab("Collected Item", ("Graphic", new[] { typeof(SpriteRenderer) }), ("Shadow", new Type[0]));
        collected.AddComponent<Rigidbody>();
        var item = collected.AddComponent<CollectedItem>();
        item.graphic = collected.GetComponentInChildren<SpriteRenderer>(true);
        item.shadow = collected.transform.GetChild(1);
        item.items = new[] { new CollectedItem.Item { itemType = ItemGained.ItemType.Wood } };
        // Three glum ducks, one needing the toilet, one hungry and one tired, keen to chat first.
        var ducks = RestedDucks(3);
        // Low happiness makes each duck want to chat first, so meeting the other needs must wait
        // until chatting gives way.
        foreach (var duck in ducks) duck.attributes.happiness = 0.2f;
        ducks[0].attributes.toilet = 0.25f;
        ducks[1].attributes.hunger = 0.25f;
        ducks[2].attributes.sleepiness = 0.2f;
        SaveData.profile.basicSeedCount = 5;
        // The well in the middle, a tent per duck along z 6, the toilet and the food pipe at z -3,
        // and two trees at z -6.
        var flock = LoadFlock(ducks, Saved(Category.ShopsTrainingCenter, 10, 0, 0, 2),
            Saved(Category.Housing, 1, -6, 6, 1, 1), Saved(Category.Housing, 1, 0, 6, 1, 2), Saved(Category.Housing, 1, 6, 6, 1, 3),
            Saved(Category.Misc, 3, -6, -3), Saved(Category.Misc, 5, 6, -3),
            Saved(Category.Resources, 3, 0, -6, objectState: 3), Saved(Category.Resources, 3, 3, -6, objectState: 3));
        // Two frames so the flock has spawned a duck for each saved duck.
        Engine.Frames(2);
        var (needy, hungry) = (flock.duckAIs[0], flock.duckAIs[1]);

        bool usedToilet = false, ate = false;
        // The flags latch, so the toilet visit and the eating count even if they happen in
        // different frames within the minute.
        Assert.True(Engine.RunUntil(() =>
        {
            usedToilet |= needy.state == DuckAI.State.Toilet;
            // Seeding is the state a duck is in while it eats from the pipe.
            ate |= hungry.state == DuckAI.State.Seeding;
            return usedToilet && ate;
        }, 60 * 60));
        Assert.True(Engine.RunUntil(() => flock.duckAIs.Any(ai => ai.state == DuckAI.State.Chopping), 60 * 60));
        // The hatchet clip's hit event, which the engine sends while the chopping animation plays.
        flock.duckAIs.First(ai => ai.state == DuckAI.State.Chopping).GetComponentInChildren<DuckAnimation>().Splinter();
        Engine.Frames(60 * 5);

        // One hit's splinter adds one lumber to the bag.
        Assert.Equal(1, Inventory.GetCount(new MaterialItem(MaterialItem.MaterialType.Lumber)));
        Assert.True(needy.GetDuck().attributes.toilet > 0.5f);
        Assert.True(hungry.GetDuck().attributes.hunger >= 0.35f);
        // Eating from the pipe spends the profile's basic seeds.
        Assert.True(SaveData.profile.basicSeedCount < 5);
    }

    [Fact]
    public void TwoUnhappyDucksNearEachOtherChatAndEachKeepsTheThought()
    {
        WellRow();
        TentRow();
        var ducks = RestedDucks(2);
        foreach (var duck in ducks) duck.attributes.happiness = 0.2f;
        var flock = LoadFlock(ducks, Saved(Category.ShopsTrainingCenter, 10, 0, 0, 2),
            Saved(Category.Housing, 1, -3, 3, 1, 1), Saved(Category.Housing, 1, 3, 3, 1, 2));

        // Up to 30 seconds at 60 frames for both ducks to hold a ChatWithDuck thought.
        Assert.True(Engine.RunUntil(() => ducks.All(d => d.thoughts.thoughts.Any(t => t.type == TalkativeAIDuck.ThoughtType.ChatWithDuck)), 60 * 30));
        // The speaker taught the listener as it talked, which starts their friendship.
        Assert.True(ducks.All(d => d.friendProgressions.Any(f => ducks.Any(other => other != d && other.id == f.duckId))));
    }

    [Fact]
    public void TheSettingsHelperOutlivesFramesWithNoCameraAndThenSetsTheAntiAliasing()
    {
        Engine.Boot(typeof(PopupManager).Assembly, "Title Screen");
        // Three frames pass with no main camera, each logging the helper's exception, and the test
        // goes on.
        Engine.Frames(3); // no camera yet: each frame's step throws and is logged

        // Tagged MainCamera so the helper finds it on the next frames.
        var camera = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        Engine.Frames(2);

        // The helper has added the render pipeline's camera data and set fast approximate
        // anti-aliasing on it.
        Assert.Equal(UnityEngine.Rendering.Universal.AntialiasingMode.FastApproximateAntialiasing, camera.GetComponent<UnityEngine.Rendering.Universal.UniversalAdditionalCameraData>().antialiasing);
    }
}
