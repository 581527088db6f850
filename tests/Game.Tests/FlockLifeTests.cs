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
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
    // Prefabs sit under an inactive holder, so they wake only as the copies the game instantiates.
    readonly GameObject shelf;
    readonly List<FlockObjectScriptable> catalogue = new List<FlockObjectScriptable>();

    public FlockLifeTests()
    {
        Engine.Reset(Path.Combine(Path.GetTempPath(), "flocklife-" + Path.GetRandomFileName()));
        SaveData.profile = new SaveData.Profile();
        Inventory.ForceLoad();
        Tutorial.showTutorial = false;
        shelf = new GameObject("Prefabs");
        shelf.SetActive(false);
    }

    static void Set(object target, string field, object value) => target.GetType().GetField(field, Any).SetValue(target, value);

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    // A catalogue row and its one-tile prefab, worked from the tile in front of it.
    T Row<T>(Category category, int id, int levels = 1, Action<T> setup = null) where T : FlockObject
    {
        var data = ScriptableObject.CreateInstance<FlockObjectScriptable>();
        (data.menuCategory, data.id) = (category, id);
        var flockObject = Child(shelf, typeof(T).Name).AddComponent<T>();
        flockObject.mainGraphic = Child(flockObject.gameObject, "Graphic");
        (flockObject.linkedFlockData, flockObject.id, flockObject.size, flockObject.workPositions) = (data, id, new Vector2Int(1, 1), new[] { new Vector2Int(0, -1) });
        setup?.Invoke(flockObject);
        data.itemLevels = Enumerable.Range(0, levels).Select(_ => new ItemLevel { wellLevelUnlock = 1, flockObjectPrefab = flockObject.gameObject, objectPrice = new ObjectPrice(), itemPrices = new ItemPrice[0] }).ToArray();
        catalogue.Add(data);
        return flockObject;
    }

    static UtilityItem Urge(FlockNeed need, int max = 1) =>
        new UtilityItem { need = need, maxValue = max, curve = new AnimationCurve(new Keyframe(0, 1, -1, -1), new Keyframe(1, 0, -1, -1)) };

    static UtilityBlock Block(float influence, params UtilityItem[] items)
    {
        var block = ScriptableObject.CreateInstance<UtilityBlock>();
        block.blockInfluence = influence;
        block.utilityItems = items.ToList();
        return block;
    }

    // The flock's duck prefab: a talkative duck with its body, avatar, speech and held items.
    TalkativeAIDuck DuckPrefab()
    {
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
        var clip = new AnimationClip { name = "ExpressionHappy" };
        avatarObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { clip } };
        var talking = avatarObject.AddComponent<DuckTalking>();
        talking.headRenderer = avatarObject.AddComponent<SkinnedMeshRenderer>();
        talking.neutralMouthSprites = talking.sadMouthSprites = talking.happyMouthSprites = new[] { new Texture2D(1, 1) };
        go.AddComponent<AIPathfinder>();
        go.AddComponent<NeedsManager>();
        go.AddComponent<DuckAIAnimationControl>();
        go.AddComponent<DuckAIMovementControl>();
        var speech = go.AddComponent<DuckAISpeech>();
        Set(speech, "thoughtLocation", Child(go, "Thought").transform);
        Set(speech, "speakLocation", Child(go, "Speak").transform);
        Set(speech, "thoughts", Enum.GetValues(typeof(TalkativeAIDuck.ThoughtType)).Cast<object>().Select(_ => Sprite.Create(null, default, default)).ToArray());
        var ai = go.AddComponent<TalkativeAIDuck>();
        talking.talkativeAIDuck = ai;
        var personality = ScriptableObject.CreateInstance<UtilityPersonality>();
        personality.currentTaskMultiplier = 1.2f;
        personality.distanceUtility = Block(0, Urge(FlockNeed.Other));
        personality.coreUtility = Block(1, Urge(FlockNeed.Toilet), Urge(FlockNeed.Hunger), Urge(FlockNeed.Sleep), Urge(FlockNeed.Happiness));
        personality.resourceUtility = Block(1, Urge(FlockNeed.Lumber, 10));
        personality.trainingUtility = Block(1, Urge(FlockNeed.Other));
        personality.constructionUtility = Block(1);
        ai.decisionMaking = new DecisionMaking { utilityPersonality = personality };
        ai.sleepingCollider = Child(go, "Sleeping Collider");
        ai.capsuleCollider = body;
        ai.shadow = Child(go, "Shadow");
        ai.sleepingParticleSystem = go.AddComponent<ParticleSystem>();
        ai.seedTransform = go.transform;
        foreach (var item in new[] { "water", "rake", "gloves", "plunger" })
            foreach (var side in new[] { "Front", "Back", "FrontFront", "BackBack" })
                Set(ai, item + "Object" + side, Child(go, item + side));
        ai.leftItemSprite = Child(go, "Left").AddComponent<SpriteRenderer>();
        ai.rightItemSprite = Child(go, "Right").AddComponent<SpriteRenderer>();
        return ai;
    }

    static FlockObjectSerialized Saved(Category category, int id, int x, int z, int level = 1, int housingDuckID = -1) =>
        new FlockObjectSerialized { category = category, id = id, position = new Vector3Int(x, 0, z), level = level, housingDuckID = housingDuckID, buildingSiteDuckID = -1 };

    // The flock scene as it holds its managers: the grid, construction and flock managers on one
    // object, the camera, clock, HUD and canvas, then the saved flock loaded by their Starts.
    TheFlockManager LoadFlock(List<Duck> ducks, params FlockObjectSerialized[] saved)
    {
        SaveData.profile.flockDucks = ducks;
        SaveData.profile.mainDuck = ducks[0];
        SaveData.profile.theFlock.serialisedFlockObjects = saved.ToList();
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        FlockTests.MakeTimeManager(50);
        var idle = new GameObject("Idle");
        idle.SetActive(false);
        FlockCamera.instance = idle.AddComponent<FlockCamera>();
        Set(FlockCamera.instance, "cameraBounds", new List<FlockCamera.CameraBounds> { new() { bounds = new Bounds(Vector3.zero, Vector3.one * 40) } });
        var canvas = new GameObject("Canvas").AddComponent<Canvas>();

        var ground = new GameObject("Ground");
        ground.AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
        var area = new GameObject("Placeable Area");
        area.AddComponent<BoxCollider>().size = new Vector3(20, 1, 20);
        var scene = new GameObject("The Flock Manager");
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
        flock.duckAIPrefab = DuckPrefab().gameObject;
        flock.allFlockObjectsScriptables = ScriptableObject.CreateInstance<AllFlockObjectsScriptable>();
        flock.allFlockObjectsScriptables.flockObjectScriptables = catalogue.ToArray();
        flock.duckAIs = new List<DuckAI>();
        scene.SetActive(true);
        return flock;
    }

    Well WellRow() => Row<Well>(Category.ShopsTrainingCenter, 10, 3, w =>
    {
        w.upgradeAnimator = w.gameObject.AddComponent<Animator>();
        w.mesh = w.mainGraphic;
        w.gameObject.AddComponent<DrawHighlight>();
    });

    HouseFlockObject TentRow() => Row<HouseFlockObject>(Category.Housing, 1, 1, h =>
    {
        h.sleepy = h.gameObject.AddComponent<ParticleSystem>();
        h.iconRenderer = Child(h.gameObject, "Icon").AddComponent<MeshRenderer>();
        h.menuPoint = h.transform;
        h.houseHighlight = Child(h.gameObject, "Highlight");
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

        Engine.Frames(5);

        var buildings = ConstructionManager.instance.spawnedFlockObjects.SelectMany(b => b.GetOccupiedTiles()).ToList();
        Assert.Equal(new[] { 1, 2 }, flock.duckAIs.Select(ai => ai.GetDuck().id));
        foreach (var ai in flock.duckAIs)
        {
            var at = new Vector2Int(Mathf.RoundToInt(ai.transform.position.x), Mathf.RoundToInt(ai.transform.position.z));
            Assert.Contains(buildings, tile => Mathf.Abs(tile.x - at.x) + Mathf.Abs(tile.y - at.y) == 1);
        }
    }

    // A prefab the code instantiates by name: its parts are built under the shelf and it is registered
    // where ResourcesCache and the engine's Resources look it up.
    GameObject Prefab(string name, params (string child, Type[] components)[] parts)
    {
        var prefab = Child(shelf, name);
        foreach (var (child, components) in parts)
        {
            var go = Child(prefab, child);
            foreach (var type in components) go.AddComponent(type);
        }
        ((Dictionary<string, GameObject>)typeof(Mivoza.ResourcesCache).GetField("gameObjects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[name] = prefab;
        ((Dictionary<(string, Type), UnityEngine.Object>)typeof(Resources).GetField("cache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[(name, typeof(GameObject))] = prefab;
        return prefab;
    }

    static (string, Type[])[] Many(int count, string name, params Type[] components) => Enumerable.Repeat((name, components), count).ToArray();

    [Fact]
    public void TheTrainingOutroCountsTheLevelUpToTheDucksLevelAfterARunWithNoLevelUp()
    {
        Engine.Boot(typeof(PopupManager).Assembly, "Swimming Beginner");
        var duck = new Duck { name = "Trainee" };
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
        var helper = Prefab("Avatar Image Helper", ("Avatar", new[] { typeof(Avatar), typeof(DuckAnimation) }), ("Camera", new[] { typeof(Camera) }));
        var avatar = helper.GetComponentInChildren<Avatar>(true);
        avatar.front = avatar.back = avatar.forwards = avatar.backwards = new Avatar.RendererGroup();
        avatar.waterSettings = new Avatar.WaterSettings();
        var game = FlockTests.Make<TrainingGame>(g => g.skill = Duck.Skill.Swimming);

        Engine.Frames(2);
        PopupManager.instance.window.GetComponentsInChildren<ButtonMivoza>()[0].onClick.Invoke(); // start
        Engine.Frames(60);
        duck.stats.swimming.xp += (duck.stats.GetXp(81) - level80) / 2; // half a level earned on the run
        game.GameOver();
        Engine.Frames(60 * 5);

        var shown = PopupManager.instance.window.GetComponentsInChildren<TextMeshProUGUI>();
        Assert.Equal("80", shown[9].text);
    }
}
