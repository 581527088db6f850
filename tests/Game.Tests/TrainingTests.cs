using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BalancingPro;
using Mivoza;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

public class TrainingTests
{
    const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
    readonly Duck duck = new Duck { name = "Trainee" };

    public TrainingTests()
    {
        Engine.Reset(Path.Combine(Path.GetTempPath(), "training-" + Path.GetRandomFileName()));
        SaveData.profile = new SaveData.Profile { mainDuck = duck, flockDucks = new List<Duck> { duck } };
        Inventory.ForceLoad();
        TrainingGame.instance = null;
        BalancingBeginner.failedLevelNumber = -1;
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
        // No prefabs ship here: the few the training frame instantiates by name are built in code.
        var prefabs = (Dictionary<string, GameObject>)typeof(ResourcesCache).GetField("gameObjects", Any).GetValue(null);
        foreach (var name in new[] { "XP gained", "Level gained", "BuoyantCoin" })
        {
            var prefab = Node(null, name);
            prefab.SetActive(false);
            prefab.AddComponent<CanvasGroup>();
            Node(prefab, "Icon").AddComponent<RawImage>();
            Node(prefab, "Text").AddComponent<TextMeshProUGUI>();
            if (name == "BuoyantCoin") prefab.AddComponent<Coin>();
            else prefab.SetActive(true);
            prefabs[name] = prefab;
        }
    }

    static GameObject Node(GameObject parent, string name)
    {
        var go = new GameObject(name, typeof(RectTransform));
        if (parent) go.transform.SetParent(parent.transform, false);
        return go;
    }

    static object Get(object target, string field) => target.GetType().GetField(field, Any).GetValue(target);
    static void Set(object target, string field, object value) => target.GetType().GetField(field, Any).SetValue(target, value);
    static object Call(object target, string method, params object[] args) =>
        target.GetType().GetMethod(method, Any, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(target, args);

    // A training game as its scene holds it: fields set before Awake, then the meter and coin counter UI.
    static T Game<T>(Duck.Skill skill, bool pro, Action<T> setup = null) where T : TrainingGame
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        var game = go.AddComponent<T>();
        game.skill = skill;
        game.pro = pro;
        setup?.Invoke(game);
        go.SetActive(true);
        TrainingGame.instance = game;

        var ui = Node(null, "TrainingUI");
        ui.AddComponent<Canvas>();
        var meter = Node(ui, "Meter");
        meter.AddComponent<CanvasGroup>();
        for (int i = 0; i < 5; i++) Node(meter, "Text").AddComponent<TextMeshProUGUI>();
        for (int i = 0; i < 8; i++) Node(meter, "Image").AddComponent<Image>();
        Node(meter, "Icon").AddComponent<RawImage>();
        game.trainingUI = new TrainingGame.TrainingUI(ui);
        game.trainingUI.Start();
        return game;
    }

    static PrizeChest Chest()
    {
        var chest = Node(null, "Chest").AddComponent<PrizeChest>();
        chest.lid = Node(chest.gameObject, "Lid").transform;
        chest.prizeBubbleContainer = Node(chest.gameObject, "Bubble").transform;
        chest.icon = Node(chest.gameObject, "Icon").AddComponent<RawImage>();
        chest.itemName = Node(chest.gameObject, "Name").AddComponent<TextMeshProUGUI>();
        chest.quantity = Node(chest.gameObject, "Quantity").AddComponent<TextMeshProUGUI>();
        return chest;
    }

    [Fact]
    public void ABeginnerRunPaysItsXpUpToLevel50AndKeepsTheFurthestDistance()
    {
        duck.stats.swimming.xp = duck.stats.GetXp(50) - 1;
        SaveData.profile.swimmingBeginnerBestScore = 3;
        var duckControl = new GameObject("Duck").AddComponent<DuckControl>();
        duckControl.rigidbody = duckControl.gameObject.AddComponent<Rigidbody>();
        var game = Game<SwimmingBeginner>(Duck.Skill.Swimming, false, g =>
        {
            g.difficultyCurve = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
            g.useGameSpeed = true;
            g.followCamZ = new GameObject("Follow").transform;
            g.prizeChest = Chest();
            g.prizeChest.transform.position = Vector3.forward * 1000;
        });
        game.playing = true;

        Engine.Frames(12 * 60);

        // Each five seconds pays a batch; the first one crosses level 50 and is cut to land on it exactly.
        Assert.Equal(50, duck.stats.GetLevel(Duck.Skill.Swimming));
        Assert.Equal(duck.stats.GetXp(50), duck.stats.swimming.xp, 3);
        Assert.InRange(SaveData.profile.swimmingBeginnerBestScore, 11, 13);

        // A shorter run never lowers the best.
        SaveData.profile.swimmingBeginnerBestScore = 500;
        Engine.Frames(60);
        Assert.Equal(500, SaveData.profile.swimmingBeginnerBestScore);
    }

    [Fact]
    public void BalancingProScalesItsXpAndAProGameStopsAtLevel100()
    {
        Engine.Frames(60);
        duck.stats.balancing.level = 60;
        var start = duck.stats.balancing.xp;
        var rider = new GameObject("Rider");
        rider.SetActive(false);
        BalancingProDuck.instance = rider.AddComponent<BalancingProDuck>();
        BalancingProDuck.instance.duckRb = rider.AddComponent<Rigidbody>();
        var game = Game<BalancingProTrainingGame>(Duck.Skill.Balancing, true, g => g.xpRate = 2);
        game.playing = true;

        game.AddScaledXp(3);
        Assert.Equal(start + 6, duck.stats.balancing.xp, 3);

        // Gains closer together than half a second wait and are paid together.
        game.AddScaledXp(1);
        Assert.Equal(start + 6, duck.stats.balancing.xp, 3);
        Engine.Frames(40);
        game.AddScaledXp(1);
        Assert.Equal(start + 10, duck.stats.balancing.xp, 3);

        Engine.Frames(40);
        game.AddScaledXp(10000);
        Assert.Equal(100, duck.stats.GetLevel(Duck.Skill.Balancing));
        Assert.Equal(duck.stats.GetXp(100), duck.stats.balancing.xp, 2);
    }

    [Theory]
    [InlineData(0, false, 0)]
    [InlineData(37, false, 3)]
    [InlineData(80, false, 4)]
    [InlineData(62, true, 1)]
    [InlineData(30, true, 0)]
    [InlineData(100, true, 4)]
    public void GameLevelIsTheTenLevelBandClampedToFiveParts(int level, bool pro, int part)
    {
        duck.stats.running.level = level;
        Assert.Equal(part, Game<TrainingGame>(Duck.Skill.Running, pro).gameLevel);
    }

    [Fact]
    public void PrizeChestDropTablesFillTheFirstShortfallFirst()
    {
        var chest = Chest();
        var beginner = chest.BeginnerDropTable().Roll();
        var pro = chest.ProDropTable().Roll();
        Assert.True(beginner is CurrencyItem { id: 1, stackCount: >= 1 and <= 5 });
        Assert.True(pro is CurrencyItem { id: 1, stackCount: >= 10 and <= 50 });

        Inventory.AddItem(new CurrencyItem(1, 5));
        Assert.All(Enumerable.Range(0, 20), _ => Assert.IsType<Meal>(chest.BeginnerDropTable().Roll()));
        Inventory.AddItem(new Meal(20));
        Assert.True(chest.ProDropTable().Roll() is MaterialItem { id: 2, stackCount: 5 });
        Inventory.AddItem(new MaterialItem(2, 5));
        Assert.IsType<Seed>(chest.BeginnerDropTable().Roll());
        Inventory.AddItem(new Seed(0, 1));
        var kinds = Enumerable.Range(0, 300).Select(_ => chest.ProDropTable().Roll().GetType()).Distinct().ToList();
        foreach (var kind in new[] { typeof(CurrencyItem), typeof(MaterialItem), typeof(Meal), typeof(Seed) })
            Assert.Contains(kind, kinds);
    }

    [Fact]
    public void RunningBeginnerSectionXpScalesWithLengthAndFallsWithDifficulty()
    {
        duck.stats.running.level = 20;
        var gap = duck.stats.GetXPGapAtLevel(Duck.Skill.Running);
        var section = new RunningBeginnerTraining.LevelGenerator.Obstacle { baseXp = 10, extraDifficultyXp = 10 };
        // Length 20 at 10 per level is two levels' worth, 30 s a level, paid double: gap / 30 * 2 * 2.
        Assert.Equal(gap * 20 / 300f, section.GetXp(0, 20), 3);
        Assert.Equal(2 * section.GetXp(0, 20), section.GetXp(0, 40), 3);
        Assert.Equal(section.GetXp(0, 20) / 2, section.GetXp(1, 20), 3);
    }

    [Fact]
    public void RunningProPicksHarderSectionsAsDifficultyRises()
    {
        Texture2D Tex(string name) => new Texture2D(1, 1) { name = name };
        var levels = new RunningPro.Levels
        {
            parts = Enumerable.Range(0, 2).Select(p => new RunningPro.Levels.Part
            {
                easyLevels = new List<Texture2D> { Tex("easy" + p) },
                mediumLevels = new List<Texture2D> { Tex("medium" + p) },
                hardLevels = new List<Texture2D> { Tex("hard" + p) },
            }).ToArray()
        };
        List<string> Picks(int part, float difficulty) => Enumerable.Range(0, 400).Select(_ => levels.GetLevel(part, difficulty).name).ToList();

        Assert.All(Picks(1, 0.05f), n => Assert.StartsWith("easy", n));
        var middle = Picks(0, 0.3f);
        Assert.DoesNotContain(middle, n => n.StartsWith("hard"));
        Assert.Contains("easy0", middle);
        Assert.Contains("medium0", middle);
        var top = Picks(1, 1f);
        Assert.Contains("hard1", top);
        // A part draws on the parts below it too, its own twice as often.
        Assert.Contains("hard0", top);
        Assert.True(top.Count(n => n == "hard1") > top.Count(n => n == "hard0"));
    }

    [Fact]
    public void SwimmingBeginnerSpawnsAGroupOfItsPartAndThinsItByDifficulty()
    {
        duck.stats.swimming.level = 25;
        GameObject Group(string name, int hazards)
        {
            var group = new GameObject(name);
            group.SetActive(false);
            var coins = new GameObject("Coins");
            coins.transform.SetParent(group.transform);
            coins.AddComponent<Coin>();
            var spawner = group.AddComponent<SwimmingBeginnerTraining.CoinSpawner>();
            spawner.coinPositions = new[] { new GameObject("Coin spot").transform };
            spawner.coinPositions[0].SetParent(coins.transform);
            for (int i = 0; i < hazards; i++) new GameObject("Hazard").transform.SetParent(group.transform);
            var vital = new GameObject("Vital").AddComponent<WaterObject>();
            vital.vitalPosition = true;
            vital.transform.SetParent(group.transform);
            return group;
        }
        var game = Game<SwimmingBeginner>(Duck.Skill.Swimming, false, g =>
        {
            g.difficultyCurve = new AnimationCurve(new Keyframe(0, 0.7f, 0, 0), new Keyframe(1, 0.7f, 0, 0));
            g.spawnEnemy = true;
            g.spawnPosition = new GameObject("Spawn").transform;
            g.enemyPrefabs = new[]
            {
                new SwimmingBeginner.EnemyGroup { prefab = Group("Part one", 4), part = 1 },
                new SwimmingBeginner.EnemyGroup { prefab = Group("Part three", 10), part = 3 },
            };
        });
        Set(game, "spawnedEnemyParent", new GameObject("Spawned Enemies"));

        game.SpawnEnemyGroup();
        Engine.Frame();

        var spawned = ((GameObject)Get(game, "spawnedEnemyParent")).transform.GetChild(0);
        Assert.Equal("Part three(Clone)", spawned.name);
        // Of the ten hazards 70% stay; the coin markers are gone, and the vital object always stays.
        var left = spawned.GetComponentsInChildren<Transform>(true).Select(t => t.name).ToList();
        Assert.Equal(7, left.Count(n => n.StartsWith("Hazard")));
        Assert.Contains("Vital", left);
        Assert.DoesNotContain("Coins", left);
    }

    [Fact]
    public void FlyingBeginnerPlaysBeginnerLevelsFirstThenEveryLevelOfAPoolBeforeRepeats()
    {
        var go = new GameObject("Loader");
        go.SetActive(false);
        var loader = go.AddComponent<FlyingBeginner.LevelLoader>();
        List<GameObject> Pool(string name) => Enumerable.Range(0, 3).Select(i => new GameObject(name + i)).ToList();
        loader.beginnerLevels = Pool("beginner");
        loader.easyLevels = Pool("easy");
        loader.mediumLevels = Pool("medium");
        loader.hardLevels = Pool("hard");
        foreach (var list in new[] { "beginnerLevelsCompleted", "easyLevelsCompleted", "mediumLevelsCompleted", "hardLevelsCompleted" })
            Set(loader, list, new List<int>());
        Set(loader, "beginnerLevelsAtStart", 2);
        Set(loader, "levelSelectionDifficultyBias", -3f);
        string Next()
        {
            Call(loader, "ChooseNextLevel");
            return ((GameObject)Get(loader, "currentLevel")).name;
        }

        Assert.StartsWith("beginner", Next());
        Assert.StartsWith("beginner", Next());
        // A low bias clamps to Easy, never back to Beginner; each easy level comes once before any repeats.
        var easy = Enumerable.Range(0, 6).Select(_ => Next()).ToList();
        Assert.Equal(3, easy.Take(3).Distinct().Count());
        Assert.All(easy, n => Assert.StartsWith("easy", n));
        Assert.Equal(FlyingBeginner.LevelLoader.LevelDifficulty.Easy, loader.currentLevelDifficulty);

        Set(loader, "levelSelectionDifficultyBias", 3f);
        Assert.StartsWith("hard", Next());
        Assert.Equal(FlyingBeginner.LevelLoader.LevelDifficulty.Hard, loader.currentLevelDifficulty);
    }

    [Fact]
    public void FlyingProHandsOutDuckLettersInOrderFromPart4On()
    {
        duck.stats.flying.level = 80;
        var game = Game<FlyingPro>(Duck.Skill.Flying, true);
        Assert.Equal(3, game.gameLevel);
        Assert.Equal(TrainingGame.DUCKLetter.D, game.GetLetterToSpawn());
        Assert.Equal(TrainingGame.DUCKLetter.U, game.GetLetterToSpawn());
        game.DespawnLetter(TrainingGame.DUCKLetter.D);
        Assert.Equal(TrainingGame.DUCKLetter.D, game.GetLetterToSpawn());
        Assert.Equal(TrainingGame.DUCKLetter.C, game.GetLetterToSpawn());
        Assert.Equal(TrainingGame.DUCKLetter.K, game.GetLetterToSpawn());
        Assert.Null(game.GetLetterToSpawn());

        duck.stats.flying.level = 79;
        Assert.Null(Game<FlyingPro>(Duck.Skill.Flying, true).GetLetterToSpawn());
    }

    [Fact]
    public void ClimbingBeginnerRollsSegmentsByDifficultySkew()
    {
        var go = new GameObject("Segments");
        go.SetActive(false);
        var loader = go.AddComponent<ClimbingBeginner.SegmentLoader>();
        List<GameObject> Tier(string name) => Enumerable.Range(0, 2).Select(i => new GameObject(name + i)).ToList();
        loader.easySegments = Tier("easy");
        loader.mediumSegments = Tier("medium");
        loader.hardSegments = Tier("hard");
        List<string> Rolls(float skew)
        {
            Set(loader, "difficultySkew", skew);
            return Enumerable.Range(0, 300).Select(_ =>
            {
                Call(loader, "RollForNextSegment");
                return ((GameObject)loader.GetType().GetProperty("currentSegment", Any).GetValue(loader)).name;
            }).ToList();
        }

        var even = Rolls(0);
        foreach (var name in new[] { "easy0", "easy1", "medium0", "medium1", "hard0", "hard1" }) Assert.Contains(name, even);
        Assert.All(Rolls(-3), n => Assert.StartsWith("easy", n));
        Assert.All(Rolls(3), n => Assert.StartsWith("hard", n));
        Assert.DoesNotContain(Rolls(1.5f), n => n.StartsWith("easy"));
    }

    [Fact]
    public void ClimbingProSpawnsEachLayoutOfItsLevelOnceBeforeRepeatingAndArmsSawRowsWithBombs()
    {
        var trainingGo = new GameObject("Climbing");
        trainingGo.SetActive(false);
        var training = trainingGo.AddComponent<ClimbingProTraining>();
        TrainingGame.instance = training;
        var spawner = new GameObject("Spawner").AddComponent<ClimbingPro.ObstacleSpawner>();
        spawner.meshParent = new GameObject("Mesh");
        spawner.prefabs = new[] { "NormalLeft", "NormalMiddle", "NormalRight", "BladeGunLeft", "BombCannonLeft", "SawMiddle", "SawRight" }
            .Select(n => new GameObject(n)).ToList();
        ClimbingPro.ObstacleSpawner.Row Row(ClimbingPro.ObstacleSpawner.TileType left, ClimbingPro.ObstacleSpawner.TileType middle, ClimbingPro.ObstacleSpawner.TileType right) =>
            new() { leftTileType = left, middleTileType = middle, rightTileType = right };
        var normal = ClimbingPro.ObstacleSpawner.TileType.Normal;
        var armed = Row(ClimbingPro.ObstacleSpawner.TileType.BladeGun, ClimbingPro.ObstacleSpawner.TileType.Saw, normal);
        spawner.obstacles = new()
        {
            new() { minLevel = 0, obstacle = new() { Row(normal, normal, normal), armed } },
            new() { minLevel = 0, obstacle = new() { Row(normal, normal, normal), Row(normal, normal, normal) } },
            new() { minLevel = 1, obstacle = new() { Row(normal, normal, ClimbingPro.ObstacleSpawner.TileType.Saw), Row(normal, normal, normal) } },
        };

        Assert.Equal(2, spawner.SpawnObstacle());
        Assert.Equal(2, spawner.SpawnObstacle());
        var groups = spawner.meshParent.transform.GetChildren().Select(g => g.GetChildren().Select(t => t.name).ToList()).ToList();
        Assert.Equal(6, groups[0].Count);
        // Both level-0 layouts, in some order; the level-1 one never; the blade gun beside a saw is a bomb cannon.
        Assert.Single(groups, g => g.Contains("BombCannonLeft(Clone)") && g.Contains("SawMiddle(Clone)"));
        Assert.Single(groups, g => g.All(n => n.StartsWith("Normal")));
        Assert.DoesNotContain(groups, g => g.Contains("SawRight(Clone)"));
        Assert.Equal(ClimbingPro.ObstacleSpawner.TileType.BombCannon, armed.leftTileType);

        Assert.True(ClimbingPro.ObstacleSpawner.EnumMatches(ClimbingPro.ObstacleSpawner.TileType.SpiderPath_Left,
            new[] { ClimbingPro.ObstacleSpawner.ExtraTileData.Spider, ClimbingPro.ObstacleSpawner.ExtraTileData.SpiderPath }, out var found));
        Assert.Equal(ClimbingPro.ObstacleSpawner.ExtraTileData.SpiderPath, found);
        Assert.False(ClimbingPro.ObstacleSpawner.EnumMatches(ClimbingPro.ObstacleSpawner.TileType.Saw,
            new[] { ClimbingPro.ObstacleSpawner.ExtraTileData.Moving }, out found));
        Assert.Equal(ClimbingPro.ObstacleSpawner.ExtraTileData.None, found);
    }

    [Fact]
    public void JumpingBeginnerChangesRopeSpeedOnItsJumpScheduleAndNeverToTheSameSpeed()
    {
        Assert.Equal(new Vector3(1, 2, -3), JumpingBeginnerLevel.GetMidpoint(new Vector3(0, 4, -2), new Vector3(2, 0, -4)));

        var game = Game<JumpingBeginner>(Duck.Skill.Jumping, false);
        var go = new GameObject("Level 1");
        go.SetActive(false);
        var level = go.AddComponent<JumpingBeginnerLevel1>();
        var jumpsBetweenChanges = new List<int>();
        int jumps = 0;
        float speed = 1;
        for (int i = 0; i < 60; i++)
        {
            game.playing = true;
            Call(level, "ChangeSpeed");
            jumps++;
            var now = (float)Get(level, "speedMultiplier");
            if (now == speed) continue;
            Assert.Contains(now, new[] { 1f, 1.33f, 0.75f });
            jumpsBetweenChanges.Add(jumps);
            jumps = 0;
            speed = now;
        }
        // Five jumps to the first change, then every four for the first four changes, every three until the tenth.
        Assert.Equal(new[] { 5, 4, 4, 4, 3, 3, 3, 3, 3, 3, 2 }, jumpsBetweenChanges.Take(11));
    }

    [Fact]
    public void JumpingProChainsFlumesIntoGroupsWithAJumpGapBetweenThem()
    {
        var game = Game<JumpingProTrainingGame>(Duck.Skill.Jumping, true);
        GameObject Piece(string name, bool canStart, Vector3 end)
        {
            var piece = new GameObject(name);
            var flume = piece.AddComponent<Flume>();
            flume.canStartGroup = canStart;
            flume.endJointLocal = end;
            flume.coinGroups = new List<GameObject>();
            piece.SetActive(false);
            return piece;
        }
        var go = new GameObject("Flumes");
        go.SetActive(false);
        var loader = go.AddComponent<FlumeLoader>();
        loader.regularFlumes = new List<GameObject> { Piece("Start", true, new Vector3(0, -2, 10)), Piece("Bend", false, new Vector3(1, -2, 8)) };
        loader.largeFlumes = new List<GameObject> { Piece("Large", true, new Vector3(0, -4, 20)) };
        loader.prizeChest = Chest();
        go.SetActive(true);

        Call(loader, "Start");

        var groups = Object.FindObjectsOfType<FlumeGroup>().Where(g => g.GetFlumes().Count > 0 && g.name.StartsWith("Flume Group"))
            .OrderBy(g => g.GetFlumes()[0].startJoint.z).ToList();
        Assert.Equal(3, groups.Count);
        foreach (var group in groups)
        {
            var flumes = group.GetFlumes();
            Assert.InRange(flumes.Count, 3, 6);
            Assert.True(flumes[0].canStartGroup);
            // Part 1 only uses the regular pieces.
            Assert.All(flumes, f => Assert.DoesNotContain("Large", f.name));
            // Each piece starts where the last one ends, before the section is turned a few degrees.
            for (int i = 1; i < flumes.Count; i++)
                Assert.True((flumes[i].transform.localPosition + flumes[i].startJointLocal - flumes[i - 1].transform.localPosition - flumes[i - 1].endJointLocal).magnitude < 1e-3f);
        }
        var gap = groups[1].GetFlumes()[0].startJoint - groups[0].GetEndJoint();
        Assert.Equal(20, gap.z, 3);
        Assert.Equal(-20 * Mathf.Tan(30 * Mathf.Deg2Rad), gap.y, 3);
    }

    [Fact]
    public void BalancingBeginnerPicksUnplayedLevelsOfThePartAndLoadsThemByPath()
    {
        Assert.Equal("Levels/Stage 2/Level 2.3.asset", BalancingLevelHandler.GenerationFilePath("Levels/", 2, 3, true));
        Assert.Equal("Levels/Stage 2/Level 2.3", BalancingLevelHandler.GenerationFilePath("Levels/", 2, 3, false));

        var go = new GameObject("Balancing");
        go.SetActive(false);
        var game = go.AddComponent<BalancingBeginner>();
        game.gameLevel = 1;
        game.levelCount = 3;
        SaveData.profile.balancingLevelsCompleted = new List<int> { 101, 201, 203 };
        Assert.Equal(new List<int> { 2 }, Call(game, "GetPotentialLevelNumber", false));
        Assert.Equal(2, Call(game, "GetLevelLoadNumber"));
        // Until a pass clears it, a retry reloads the same level.
        SaveData.profile.balancingLevelsCompleted.Add(202);
        Assert.Equal(2, Call(game, "GetLevelLoadNumber"));

        // All played: the part's ids are cleared from the saved list and the cycle starts again.
        BalancingBeginner.failedLevelNumber = -1;
        Assert.Equal(1, Call(game, "GetLevelLoadNumber"));
        Assert.Equal(new List<int> { 101 }, SaveData.profile.balancingLevelsCompleted);

        var level = Resources.Load<BalancingLevelScriptable>(BalancingLevelHandler.GenerationFilePath(game.levelObjectPath, 1, 1, false));
        Assert.NotNull(level);
        Assert.Empty(level.levelObjects);
    }
}
