using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mivoza;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Xunit;
using Object = UnityEngine.Object;

// One run a training game through the game's own behaviours as its scene holds them: the intro started with the
// Select key, input through the host's keys, the run ended through the game's own handler; then the rules a run leaves out.
public class TrainingTests : IDisposable
{
    readonly Duck duck = new Duck { name = "Trainee" };
    readonly string data = Path.Combine(Path.GetTempPath(), "training-" + Path.GetRandomFileName());

    // Prefabs wait on an inactive shelf: they don't wake there, and their copies do. The scene's canvas holds the bubbles.
    static GameObject shelf, canvas;
    static Camera camera;

    public TrainingTests()
    {
        Engine.Reset(data);
        Dispose();
        shelf = new GameObject("Prefabs");
        shelf.SetActive(false);
        canvas = Node(null, "Canvas", typeof(Canvas));
    }

    // A run starts, and leaves, with no transition under way: one cut short would load its scene in the next test's, and
    // Flying Beginner's cannon lengthens every later transition of the session.
    public void Dispose() => (Transition.transitioning, Transition.OnTransitionMidpoint, Transition.OnTransitionFinish, Transition.midpointDuration) = (false, null, null, 0);

    static GameObject Shelved(GameObject prefab)
    {
        prefab.transform.SetParent(shelf.transform, false);
        return prefab;
    }

    static GameObject With<T>(GameObject go) where T : Component
    {
        go.AddComponent<T>();
        return go;
    }

    static GameObject Node(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.AddComponent<RectTransform>();
        if (parent) go.transform.SetParent(parent.transform, false);
        foreach (var c in components) go.AddComponent(c);
        return go;
    }

    static T Child<T>(GameObject parent, string name = null) where T : Component => Node(parent, name ?? typeof(T).Name, typeof(T)).GetComponent<T>();

    // A behaviour on an object that wakes once its serialized fields are set, as a scene holds it.
    static T Make<T>(Action<T> setup = null, GameObject go = null) where T : Component => FlockTests.Make(setup, go);

    static void Prefab(string name, GameObject prefab) => MenusTests.Prefab(name, Shelved(prefab));

    // The training scene's frame: the player's start, the day clock, the camera, and the prefabs the frame loads by name.
    void Scene(string name)
    {
        Engine.Boot(typeof(TrainingGame).Assembly, name);
        SaveData.profile = new SaveData.Profile { mainDuck = duck, flockDucks = new List<Duck> { duck } };
        Inventory.ForceLoad();
        FlockTests.MakeTimeManager(9);
        camera = new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();

        var ui = Node(null, "TrainingUI", typeof(Canvas));
        var meter = Node(ui, "Meter", typeof(CanvasGroup));
        for (int i = 0; i < 5; i++) Child<TextMeshProUGUI>(meter);
        for (int i = 0; i < 8; i++) Child<Image>(meter);
        Child<RawImage>(meter);
        Prefab("TrainingUI", ui);
        foreach (var gained in new[] { "XP gained", "Level gained" })
        {
            var prefab = Node(null, gained, typeof(CanvasGroup));
            Child<RawImage>(prefab);
            Child<TextMeshProUGUI>(prefab);
            Prefab(gained, prefab);
        }
        // The intro: title shadow, title, part, controls and description texts, two icons, the rope, the preview, Start and Exit.
        var intro = Node(null, "TrainingGameIntro", typeof(RopeAnimationUI));
        for (int i = 0; i < 5; i++) Child<TextMeshProUGUI>(intro);
        for (int i = 0; i < 2; i++) Child<RawImage>(intro);
        Child<VideoPlayer>(intro);
        for (int i = 0; i < 2; i++) Child<ButtonMivoza>(intro);
        Prefab("TrainingGameIntro", intro);
    }

    // The scene with the trainee at the given level of the game's skill; the skill's xp before the run.
    float Trainee(string scene, Duck.Skill skill, int level)
    {
        Scene(scene);
        duck.stats.GetStat(skill).level = level;
        return duck.stats.GetXp(skill);
    }

    // A prize chest's bubble on the scene's canvas.
    static TrainingGame.PrizeChestUI ChestUI()
    {
        var bubble = Node(canvas, "Bubble", typeof(CanvasGroup));
        return new TrainingGame.PrizeChestUI
        {
            prizeBubbleContainer = bubble.transform, icon = Child<RawImage>(Node(bubble, "Panel")),
            itemName = Child<TextMeshProUGUI>(bubble), quantity = Child<TextMeshProUGUI>(bubble)
        };
    }

    static PrizeChest Chest() => Chest<PrizeChest>();

    static T Chest<T>() where T : PrizeChest => Make<T>(chest =>
    {
        chest.lid = Node(chest.gameObject, "Lid").transform;
        var ui = ChestUI();
        (chest.prizeBubbleContainer, chest.icon, chest.itemName, chest.quantity) = (ui.prizeBubbleContainer, ui.icon, ui.itemName, ui.quantity);
    });

    static InGameTrainer Trainer(Duck.Skill skill) => Make<InGameTrainer>(t =>
    {
        t.skill = skill;
        t.head = t.transform;
        Node(t.gameObject, "Body");
        Node(t.gameObject, "Graphic");
        t.animator = t.gameObject.AddComponent<Animator>();
        t.bubbleContainer = Node(canvas, "Bubble", typeof(CanvasGroup)).GetComponent<RectTransform>();
        t.bubbleText = Child<TextMeshProUGUI>(t.bubbleContainer.gameObject);
    });

    static Avatar DuckAvatar(GameObject parent)
    {
        var go = Node(parent, "Avatar", typeof(Animator));
        go.SetActive(false);
        var a = go.AddComponent<Avatar>();
        a.isMainDuck = true;
        Avatar.RendererGroup Group(string name)
        {
            var c = Node(go, name);
            return new Avatar.RendererGroup { container = c, torso = Child<MeshRenderer>(c), head = Child<MeshRenderer>(c), wingFront = Child<MeshRenderer>(c), wingBack = Child<MeshRenderer>(c), footFront = Child<MeshRenderer>(c), footBack = Child<MeshRenderer>(c) };
        }
        (a.front, a.back, a.forwards, a.backwards, a.frontSilhouette, a.backSilhouette, a.waterSettings) = (Group("Front"), Group("Back"), Group("Forwards"), Group("Backwards"), new(), new(), new());
        go.AddComponent<DuckAnimation>();
        go.SetActive(true);
        return a;
    }

    // The game's own object, set up as its scene holds it, then the parts that wake after it; the intro shows, and the
    // Select key starts play.
    static T Play<T>(Action<T> setup, Action after = null) where T : TrainingGame
    {
        PopupManager.instance.enabled = true;
        var game = Make(setup);
        after?.Invoke();
        Engine.Frames(3);
        var intro = PopupManager.instance.window.GetComponentsInChildren<TextMeshProUGUI>();
        Assert.Equal("PART " + (game.gameLevel + 1), intro[2].text);
        Assert.Contains("<sprite=", intro[3].text);   // the part's controls, keys shown as icons
        Assert.False(game.playing);
        Keyboard.Press(KeyCode.Return);
        Engine.Frame();
        Assert.True(game.playing);
        PopupManager.instance.enabled = false;   // the outro waits in the queue, where the test reads it
        return game;
    }

    // A key held down for some frames.
    static void Hold(KeyCode key, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            Keyboard.Press(key);
            Engine.Frame();
        }
    }

    static void Ended(TrainingGame game, int frames = 300)
    {
        Assert.True(Engine.RunUntil(() => PopupManager.QueueContains<TrainingGameOutro>(), frames));
        Assert.False(game.playing);
    }

    // An engine contact message, sent to the game's own handler as the physics engine would.
    static void Contact(MonoBehaviour target, string message, object other) =>
        target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(target, new[] { other });

    static Collision Hit(GameObject by) => new Collision { gameObject = by, contacts = new[] { new ContactPoint() } };

    static GameObject Coin()
    {
        var coin = new GameObject("Coin");
        coin.AddComponent<Coin>();
        new GameObject("Spinner").transform.SetParent(coin.transform);
        coin.GetComponent<Coin>().collectFx = Shelved(new GameObject("Sparkle"));
        return coin;
    }

    // A course section: its curve, 100 long, says where the next one starts.
    static GameObject Section(string name)
    {
        var section = new GameObject(name);
        Line(section, Vector3.zero, Vector3.right * 100);
        return Shelved(section);
    }

    static AnimationCurve Flat(float value) => new AnimationCurve(new Keyframe(0, value, 0, 0), new Keyframe(1, value, 0, 0));

    static Curve Line(GameObject parent, Vector3 from, Vector3 to)
    {
        var curve = Child<Curve>(parent);
        curve.curveContainer = new Curve.CurveContainer { bezierCurves = new List<BezierCurve> { new BezierCurve(from, to, (from + to) / 2) } };
        return curve;
    }

    [Fact]
    public void RunningBeginnerPaysEachSectionPassedAndKeepsTheLengthRunWhenARollerKnocksTheDuckOff()
    {
        var start = Trainee("Running Beginner", Duck.Skill.Running, 20);
        var gap = duck.stats.GetXPGapAtLevel(Duck.Skill.Running);
        Prefab("Coin", Coin());
        Trainer(Duck.Skill.Running);
        // A section of spinning platforms, built from its own segment: the platform with four blocks, and the side exits.
        var section = new GameObject("Rotating");
        var segment = Node(section, "Segment");
        var platform = Node(segment, "Platform");
        for (int i = 0; i < 4; i++) Node(platform, "Block");
        Node(segment, "Left");
        Node(segment, "Right");
        section.AddComponent<RotatingObsctacle>().segment = segment;
        // A run of trampolines: the generator plays every kind once before any repeats, so a course holds two kinds at least.
        var trampolines = new GameObject("Trampolines");
        trampolines.AddComponent<RunningBeginnerTraining.TrampolineObsctacle>().segmentPrefab = Shelved(With<BasicMove>(new GameObject("Trampoline")));
        var connector = new GameObject("Connector");
        Child<TextMeshPro>(connector);
        Make<RunningBeginnerTraining.LevelGenerator>(g =>
        {
            g.obstacles = new[] { (RunningBeginnerTraining.LevelGenerator.ObstacleType.Rotating, section), (RunningBeginnerTraining.LevelGenerator.ObstacleType.Trampoline, trampolines) }
                .Select(o => new RunningBeginnerTraining.LevelGenerator.Obstacle { obstacleType = o.Item1, prefab = Shelved(o.Item2), baseXp = 10, extraDifficultyXp = 10 }).ToArray();
            g.connectorPrefab = Shelved(connector);
        });
        var runner = new GameObject("Duck");
        var body = Node(runner, "Body", typeof(Rigidbody), typeof(CapsuleCollider));
        body.tag = "Player";
        var control = Make<RunningBeginnerTraining.DuckControl>(d => (d.rigidbody, d.avatar) = (body.GetComponent<Rigidbody>(), DuckAvatar(runner)), runner);
        var fish = new GameObject("Fish");
        Child<Animator>(fish);
        var game = Play<RunningBeginner>(g =>
        {
            g.skill = Duck.Skill.Running;
            g.water = new GameObject("Water").transform;
            g.duckRigidbody = body.GetComponent<Rigidbody>();
            g.prizeChest = Chest();
            g.fishPrefabs = new[] { Shelved(fish) };
        });

        // Up held, the duck runs (standing still on the stand-in's groundless course, it would fall in); the intro closes.
        Hold(KeyCode.UpArrow, 40);
        Assert.True(body.GetComponent<Rigidbody>().velocity.z > 0);
        // The engine's physics carries the duck across the first section, past its checkpoint.
        body.transform.position = Vector3.forward * (control.xpCheckpoints[0].distance + 1);
        Hold(KeyCode.UpArrow, 2);
        var length = SaveData.profile.runningBeginnerBestScore;
        Assert.Contains(length, new[] { 8, 16, 14, 19 });
        // Two levels' worth each 30 s of a section (and its connector) run at 10 + 10 x difficulty levels a second.
        float Pay(float run) => 2 * gap * (run + 7) / (10 + 10 * 0.08f) / 60;
        Assert.InRange(duck.stats.running.xp - start, Pay(length - 0.5f), Pay(length + 0.5f));

        Contact(Make<RollerTriggerSender>(), "OnTriggerEnter", body.GetComponent<CapsuleCollider>());
        Ended(game);
        Assert.True(control.dead);
    }

    [Fact]
    public void RunningBlockEndsTheRunWhenTheDuckFallsIntoItsKillZoneAfterDebris()
    {
        Trainee("Running Beginner", Duck.Skill.Running, 20);
        // The older course's duck, and a block of track with its kill zone below it.
        var runner = new GameObject("Duck");
        var body = Node(runner, "Body", typeof(Rigidbody), typeof(CapsuleCollider));
        body.tag = "Player";
        DuckAvatar(runner);
        var graphic = Node(runner, "Graphic");
        Node(graphic, "Pivot");
        Make<DuckMovementRunningBeginner>(d => (d.rigidbody, d.running, d.swimming, d.graphic, d.frontGraphic, d.backGraphic) =
            (body.GetComponent<Rigidbody>(), new() { velocityCurve = Flat(1) }, new(), graphic.transform, Node(graphic, "Front"), Node(graphic, "Back")), runner);
        var block = Make<RunningBlock>(b => b.killZone = Node(b.gameObject, "Kill zone", typeof(Rigidbody), typeof(BoxCollider)));
        var game = Play<TrainingGame>(g => g.skill = Duck.Skill.Running);

        // A piece of debris lands in the kill zone first; the duck falls in after it.
        var zone = block.killZone.GetComponent<CollisionHelper.CollisionEnterDetector>();
        Contact(zone, "OnCollisionEnter", Hit(new GameObject("Debris")));
        Contact(zone, "OnCollisionEnter", Hit(body));
        Ended(game);
    }

    [Fact]
    public void RunningProPaysAsSectionsLoadAndKeepsTheDistanceWhenTheDuckFallsDownAHole()
    {
        var start = Trainee("Running Pro", Duck.Skill.Running, 50);
        // A section is a picture, a row of twelve panels a pixel row: forty rows of floor, then a ring of holes.
        Texture2D Section(string name, int floorRows, bool holes)
        {
            var texture = new Texture2D(12, floorRows + (holes ? 1 : 0)) { name = name };
            texture.SetPixels(Enumerable.Range(0, texture.width * texture.height).Select(i => i < 12 * floorRows ? Color.white : Color.black).ToArray());
            return texture;
        }
        GameObject Panel(string name)
        {
            var panel = new GameObject(name);
            Child<MeshRenderer>(Node(panel, "Pivot"));
            return Shelved(panel);
        }
        var track = new GameObject("Track");
        var curve = Line(track, Vector3.zero, Vector3.right * 1000);
        Shelved(track);
        var rig = new GameObject("Camera rig");
        camera.transform.SetParent(rig.transform);
        var runner = new GameObject("Duck");
        Child<UnityEngine.Rendering.Universal.DecalProjector>(runner);
        var avatar = DuckAvatar(runner);
        var section = Section("Holes ahead", 40, true);
        var game = Play<RunningPro>(g =>
        {
            g.skill = Duck.Skill.Running;
            g.pro = true;
            runner.transform.SetParent(g.transform);
            runner.transform.localPosition = Vector3.down;
            g.levels = new RunningPro.Levels { parts = new[] { new RunningPro.Levels.Part { easyLevels = new() { section }, mediumLevels = new() { section }, hardLevels = new() { section } } } };
            g.levelObjects = new[] { new RunningPro.LevelObject { panelType = RunningPro.PanelType.Floor, colour = Color.white }, new RunningPro.LevelObject { panelType = RunningPro.PanelType.Hole, colour = Color.black } };
            (g.chestLevel, g.curves, g.floorPanelPrefabs, g.panelColours) = (Section("Chest", 20, false), new[] { curve }, new[] { Panel("Floor"), Panel("Floor") }, new[] { Color.white });
            (g.duckAnimation, g.duckTransform, g.levelContainer, g.smokeParticles, g.speedLines) = (avatar.duckAnimation, runner.transform, new GameObject("Panels").transform, Child<ParticleSystem>(g.gameObject), Child<ParticleSystem>(g.gameObject));
            (g.segmentsCircumference, g.segmentLength, g.tubeRadius, g.prizeChestUI) = (12, 1, 1, ChestUI());
        });

        Hold(KeyCode.RightArrow, 40);   // while the intro closes
        Assert.NotEqual(0, rig.transform.localEulerAngles.x);   // the view turns round the tube
        // The duck runs on by itself, from three units in, to the ring of holes sixty rows on: it falls in.
        Ended(game, 600);
        var distance = SaveData.profile.runningProBestScore;
        Assert.InRange(distance, 56, 58);
        // Owed xp builds at 0.08 a unit run and is paid as each section loads: all but what built since the last load, a
        // section (41 rows) at most.
        Assert.InRange(duck.stats.running.xp - start, 0.08f * (distance - 41), 0.08f * distance);
    }

    [Fact]
    public void SwimmingBeginnerPaysForTheTimeSwumAndKeepsTheDistanceWhenAHazardHits()
    {
        var start = Trainee("Swimming Beginner", Duck.Skill.Swimming, 12);
        SaveData.profile.swimmingBeginnerBestScore = 3;
        var gap = duck.stats.GetXPGapAtLevel(Duck.Skill.Swimming);
        Trainer(Duck.Skill.Swimming);
        var swimmer = new GameObject("Duck");
        swimmer.SetActive(false);
        var body = Node(swimmer, "Body", typeof(Rigidbody), typeof(CapsuleCollider));
        body.tag = "Player";
        DuckAvatar(swimmer);
        var control = Make<SwimmingBeginnerTraining.DuckControl>(d =>
        {
            d.depthDisc = Child<Shapes.Disc>(d.gameObject);
            d.mouth = Node(d.gameObject, "Mouth");
        }, swimmer);
        // A hazard group for the duck's part: its first child holds the coin spots, which the game removes.
        var group = new GameObject("Group");
        group.AddComponent<SwimmingBeginnerTraining.CoinSpawner>().coinPositions = new[] { Node(Node(group, "Coins"), "Spot").transform };
        Prefab("BuoyantCoin", new GameObject("BuoyantCoin"));
        var spike = Node(group, "Spike", typeof(Rigidbody), typeof(SpikeBall));
        spike.transform.position = Vector3.forward * 60;
        spike.GetComponent<SpikeBall>().vitalPosition = true;
        Child<ParticleSystem>(spike);
        Child<MeshRenderer>(spike);
        Shelved(group);
        var game = Play<SwimmingBeginner>(g =>
        {
            g.skill = Duck.Skill.Swimming;
            g.difficultyCurve = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
            g.useGameSpeed = true;
            g.spawnEnemy = true;
            g.spawnPosition = new GameObject("Spawn").transform;
            g.enemyPrefabs = new[] { new SwimmingBeginner.EnemyGroup { prefab = group, part = 2 } };
            g.followCamZ = new GameObject("Follow").transform;
            g.redCircle = Child<Image>(canvas);
            g.prizeChest = Chest();
            g.prizeChest.transform.position = Vector3.forward * 1000;
        });

        Engine.Frames(12 * 60);
        Keyboard.Press(KeyCode.LeftArrow);
        Engine.Frames(3);
        Assert.True(body.GetComponent<Rigidbody>().velocity.x < 0);
        var spawned = Object.FindObjectsOfType<SpikeBall>().Single();
        spawned.OnCollisionEnter(Hit(body));
        Ended(game);

        // A level's gap every 30 s at the lowest difficulty's half rate, for the 12.1 s swum since play began: paid in
        // five-second batches and the rest when the hazard hit.
        Assert.InRange(duck.stats.swimming.xp - start, gap * 12 / 60, gap * 12.2f / 60);
        Assert.InRange(SaveData.profile.swimmingBeginnerBestScore, 12, 13);   // the river runs a unit a second, on into the fall
    }

    [Fact]
    public void SwimmingProPaysForTheDistanceSwumAndKeepsTheFurthestPointWhenTheDuckHitsAWall()
    {
        var start = Trainee("Swimming Pro", Duck.Skill.Swimming, 50);
        var swimmer = Node(null, "Duck", typeof(Rigidbody2D), typeof(BoxCollider2D));
        var body = swimmer.GetComponent<Rigidbody2D>();
        body.position = Vector2.down * 2;
        var sections = new[] { Section("Reef"), Section("Kelp") };
        var game = Play<SwimmingPro>(g =>
        {
            g.skill = Duck.Skill.Swimming;
            g.pro = true;
            g.levels = new SwimmingPro.Levels { parts = new[] { new SwimmingPro.Part { easy = sections, medium = sections, hard = sections } } };
            (g.chestLevel, g.coralLevel, g.thuds) = (Section("Chest"), Section("Coral"), new[] { new AudioClip() });
            (g.duckRb, g.duckAnimation, g.prizeChestUI) = (body, DuckAvatar(null).duckAnimation, ChestUI());
            (g.waters, g.sunbeams, g.background, g.trail, g.shield) = (new Transform[0], new GameObject("Sunbeams").transform, new GameObject("Background").transform, new GameObject("Trail"), new GameObject("Shield"));
            (g.splashParticles, g.splashParticlesLower, g.bubbleParticles, g.sparkleParticles, g.areaBubbleParticles, g.bonkParticles) =
                (Child<ParticleSystem>(g.gameObject), Child<ParticleSystem>(g.gameObject), Child<ParticleSystem>(g.gameObject), Child<ParticleSystem>(g.gameObject), Child<ParticleSystem>(g.gameObject), Child<ParticleSystem>(g.gameObject));
        });

        // Held under water, the action key dives; let go, the duck rises.
        Hold(KeyCode.Space, 40);
        Assert.True(body.velocity.y < 0);
        // The engine's physics carries the duck on for 7 s.
        body.position = new Vector2(60, -2);
        Engine.Frames(7 * 60);
        // Swimming pays 0.16 xp a unit at 10 units a second, in lumps of 10 at least: one lump by now.
        Assert.InRange(duck.stats.swimming.xp - start, 10, 10.1f);
        Assert.Equal(60, SaveData.profile.swimmingProBestScore);

        var wall = new GameObject("Wall") { tag = "Obstacle" };
        Contact(swimmer.GetComponent<CollisionHelper.CollisionEnterDetector2D>(), "OnCollisionEnter2D", new Collision2D { gameObject = wall, contacts = new[] { new ContactPoint2D() } });
        Ended(game);
        Assert.True(game.dead);
    }

    [Fact]
    public void FlyingBeginnerPaysForALevelFlownIntoTheCannonAndCountsItUntilTheDuckHitsAnObstacle()
    {
        var start = Trainee("Flying Beginner", Duck.Skill.Flying, 5);
        var flyer = new GameObject("Duck") { tag = "Player" };
        flyer.AddComponent<Rigidbody2D>();
        flyer.AddComponent<BoxCollider2D>();
        var avatar = DuckAvatar(flyer);
        var chest = Chest();
        var trainer = Trainer(Duck.Skill.Flying);
        // A level: its curve, 40 long, ends at the cannon that fires the duck on to the next.
        var level = new GameObject("Level");
        Line(level, Vector3.zero, new Vector3(40, 0)).gameObject.AddComponent<FlyingBeginnerCurve>();
        var cannon = Node(level, "Cannon");
        cannon.transform.position = new Vector3(40, 0);
        var barrel = cannon.AddComponent<FlyingBeginner.CannonBarrel>();
        (barrel.prizeChest, barrel.inGameTrainer, barrel.parentTransform, barrel.cannonFireParticles) = (chest, trainer, level.transform, new ParticleSystem[0]);
        var levels = new List<GameObject> { Shelved(level) };
        Node(level, "Pendulum", typeof(FlyingBeginner.Pendulum));   // it swings from part 4 on
        var none = new List<GameObject>();
        Make<FlyingBeginnerArrow>(a => (a.arrow, a.duck) = (Child<Image>(a.gameObject).transform, flyer.transform), Node(canvas, "Arrow", typeof(Canvas)));
        var platform = Make<FlyingBeginner.StartingPlatform>(p => (p.duckAnimator, p.platformAnimator, p.breakSound) = (avatar.GetComponent<Animator>(), p.gameObject.AddComponent<Animator>(), new AudioClip()), With<BoxCollider2D>(new GameObject("Platform")));
        var game = Play<FlyingBeginnerTrainingGame>(g =>
        {
            g.skill = Duck.Skill.Flying;
            (g.duckRb, g.duckAnimator, g.duckTransform, g.duckAvatar, g.bonkParticles) = (flyer.GetComponent<Rigidbody2D>(), avatar.GetComponent<Animator>(), flyer.transform, avatar, Child<ParticleSystem>(g.gameObject));
        }, () =>
        {
            var movement = Make<FlyingBeginner.FlyingBeginnerMovement>(m =>
            {
                (m.duckAvatar, m.duckAnimator, m.duckRig, m.headBone, m.flapPower, m.maxSpeed, m.maxRotationDegrees) = (avatar, avatar.GetComponent<Animator>(), Node(flyer, "Rig"), Node(flyer, "Head").transform, 1, 20, 45);
                (m.frontFootRocketBootsParticles, m.backFootRocketBootsParticles) = (Child<UnityEngine.VFX.VisualEffect>(flyer), Child<UnityEngine.VFX.VisualEffect>(flyer));
                (m.frontFootMelter, m.backFootMelter) = (Node(flyer, "Melter", typeof(ParticleSystem), typeof(FlyingBeginner.IceMelter)).GetComponent<FlyingBeginner.IceMelter>(), Node(flyer, "Melter", typeof(ParticleSystem), typeof(FlyingBeginner.IceMelter)).GetComponent<FlyingBeginner.IceMelter>());
            }, flyer);
            Make<FlyingBeginner.LevelLoader>(l =>
            {
                (l.player, l.playerRb, l.flyingBeginnerMovement, l.initialObstacleActivationProbability) = (flyer, flyer.GetComponent<Rigidbody2D>(), movement, 1);
                (l.beginnerLevels, l.easyLevels, l.mediumLevels, l.hardLevels) = (levels, levels, levels, levels);
                l.easyVerticalLevels = l.mediumVerticalLevels = l.hardVerticalLevels = l.easyFanLevels = l.mediumFanLevels = l.hardFanLevels = none;
                l.easyMovingObstacleLevels = l.mediumMovingObstacleLevels = l.hardMovingObstacleLevels = l.easyRocketBootsLevels = l.mediumRocketBootsLevels = l.hardRocketBootsLevels = none;
                var ui = ChestUI();
                (l.prizeBubbleContainer, l.icon, l.itemName, l.quantity, l.bubbleContainer, l.bubbleText) = (ui.prizeBubbleContainer, ui.icon, ui.itemName, ui.quantity, trainer.bubbleContainer, trainer.bubbleText);
            });
        });

        // Obstacles are kept as often as the loader allows, but this is part 1: the level's pendulum is switched off.
        Assert.Null(Object.FindObjectOfType<FlyingBeginner.Pendulum>());
        // The action key takes off from the platform and flaps.
        Hold(KeyCode.Space, 60);
        Assert.False(platform.isActive);
        Assert.True(flyer.GetComponent<Rigidbody2D>().velocity.y > 0);
        // The engine's physics carries the duck along the level into the cannon's own trigger.
        flyer.transform.position = new Vector3(40, 0);
        Contact(Object.FindObjectOfType<FlyingBeginner.CannonBarrel>(), "OnTriggerEnter2D", flyer.GetComponent<BoxCollider2D>());
        // A level pays a fifth of its length and one more, plus its difficulty (a beginner level's 0), at 0.4 in part 1.
        Assert.Equal((40 + 5) / 5f * 0.4f, duck.stats.flying.xp - start, 3);
        // The cannon fires the duck on to the next level, which counts the one completed.
        Assert.True(Engine.RunUntil(() => SaveData.profile.flyingBeginnerBestScore == 1 && game.playing && !Transition.transitioning, 900));

        Contact(Make<FlyingBeginner.Obstacle>(null, new GameObject("Spikes")), "OnCollisionEnter2D", new Collision2D { gameObject = flyer, contacts = new[] { new ContactPoint2D() } });
        Ended(game);
    }

    [Fact]
    public void FlyingProPaysForEachSlopeFlownOverAndKeepsTheFurthestPointWhenTheDuckCrashes()
    {
        var start = Trainee("Flying Pro", Duck.Skill.Flying, 50);
        FlyingProSegment Slope(string name, Vector3 from, Vector3 to)
        {
            var slope = new GameObject(name);
            Child<ParticleSystem>(slope);
            slope.AddComponent<FlyingProSegment>().curve = Line(slope, from, to);
            return slope.GetComponent<FlyingProSegment>();
        }
        var first = Slope("First slope", new Vector3(-20, 0), new Vector3(80, -10));
        var flyer = new GameObject("Duck");
        var body = Node(flyer, "Body", typeof(Rigidbody), typeof(BoxCollider));
        var game = Play<FlyingPro>(g =>
        {
            g.skill = Duck.Skill.Flying;
            g.pro = true;
            (g.duckAnimation, g.duckTransform, g.duckRb, g.duckTrail) = (DuckAvatar(flyer).duckAnimation, flyer.transform, body.GetComponent<Rigidbody>(), Child<TrailRenderer>(flyer));
            (g.bonkParticles, g.whooshParticles, g.directionControlSpeed, g.maxSpeed, g.xpRate) = (Child<ParticleSystem>(g.gameObject), Child<ParticleSystem>(g.gameObject), 3, 30, 0.6f);
            (g.distanceFromMaxAngleCurve, g.rampJumpAnimationSpeed) = (Flat(30), Flat(1));
            g.rampFollowCurve = Line(g.gameObject, new Vector3(0, 5), new Vector3(10, 10));
            g.segmentLoader = Make<FlyingProSegmentLoader>(l =>
            {
                (l.initialSegment, l.regularSegments) = (first.gameObject, new List<GameObject> { Shelved(Slope("Slope", Vector3.zero, new Vector3(100, -10)).gameObject) });
                (l.smashableDoorSegments, l.alpineSegments, l.initialBackgrounds) = (new List<GameObject>(), new List<GameObject>(), new List<GameObject>());
                (l.backgrounds, l.hills) = (new List<GameObject> { Shelved(new GameObject("Mountains")) }, new List<GameObject> { Shelved(new GameObject("Hill")) });
            });
        });

        Engine.Frames(80);   // up the ramp and off, while the intro closes
        var launched = body.transform.up.y;
        Hold(KeyCode.LeftArrow, 15);
        Assert.True(body.transform.up.y > launched);   // steered up, against gravity
        // Pulling up with Left whenever the dive steepens, the duck glides on past the first slope.
        Assert.True(Engine.RunUntil(() =>
        {
            if (body.transform.up.y < -0.3f) Keyboard.Press(KeyCode.LeftArrow);
            return flyer.transform.position.x > 80;
        }, 900));
        Engine.Frame();
        // The first slope, 100 long, pays a thirtieth of its length at the xp rate.
        Assert.Equal(100 / 30f * 0.6f, duck.stats.flying.xp - start, 3);

        Contact(body.GetComponent<CollisionHelper.CollisionEnterDetector>(), "OnCollisionEnter", Hit(new GameObject("Tree") { tag = "Obstacle" }));
        Ended(game);
        Assert.Equal(Mathf.RoundToInt(flyer.transform.position.x), SaveData.profile.flyingProBestScore);
    }

    [Fact]
    public void ClimbingBeginnerPaysForEachStoreyClimbedAndKeepsTheHeightWhenTheDuckFallsOffTheTower()
    {
        var start = Trainee("Climbing Beginner", Duck.Skill.Climbing, 5);
        var storeys = new GameObject("Two storeys");
        (storeys.AddComponent<ClimbingBeginner.Segment>().floors, storeys.GetComponent<ClimbingBeginner.Segment>().monkeyCanClimb) = (2, true);
        var segments = new List<GameObject> { Shelved(storeys) };
        Trainer(Duck.Skill.Climbing);
        var climber = new GameObject("Duck");
        var body = Node(climber, "Body", typeof(Rigidbody2D));
        Rigidbody2D Part(string name) => Node(climber, name, typeof(Rigidbody2D)).GetComponent<Rigidbody2D>();
        Make<ClimbingBeginner.ClimbingBeginnerDuck>(d =>
        {
            (d.body, d.frontWing, d.backWing, d.feet, d.duckAvatar, d.jumpGuide, d.gripParticles) = (body.GetComponent<Rigidbody2D>(), Part("Front wing"), Part("Back wing"), Part("Feet"), DuckAvatar(climber), Child<LineRenderer>(climber), Child<ParticleSystem>(climber));
            (d.jumpSound, d.grabSound, d.chompSound) = (new AudioClip(), new AudioClip(), new AudioClip());
            (d.frontWingBone, d.backWingBone, d.frontElbowBone, d.backElbowBone, d.frontWingGraphic, d.backWingGraphic) =
                (Node(climber, "Front wing bone").transform, Node(climber, "Back wing bone").transform, Node(climber, "Front elbow").transform, Node(climber, "Back elbow").transform, Node(climber, "Front wing graphic").transform, Node(climber, "Back wing graphic").transform);
        }, climber);
        Make<ClimbingBeginner.ClimbingBeginnerCamera>(c => c.duckTransform = body.transform, camera.gameObject);
        var chest = Chest();
        Child<Animator>(chest.gameObject);
        var game = Play<ClimbingBeginner.ClimbingBeginnerTrainingGame>(g =>
        {
            g.skill = Duck.Skill.Climbing;
            (g.xpRate, g.duckTransform, g.frontRig, g.backRig, g.prizeChest) = (1, body.transform, new GameObject("Front rig"), new GameObject("Back rig"), chest);
            g.milestoneMarker = Make<ClimbingBeginner.MilestoneMarker>(m => (m.milestoneMarkerUI, m.milestoneText) = (Node(canvas, "Milestone").GetComponent<RectTransform>(), Child<TextMeshProUGUI>(canvas)));
            g.segmentLoader = Make<ClimbingBeginner.SegmentLoader>(l =>
            {
                (l.duckTransform, l.prizeChest, l.startSegments, l.easySegments, l.mediumSegments, l.hardSegments) = (body.transform, chest, new List<GameObject> { storeys, storeys, storeys }, segments, segments, segments);
                l.easyMovingGripSegments = l.mediumMovingGripSegments = l.hardMovingGripSegments = l.easyPoleGripSegments = l.mediumPoleGripSegments = l.hardPoleGripSegments = new List<GameObject>();
                l.easySwitchGripSegments = l.mediumSwitchGripSegments = l.hardSwitchGripSegments = l.easyCrumblingGripSegments = l.mediumCrumblingGripSegments = l.hardCrumblingGripSegments = new List<GameObject>();
            });
        });

        // Up aims a jump, and letting go of the action key while still aiming leaps.
        Hold(KeyCode.UpArrow, 40);
        Keyboard.Press(KeyCode.UpArrow);
        Keyboard.Press(KeyCode.Space);
        Engine.Frame();
        Hold(KeyCode.UpArrow, 1);
        Assert.True(body.GetComponent<Rigidbody2D>().velocity.y > 0);
        // The engine's physics carries the duck up past the first two storeys, four units each.
        body.transform.position = Vector3.up * 9;
        Engine.Frames(3);
        // Two storeys at the xp rate, 0.6 each at part 1.
        Assert.Equal(1.2f, duck.stats.climbing.xp - start, 3);
        Assert.Equal(9, SaveData.profile.climbingBeginnerBestScore);

        body.transform.position = new Vector3(7, 9);   // off the side of the tower
        Ended(game);
    }

    [Fact]
    public void ClimbingProPaysForEachStretchClimbedAndKeepsTheHeightWhenAnObstacleKnocksTheDuckDown()
    {
        var start = Trainee("Climbing Pro", Duck.Skill.Climbing, 60);
        var gap = duck.stats.GetXPGapAtLevel(Duck.Skill.Climbing);
        // A wall section 40 high holding a prize chest, and a layout of plain tiles for part 2.
        var background = new GameObject("Wall");
        var chest = Chest();
        chest.transform.SetParent(background.transform);
        background.AddComponent<GameObjectStorage>().gameObjects = new[] { chest.gameObject };
        var climber = new GameObject("Duck");
        var body = Node(climber, "Body", typeof(Rigidbody), typeof(BoxCollider));
        var control = Make<ClimbingPro.DuckControl>(d =>
        {
            (d.rigidbody, d.avatar, d.focusObject, d.bonkParticles) = (body.GetComponent<Rigidbody>(), DuckAvatar(climber), Node(climber, "Focus").transform, Child<ParticleSystem>(climber));
            (d.minClimbSpeed, d.maxClimbSpeed) = (2, 4);
        }, climber);
        var plain = ClimbingPro.ObstacleSpawner.TileType.Normal;
        var game = Play<ClimbingProTraining>(g =>
        {
            g.skill = Duck.Skill.Climbing;
            g.pro = true;
            (g.duckControl, g.backgrounds, g.backgroundParent) = (control, new[] { Shelved(background) }, new GameObject("Walls"));
            (g.xpHeightGain, g.baseXpLevelPercentageGain) = (1, 0.1f);
            g.prizeChestUI = ChestUI();
            var spawner = g.gameObject.AddComponent<ClimbingPro.ObstacleSpawner>();
            (spawner.duckControl, spawner.meshParent) = (control, new GameObject("Tiles"));
            spawner.prefabs = new[] { "NormalLeft", "NormalMiddle", "NormalRight" }.Select(n => Shelved(new GameObject(n))).ToList();
            spawner.obstacles = new() { new() { minLevel = 1, obstacle = new() { new() { leftTileType = plain, middleTileType = plain, rightTileType = plain } } } };
        });

        Hold(KeyCode.UpArrow, 40);   // while the intro closes
        Assert.True(body.GetComponent<Rigidbody>().velocity.y > 0);
        // The engine's physics carries the duck up the wall, two units at a time.
        for (int y = 2; y <= 10; y += 2)
        {
            body.transform.position = Vector3.up * y;
            Hold(KeyCode.UpArrow, 2);
        }
        var obstacle = Node(null, "Saw", typeof(BoxCollider));
        obstacle.tag = "Obstacle";
        Contact(body.GetComponent<CollisionHelper.TriggerEnterDetector>(), "OnTriggerEnter", obstacle.GetComponent<BoxCollider>());
        Ended(game);

        Assert.True(control.dead);
        // Each stretch over a unit climbed pays 8% to 12% of the level's gap, by difficulty: five stretches.
        Assert.InRange(duck.stats.climbing.xp - start, 5 * 0.08f * gap, 5 * 0.12f * gap);
        Assert.Equal(10, SaveData.profile.climbingProBestScore);
    }

    [Fact]
    public void JumpingBeginnerPaysForTheTimeSkippedAndKeepsItWhenTheRopeCatchesTheDuck()
    {
        var start = Trainee("Jumping Beginner", Duck.Skill.Jumping, 5);
        var gap = duck.stats.GetXPGapAtLevel(Duck.Skill.Jumping);
        Prefab("Coin", Coin());
        var skipper = new GameObject("Duck");
        var body = Node(skipper, "Body", typeof(Rigidbody), typeof(CapsuleCollider));
        var avatar = DuckAvatar(skipper);
        var rope = new GameObject("Rope").transform;
        var chest = Chest<WaterPrizeChest>();
        // The rope-skipping level of part 1, with Fred turning the rope.
        var level = Make<JumpingBeginnerLevel1>(l =>
        {
            (l.rope, l.gameSpeed, l.gravity, l.jumpCurve, l.cogUp, l.cogForward) = (rope, 1, 5, new AnimationCurve(new Keyframe(0, 0, 4, 4), new Keyframe(0.5f, 1, 0, 0)), new GameObject("Cog").transform, new GameObject("Cog").transform);
            (l.playerDuck, l.rigidbody, l.duckAnimation, l.hitParticles, l.hitSound) = (skipper, body.GetComponent<Rigidbody>(), avatar.duckAnimation, Child<ParticleSystem>(l.gameObject), new AudioClip());
            (l.levelCameraLocation, l.levelDuckPosition, l.cameraTrackingObjects) = (new GameObject("Camera spot"), new GameObject("Duck spot"), new[] { rope.gameObject });
            (l.fred, l.fredAnimator, l.fredGraphic) = (Trainer(Duck.Skill.Jumping), Child<Animator>(l.gameObject), new GameObject("Fred").transform);
            (l.prizeChest, l.waterPrizeChest, l.splash, l.lilies, l.coinYCurve, l.coinBounce) = (chest, chest, Child<ParticleSystem>(l.gameObject), new Transform[0], Flat(0), Flat(0));
            l.cameraAngles = Enum.GetValues<JumpingBeginnerLevel1.CameraDifficulty>().Select(d => new JumpingBeginnerLevel1.CameraAngle { cameraDifficulty = d }).ToArray();
        });
        var game = Play<JumpingBeginner>(g =>
        {
            g.skill = Duck.Skill.Jumping;
            (g.levelScripts, g.xpCurve) = (new List<JumpingBeginnerLevel> { level }, Flat(1));
        });

        Hold(KeyCode.Space, 15);
        Assert.True(body.transform.localPosition.y > 0);   // held, the action key jumps the rope
        Engine.Frames(3 * 60);
        // The rope comes round low while the duck stands: its own trigger catches the duck.
        Assert.True(Engine.RunUntil(() => (360 - rope.localEulerAngles.z) / 360 > 0.7f && body.transform.localPosition.y == 0, 120));
        var ropeCollider = Child<BoxCollider>(rope.gameObject);
        ropeCollider.tag = "Obstacle";
        Contact(body.GetComponent<CollisionHelper.TriggerEnterDetector>(), "OnTriggerEnter", ropeCollider);
        Ended(game);

        // A thirtieth of a level's gap a second, each spin of the rope doubling what has built up since the last payment.
        var seconds = SaveData.profile.jumpingBeginnerBestScore;
        Assert.InRange(seconds, 3, 5);
        Assert.InRange(duck.stats.jumping.xp - start, gap * (seconds - 0.5f) / 30, 2 * gap * (seconds + 0.5f) / 30);
    }

    [Fact]
    public void JumpingProPaysForEachRunOfFlumesRiddenAndKeepsTheDistanceWhenTheDuckFallsToTheDeathPlane()
    {
        var start = Trainee("Jumping Pro", Duck.Skill.Jumping, 50);
        var piece = new GameObject("Flume");
        var flume = piece.AddComponent<Flume>();
        (flume.canStartGroup, flume.endJointLocal, flume.coinGroups) = (true, new Vector3(0, -2, 10), new List<GameObject>());
        flume.deathPlane = Child<BoxCollider>(piece, "Death plane");
        var rider = new GameObject("Duck");
        var body = Node(rider, "Body", typeof(Rigidbody), typeof(BoxCollider));
        body.tag = "Player";
        Make<JumpingProCamera>(null, camera.gameObject);
        var game = Play<JumpingProTrainingGame>(g =>
        {
            g.skill = Duck.Skill.Jumping;
            g.pro = true;
            g.xpRate = 2;
        }, () =>
        {
            Make<JumpingProDuck>(d => (d.rb, d.avatar, d.dust, d.jumpPower, d.leftRightSlideSpeed, d.maxMovementSpeed, d.maxVerticalSpeed) =
                (body.GetComponent<Rigidbody>(), DuckAvatar(rider), Child<ParticleSystem>(rider), 10, 5, 30, 30), rider);
            Make<FlumeLoader>(l =>
            {
                l.regularFlumes = l.largeFlumes = l.goldFlumes = new List<GameObject> { Shelved(piece) };
                (l.chestPlatform, l.prizeChest) = (new GameObject("Chest platform"), Chest());
            });
        });

        Hold(KeyCode.RightArrow, 40);   // while the intro closes
        Assert.True(body.GetComponent<Rigidbody>().velocity.x > 0);
        // The duck lands on the first run of flumes, and the engine's physics carries it down past the run's end.
        var first = Object.FindObjectsOfType<FlumeGroup>().Where(g => g.GetFlumes().Count > 0).OrderBy(g => g.GetFlumes()[0].startJoint.z).First();
        Contact(body.GetComponent<CollisionHelper.CollisionEnterDetector>(), "OnCollisionEnter", Hit(first.GetFlumes()[0].gameObject));
        body.transform.position = first.GetEndJoint() + Vector3.forward;
        Engine.Frames(40);
        // Each flume of the run pays the xp rate, at part 1's rate.
        Assert.Equal(first.GetFlumes().Count * 2, duck.stats.jumping.xp - start, 3);
        Assert.Equal(Mathf.RoundToInt(first.GetEndJoint().z + 1), SaveData.profile.jumpingProBestScore);

        Contact(first.GetFlumes()[0].deathPlane.GetComponent<CollisionHelper.TriggerEnterDetector>(), "OnTriggerEnter", body.GetComponent<BoxCollider>());
        Ended(game);
    }

    [Fact]
    public void BalancingBeginnerPaysForAStackBuiltFromTheShelfAndCountsTheLevelUntilAPieceFalls()
    {
        var start = Trainee("Balancing Beginner", Duck.Skill.Balancing, 5);
        // The pieces of the shipped part 1 level: a stand fixed in place, and three blocks that fall once placed.
        BalancingBeginner.PiecePrefab Piece(BalancingBeginner.LevelPiece kind, bool placed)
        {
            var piece = With<MeshRenderer>(With<BoxCollider2D>(With<Rigidbody2D>(new GameObject(kind.ToString()))));
            Child<ParticleSystem>(piece);
            if (placed) piece.AddComponent<BalancingObject>().renderer = piece.GetComponent<MeshRenderer>();
            return new BalancingBeginner.PiecePrefab { levelPiece = kind, prefab = Shelved(piece) };
        }
        Prefab("Highlighter RoundedRectangle", Node(null, "Highlighter", typeof(Image)));   // the selected shelf button's outline
        var button = Node(null, "Shelf button");
        Child<Image>(Node(button, "Frame"));
        Child<ButtonMivoza>(button);
        var shelfUi = Make<BalancingShelf>(s => (s.buttonPrefab, s.buttonContainer, s.container) = (Shelved(button), Node(canvas, "Buttons").transform, Node(canvas, "Shelf").GetComponent<RectTransform>()), Node(canvas, "Shelf panel", typeof(RopeAnimationUI)));
        var spawned = new GameObject("Level");
        var game = Play<BalancingBeginner>(g =>
        {
            g.skill = Duck.Skill.Balancing;
            g.piecePrefabs = new[] { Piece(BalancingBeginner.LevelPiece.CircusStand, false) }
                .Concat(new[] { BalancingBeginner.LevelPiece.Cube, BalancingBeginner.LevelPiece.Cube2, BalancingBeginner.LevelPiece.SquareBlock }.Select(k => Piece(k, true))).ToArray();
            (g.levelCount, g.levelSpawnObject, g.minimumSpeed, g.countDown, g.itemResetCurve) = (1, spawned, 0.1f, 1, Flat(1));
            (g.stage1, g.stage2, g.stage3, g.balancingShelf, g.zPlane, g.cameraDolly, g.part1Kat) = (new(), new(), new(), shelfUi, new GameObject("Z plane"), new GameObject("Dolly").transform, new GameObject("Kat"));
            g.countDownRadialMask = Make<RadialMask>(m => (m.moveHand, m.backgroundFillImage) = (Node(canvas, "Hand").GetComponent<RectTransform>(), Child<Image>(canvas)), Node(canvas, "Countdown"));
            (g.moveCountDownText, g.levelNameText, g.redCircle, g.prizeChest) = (Child<TextMeshProUGUI>(canvas), Child<TextMeshProUGUI>(canvas), Child<Image>(canvas), Chest());
        });
        Assert.Equal("101", game.levelNameText.text);   // stage 1, level 1, as the shipped file numbers it
        Assert.Equal("3 left", game.moveCountDownText.text);

        // Each shelf button brings a piece over the stand; the action key drops it.
        BalancingObject Place()
        {
            shelfUi.buttonContainer.GetComponentsInChildren<ButtonMivoza>()[0].onClick.Invoke();
            Engine.Frames(40);
            var piece = spawned.GetComponentsInChildren<BalancingObject>().Single(p => p.GetComponent<Rigidbody2D>().bodyType != RigidbodyType2D.Dynamic);
            Keyboard.Press(KeyCode.Space);
            Engine.Frames(2);
            Assert.Equal(RigidbodyType2D.Dynamic, piece.GetComponent<Rigidbody2D>().bodyType);
            return piece;
        }
        for (int i = 0; i < 3; i++) Place();
        Assert.Equal("0 left", game.moveCountDownText.text);
        // While the stack settles, the player pauses (message, title, then Exit, Retry and Cancel with labels) and cancels.
        var pause = Node(null, "ThreeButtonTitle");
        for (int i = 0; i < 2; i++) Child<TextMeshProUGUI>(pause);
        for (int i = 0; i < 3; i++) Child<TextMeshProUGUI>(Child<Button>(pause).gameObject);
        Prefab("ThreeButtonTitle", pause);
        PopupManager.instance.enabled = true;
        Keyboard.Press(KeyCode.Escape);
        MenusTests.PopupButton(2).onClick.Invoke();
        Assert.True(Engine.RunUntil(() => !PopupManager.popupShowing, 120));
        PopupManager.instance.enabled = false;
        // Out of moves with nothing fallen, the stack holds through the countdown: the level is passed.
        Assert.True(Engine.RunUntil(() => SaveData.profile.balancingBestScore == 1, 300));
        Assert.Equal(duck.stats.GetXp(5) - duck.stats.GetXp(4), (duck.stats.balancing.xp - start) / 0.8f, 2);
        Assert.Contains(101, SaveData.profile.balancingLevelsCompleted);

        // The next level loads behind the transition; a piece that falls to the floor ends the run.
        Assert.True(Engine.RunUntil(() => game.moveCountDownText.text == "3 left" && !Transition.transitioning, 600));
        var fallen = Place();
        Engine.Frames(40);
        Contact(fallen, "OnCollisionEnter2D", new Collision2D { gameObject = new GameObject("Floor") { tag = "Respawn" }, contacts = new[] { new ContactPoint2D() } });
        Ended(game);
    }

    [Fact]
    public void BalancingProPaysForEachSlopeRiddenAndKeepsTheDistanceWhenTheDuckHitsAnObstacle()
    {
        var start = Trainee("Balancing Pro", Duck.Skill.Balancing, 60);
        var slope = new GameObject("Slope");
        slope.AddComponent<BalancingPro.BalancingProSegment>().length = 20;
        var longSlope = new GameObject("Long slope");
        longSlope.AddComponent<BalancingPro.BalancingProSegment>().length = 40;
        var chestSlope = new GameObject("Chest slope");
        var segment = chestSlope.AddComponent<BalancingPro.BalancingProSegment>();
        (segment.length, segment.chestSegment, segment.chest, segment.chestTrigger) = (20, true, Chest(), Node(chestSlope, "Trigger", typeof(BoxCollider)));
        segment.chest.transform.SetParent(chestSlope.transform);
        var rider = new GameObject("Duck");
        var body = Node(rider, "Body", typeof(Rigidbody), typeof(BoxCollider));
        body.tag = "Player";
        body.transform.position = Vector3.forward * 3;   // the middle of three lanes
        var board = Node(rider, "Snowboard", typeof(BoxCollider));
        Child<UnityEngine.Rendering.Universal.DecalProjector>(board);
        var game = Play<BalancingPro.BalancingProTrainingGame>(g =>
        {
            g.skill = Duck.Skill.Balancing;
            g.pro = true;
            (g.defaultDuckSpeed, g.xpRate, g.bonkParticles, g.splashParticles, g.prizeChestUI) = (8, 0.5f, Child<ParticleSystem>(g.gameObject), Child<ParticleSystem>(g.gameObject), ChestUI());
        }, () =>
        {
            Make<BalancingPro.BalancingProDuck>(d => (d.duckRb, d.duckAvatar, d.snowboard, d.snowboardTrail, d.jumpSpeed) =
                (body.GetComponent<Rigidbody>(), DuckAvatar(rider), board, Child<TrailRenderer>(rider), new AnimationCurve()), rider);
            Make<BalancingPro.BalancingProSegmentLoader>(l =>
            {
                // The first two slopes are easy ones, every later one a hard one.
                l.easySegments = new() { Shelved(slope) };
                l.mediumSegments = l.hardSegments = new() { Shelved(longSlope) };
                (l.initialDifficultyBias, l.difficultyScalingRate, l.chestSegment) = (-2e6f, 1e6f + 1, Shelved(chestSlope));
            });
        });

        Hold(KeyCode.LeftArrow, 40);   // while the intro closes
        Assert.True(body.GetComponent<Rigidbody>().velocity.z > 0);
        // The engine's physics carries the duck down the first slope.
        body.transform.position = new Vector3(21, 0, 5);
        Engine.Frames(2);
        // A slope pays its length at the xp rate.
        Assert.Equal(10, duck.stats.balancing.xp - start, 3);
        Assert.InRange(SaveData.profile.balancingProBestScore, 5, 6);   // 8 units a second for the 0.7 s ridden
        // On down the second slope (20 long), then past the middle of the third (40 long) to its end: each pays its own length.
        foreach (var x in new[] { 42, 63, 83 })
        {
            Engine.Frames(40);
            body.transform.position = new Vector3(x, 0, 5);
        }
        Engine.Frames(2);
        Assert.Equal(10 + 10 + 20, duck.stats.balancing.xp - start, 3);

        Make<BalancingPro.BalancingProObstacle>().OnCollisionEnter(Hit(body));
        Ended(game);
    }

    [Fact]
    public void XpBatchesCloseGainsAndStopsABeginnerGameAtLevel50AndAProGameAt100()
    {
        Scene("Training");
        var beginner = Play<TrainingGame>(g => g.skill = Duck.Skill.Swimming);
        Engine.Frames(40);   // the intro closes
        duck.stats.swimming.xp = duck.stats.GetXp(50) - 1;
        beginner.AddXp(0.5f, Vector3.zero);   // under one xp waits for more
        Assert.Equal(duck.stats.GetXp(50) - 1, duck.stats.swimming.xp, 3);
        beginner.AddXp(100, Vector3.zero);
        Assert.Equal(duck.stats.GetXp(50), duck.stats.swimming.xp, 3);
        Engine.Frames(40);
        beginner.AddXp(100, Vector3.zero);
        Assert.Equal(50, duck.stats.GetLevel(Duck.Skill.Swimming));

        Object.Destroy(beginner.gameObject);
        var pro = Play<TrainingGame>(g => (g.skill, g.pro) = (Duck.Skill.Swimming, true));
        Engine.Frames(40);
        pro.AddXp(3, Vector3.zero);
        Assert.Equal(duck.stats.GetXp(50) + 3, duck.stats.swimming.xp, 3);
        pro.AddXp(3, Vector3.zero);   // within half a second of the last: held back
        Assert.Equal(duck.stats.GetXp(50) + 3, duck.stats.swimming.xp, 3);
        Engine.Frames(40);
        pro.AddXp(100000, Vector3.zero);
        Assert.Equal(duck.stats.GetXp(100), duck.stats.swimming.xp, 2);
    }

    [Fact]
    public void PrizeChestDropTablesFillTheFirstShortfallFirst()
    {
        Scene("Training");
        var chest = Chest();
        Assert.True(chest.BeginnerDropTable().Roll() is CurrencyItem { id: 1, stackCount: >= 1 and <= 5 });
        Assert.True(chest.ProDropTable().Roll() is CurrencyItem { id: 1, stackCount: >= 10 and <= 50 });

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
}
