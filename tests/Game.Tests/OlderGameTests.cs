/*
 * Exercises the game's components by building GameObjects, filling their public fields, then
 * driving them with Engine.Frame, Mouse.Send, Keyboard.Press and contact handlers invoked by
 * reflection. Each test then asserts on the static Globals and G fields, PlayerPrefs and the
 * active scene. xUnit builds a new class instance for every test, so each constructor resets the
 * engine into a fresh temporary directory and reassigns the static fields that tests read.
 * OlderGameTests covers saving, the shops, hats, race results, stats and menus. OlderGameRunTests
 * covers the training runs and the menu duck, and its Contact helper serves both classes.
 */
using System.IO;
using System.Reflection;
using DuckLife1;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class OlderGameTests
{
    /// <summary>
    /// Static fields outlive a test, so every value a test relies on is reassigned here before it
    /// starts.
    /// </summary>
    public OlderGameTests()
    {
        // Path.GetRandomFileName gives each test its own directory name, so one test's saved data
        // never reaches another.
        Engine.Reset(Path.Combine(Path.GetTempPath(), "dl1-" + Path.GetRandomFileName()));
        G.currentchallenge = 0;
        G.language = G.Languages.English;
        // Seed 5 and colour 1 are the values the no-save load test expects to find after LoadData.
        Globals.coins = 0; Globals.seed = 5; Globals.blueseed = 0; Globals.hat = 0; Globals.colour = 1;
        Globals.energyxp = Globals.flyxp = Globals.runxp = Globals.swimxp = 0;
        // One flag per race index; tests use indexes 1 to 13, and the saved string has 15
        // characters, one per entry.
        Globals.completed = new bool[15];
        Globals.currentrace = 1;
        // Four slots, one per racer in the order duck, Enemy1, Enemy2, Enemy3; each holds that
        // racer's finishing place, or 0 if it never finished.
        Globals.results = new int[4];
    }

    /// <summary>
    /// The name matters to some tests, which pass "Duck", "Seed" and similar names.
    /// </summary>
    static T Make<T>(string name = "x") where T : Component => new GameObject(name).AddComponent<T>();

    static void Trigger(MonoBehaviour target, GameObject other) => OlderGameRunTests.Contact(target, "OnTriggerEnter2D", other);

    [Fact]
    public void GlobalsSaveAndLoadRoundTripThroughPlayerPrefs()
    {
        // The save is expected to write the completed flags as one string of 't' and 'f' in index
        // order, so flags 1 and 4 give "ftfftffffffffff".
        Globals.coins = 42; Globals.seed = 7; Globals.runxp = 123.5f; Globals.hat = 2;
        Globals.completed[1] = Globals.completed[4] = true;
        Globals.SaveData();
        Assert.Equal("ftfftffffffffff", PlayerPrefs.GetString("completed"));

        // These values are cleared before loading, so the asserts below can only pass if LoadData
        // actually restores them.
        Globals.coins = 0; Globals.runxp = 0; Globals.completed = new bool[15];
        Globals.LoadData();
        Assert.Equal(42, Globals.coins);
        Assert.Equal(7, Globals.seed);
        Assert.Equal(123.5f, Globals.runxp);
        Assert.Equal(2, Globals.hat);
        Assert.True(Globals.completed[1] && Globals.completed[4] && !Globals.completed[2]);
    }

    [Fact]
    public void LoadWithoutASaveRestoresTheDefaultColourAndSeeds_AndChallengeModeNeverSaves()
    {
        // The fresh directory holds no save, so this load runs against empty PlayerPrefs.
        Globals.LoadData();
        Assert.Equal(1, Globals.colour);
        Assert.Equal(5, Globals.seed);

        // With a challenge running, SaveData is expected to write nothing, not even the coins key.
        G.currentchallenge = 3;
        Globals.coins = 999;
        Globals.SaveData();
        Assert.False(PlayerPrefs.HasKey("coins"));
    }

    [Fact]
    public void SeedsAreBoughtWithCoinsOnlyWhenAffordable()
    {
        // With 11 coins, one plain seed and one blue seed together cost exactly 11. The third
        // click therefore finds 0 coins and must leave the seed count at 6.
        var plain = Make<HowManySeeds>();
        var blue = Make<HowManySeeds>();
        blue.blue = true;
        Globals.coins = 11;

        Mouse.Send(plain.gameObject, "OnMouseDown");
        Mouse.Send(blue.gameObject, "OnMouseDown");
        Assert.Equal((0, 6, 1), (Globals.coins, Globals.seed, Globals.blueseed));

        Mouse.Send(plain.gameObject, "OnMouseDown");
        Assert.Equal((0, 6), (Globals.coins, Globals.seed));
    }

    [Fact]
    public void AHatCostsAHundredCoinsAndStaysLockedUntilItsRaceIsWon()
    {
        Globals.coins = 250;
        var bowler = Make<HatBtn>();
        bowler.id = 2;
        bowler.sr = bowler.gameObject.AddComponent<SpriteRenderer>();
        // One frame lets the button read the completed flags; hat 2 stays locked while race 4 is
        // not won.
        Engine.Frame();
        Assert.True(bowler.locked);
        Mouse.Send(bowler.gameObject, "OnMouseDown");
        Assert.Equal((250, 0), (Globals.coins, Globals.hat));

        // A new button is made after the race is marked won, so its first frame sees the unlocked
        // state.
        Globals.completed[4] = true;
        var won = Make<HatBtn>();
        won.id = 2;
        won.sr = won.gameObject.AddComponent<SpriteRenderer>();
        Engine.Frame();
        Mouse.Send(won.gameObject, "OnMouseDown");
        Mouse.Send(won.gameObject, "OnMouseDown");
        Mouse.Send(won.gameObject, "OnMouseDown");
        // The three clicks take 200 of the 250 coins and leave hat 2 worn.
        Assert.Equal((50, 2), (Globals.coins, Globals.hat));
    }

    /// <summary>
    /// Fills every reference the results screen touches, so its first frame can run without missing
    /// objects.
    /// </summary>
    static ResultsCode Results()
    {
        var r = Make<ResultsCode>();
        r.duck = new GameObject().transform; r.enemy1 = new GameObject().transform;
        r.enemy2 = new GameObject().transform; r.enemy3 = new GameObject().transform;
        // One marker per racer; a racer's marker shows when its place is 0.
        r.disqualified = new[] { new GameObject(), new GameObject(), new GameObject(), new GameObject() };
        r.resulttxt = r.gameObject.AddComponent<TextMesh>();
        r.bgs = new System.Collections.Generic.List<SpriteRenderer>();
        return r;
    }

    [Fact]
    public void TheFinishLinePlacesDucksInOrderAndTheFirstWinPaysItsPrizeOnce()
    {
        Globals.currentrace = 4;
        var flag = Make<FlagCode>();
        flag.forRace = 4;
        flag.countdown = Make<CountdownCode>();
        Engine.Frame();
        // Trace: Duck gets place 1 and Enemy2 place 2. The second Duck contact is ignored, so
        // Enemy1 gets 3 and Enemy3 gets 4. Stored by racer, that gives {1, 3, 2, 4}.
        foreach (var tag in new[] { "Duck", "Enemy2", "Duck", "Enemy1", "Enemy3" })
            Trigger(flag, new GameObject { tag = tag });
        Assert.Equal(new[] { 1, 3, 2, 4 }, Globals.results);
        // With all four finished, one more frame moves to the results scene without waiting for
        // the countdown.
        Engine.Frame();
        Assert.Equal("BeginnerResults", SceneManager.GetActiveScene().name);

        // The first win of race 4 pays 100 coins, marks the race done and names the bowler hat as
        // the prize.
        var first = Results();
        Engine.Frame();
        Assert.Equal(1, first.playerposition);
        Assert.Equal(100, Globals.coins);
        Assert.True(Globals.completed[4]);
        Assert.Contains("bowler hat", first.resulttxt.text);

        // The same results shown again must not pay a second time, because completed[4] is already
        // set.
        var again = Results();
        Engine.Frame();
        Assert.Equal(100, Globals.coins);
        Assert.StartsWith("You came first!\n\nYou have already", again.resulttxt.text);
    }

    [Fact]
    public void AColourRacePaysFifty_AndAPlaceNobodyReachedStaysDisqualified()
    {
        Globals.currentrace = 2;
        // Trace: the duck is second and Enemy1 first, while Enemy2 and Enemy3 hold 0 and never
        // finished. Only those two get their disqualified marker, and second place earns nothing.
        Globals.results = new[] { 2, 1, 0, 0 };
        var second = Results();
        Engine.Frame();
        Assert.Equal(2, second.playerposition);
        Assert.Equal(0, Globals.coins);
        Assert.True(second.disqualified[2].activeSelf);
        Assert.False(second.disqualified[1].activeSelf);

        // Winning race 2 pays 50 and names a colour as the reward.
        Globals.results = new[] { 1, 0, 0, 0 };
        var win = Results();
        Engine.Frame();
        Assert.Equal(50, Globals.coins);
        Assert.Contains("Crazy\nRed", win.resulttxt.text);
    }

    [Fact]
    public void TheCountdownStartedByTheFirstFinisherEndsTheRace()
    {
        Globals.currentrace = 1;
        var flag = Make<FlagCode>();
        flag.forRace = 1;
        flag.countdown = Make<CountdownCode>();
        flag.countdown.levelname = "BeginnerResults";
        // The countdown starts inactive; the first finisher must switch it on.
        flag.countdown.gameObject.SetActive(false);
        Engine.Frame();
        Trigger(flag, new GameObject { tag = "Duck" });
        Assert.True(flag.countdown.gameObject.activeSelf);
        // Once switched on, the countdown loads its levelname within 600 frames, while only the
        // duck has a place.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "BeginnerResults", 600));
        Assert.Equal(new[] { 1, 0, 0, 0 }, Globals.results);
    }

    [Fact]
    public void TheWorldChampionshipEndsAfterSecondPlace_AndOtherRacesDisableTheirFlag()
    {
        Globals.currentrace = 13;
        var flag = Make<FlagCode>();
        flag.forRace = 13;
        flag.countdown = Make<CountdownCode>();
        var other = Make<FlagCode>();
        other.forRace = 5;
        // The flag for race 5 switches itself off on the first frame, because the current race is
        // 13.
        Engine.Frame();
        Assert.False(other.gameObject.activeSelf);
        Trigger(flag, new GameObject { tag = "Enemy1" });
        // In race 13 two finishers are enough, so the Duck arriving second ends the race on the
        // next frame.
        Trigger(flag, new GameObject { tag = "Duck" });
        Engine.Frame();
        Assert.Equal("FinalResults", SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// In these rows the total of the xp fields picks the rank. A total of 5000 still names Duck
    /// God as next, while 5100 shows N/A. The type follows the largest field, and Energetic shows
    /// when all are zero.
    /// </summary>
    [Theory]
    [InlineData(0, 0, "Baby Duckling", "Trainee", "Energetic")]
    [InlineData(1600, 0, "Amateur", "Speedy Duck", "Sprinter")]
    [InlineData(1500, 3500, "Duck God", "Duck God", "Swimmer")]
    [InlineData(1500, 3600, "Duck God", "N/A", "Swimmer")]
    public void TheStatsScreenRanksTheTotalLevel(float runxp, float swimxp, string rank, string next, string type)
    {
        Globals.runxp = runxp; Globals.swimxp = swimxp;
        var stats = Make<StatsCode>();
        // Gives every public field of StatsCode its own TextMesh, so this only works while all of
        // those fields are TextMesh.
        foreach (var f in typeof(StatsCode).GetFields())
            f.SetValue(stats, new GameObject().AddComponent<TextMesh>());
        Engine.Frame();
        Assert.Equal(rank, stats.ranktxt.text);
        Assert.Equal(next, stats.nextranktxt.text);
        Assert.Equal(type, stats.ducktypetxt.text);
    }

    [Fact]
    public void ARaceMenuButtonOpensOnlyOnceEveryEarlierRaceIsDone()
    {
        var btn = Make<RaceMenuBtnCode>();
        btn.requiredrace = 4;
        btn.levelname = "AmateurRaces";
        // Race 3 is still not done, so a button that needs race 4 must not open its scene.
        Globals.completed[1] = Globals.completed[2] = Globals.completed[4] = true;
        Mouse.Send(btn.gameObject, "OnMouseDown");
        Engine.Frame();
        Assert.NotEqual("AmateurRaces", SceneManager.GetActiveScene().name);

        var mark = Make<TickOrPadlockCode>();
        mark.lockable = true; mark.firstRaceId = 5; mark.lastRaceId = 8;
        // With races 1, 2 and 4 done, the lockable mark for races 5 to 8 is expected to show the
        // padlock.
        mark.padlocksprite = Resources.Load<Sprite>("padlock"); mark.tick = Resources.Load<Sprite>("tick");
        mark.gameObject.AddComponent<SpriteRenderer>();
        Engine.Frame();
        Assert.Same(mark.padlocksprite, mark.GetComponent<SpriteRenderer>().sprite);

        // Once race 3 is marked done, every race before 4 is complete and the same click opens the
        // scene.
        Globals.completed[3] = true;
        Mouse.Send(btn.gameObject, "OnMouseDown");
        Engine.Frame();
        Assert.Equal("AmateurRaces", SceneManager.GetActiveScene().name);
    }
}

public class OlderGameRunTests
{
    /// <summary>
    /// Same reset as the other class, plus the state the menu and training scenes read.
    /// </summary>
    public OlderGameRunTests()
    {
        Engine.Reset(Path.Combine(Path.GetTempPath(), "dl1run-" + Path.GetRandomFileName()));
        // This flag is static, so it is cleared here rather than kept from an earlier test.
        Mivoza.Transition.transitioning = false;
        G.currentchallenge = 0;
        Globals.music = true;
        Globals.coins = 0; Globals.seed = 5; Globals.blueseed = 0; Globals.energyxp = Globals.flyxp = Globals.runxp = Globals.swimxp = 0;
        // Tagged MainCamera, the tag Unity's Camera.main looks for.
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>();
    }

    static T Make<T>(string name = "x") where T : Component => new GameObject(name).AddComponent<T>();
    static TextMesh Text() => Make<TextMesh>();
    /// <summary>
    /// Four separate TextMesh objects, for the four text fields that tests fill by tuple
    /// deconstruction.
    /// </summary>
    static (TextMesh, TextMesh, TextMesh, TextMesh) Texts() => (Text(), Text(), Text(), Text());

    // The results screen is up and shows the experience the round paid.
    static void Paid(float xp, GameObject results, TextMesh shown)
    {
        Assert.True(results.activeSelf);
        Assert.True(xp > 0);
        // The text must match the float's default string form, so 123.5f must show as "123.5".
        Assert.Equal(xp + "", shown.text);
    }

    // A contact, sent as the engine sends it to the object's own handler.
    internal static void Contact(MonoBehaviour target, string message, GameObject other)
    {
        // Looks up only non-public instance handlers by name; a public or missing handler gives
        // null, and Invoke then throws.
        var handler = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.NonPublic);
        // Trigger handlers get the other object's Collider2D, or a new BoxCollider2D when it has
        // none. Collision handlers get a Collision2D whose gameObject is the other object.
        handler.Invoke(target, new object[] { message.StartsWith("OnTrigger") ? other.GetComponent<Collider2D>() ?? other.AddComponent<BoxCollider2D>() : new Collision2D { gameObject = other } });
    }

    [Fact]
    public void TheMenuLoadsTheSaveItsMusicButtonMutesTheMusicAndAGameButtonOpensItsSceneAfterItsDelay()
    {
        // Coins are saved as 42 and then zeroed, so the 42 seen after one menu frame must come
        // from loading the save.
        Globals.coins = 42;
        Globals.SaveData();
        Globals.coins = 0;
        Make<FaceCode>();
        var music = Make<MusicBtn>();
        music.sr = music.gameObject.AddComponent<SpriteRenderer>();
        music.menumusic = music.gameObject.AddComponent<AudioSource>();
        var play = Make<GameButton>();
        play.sceneName = "Stats";
        Engine.Frame();
        Assert.Equal(42, Globals.coins);

        Mouse.Send(music.gameObject, "OnMouseDown");
        Engine.Frame();
        Assert.False(music.menumusic.enabled);

        Mouse.Send(play.gameObject, "OnMouseDown");
        // Sixty frames after the click the scene is still not open.
        Engine.Frames(60);
        Assert.NotEqual("Stats", SceneManager.GetActiveScene().name);
        Engine.Frames(240);
        // After 240 more frames, a second click is followed by the scene loading within 300
        // frames.
        Mouse.Send(play.gameObject, "OnMouseDown");
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Stats", 300));
    }

    [Fact]
    public void TheStoryTurnsAPageAClickAndTheLastOpensTheMenu()
    {
        var story = Make<StoryControl>();
        (story.s1, story.s2, story.s3, story.s4, story.s5, story.skip, story.back) =
            (new GameObject(), new GameObject(), new GameObject(), new GameObject(), new GameObject(), new GameObject(), new GameObject());
        // Four clicks move from page 1 to page 5, which shows the back button and hides skip.
        for (int page = 1; page < 5; page++)
            Mouse.Send(story.gameObject, "OnMouseDown");
        Engine.Frame();
        Assert.True(story.s5.activeSelf && story.back.activeSelf);
        Assert.False(story.s1.activeSelf || story.skip.activeSelf);

        // A click on the last page opens the menu.
        Mouse.Send(story.gameObject, "OnMouseDown");
        Engine.Frame();
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ARunStartsOnSpaceEndsOnALogAndPaysItsDistanceInRunningXp()
    {
        var duck = Make<RunningDuck>("Duck");
        duck.tag = "Duck";
        new GameObject("Inner").transform.SetParent(duck.transform);
        duck.anim = duck.gameObject.AddComponent<Animator>();
        duck.scoretext = Make<KeepRunningScore>();
        (duck.scoretext.tm, duck.scoretext.duckcode) = (Text(), duck);
        (duck.distancetext, duck.coinstext, duck.totalcoinstext, duck.xptext) = Texts();
        (duck.gameover, duck.instructions) = (new GameObject(), new GameObject());
        // The eye and the iris share one SpriteRenderer.
        duck.eye = duck.iris = Make<SpriteRenderer>();
        var log = Make<LogCode>();
        log.dc = duck;
        Engine.Frame();

        // Space starts the run; after 120 frames the duck must be going before it touches the log.
        Keyboard.Press(KeyCode.Space);
        Engine.Frames(120);
        Assert.True(duck.go);
        Contact(log, "OnTriggerEnter2D", duck.gameObject);
        // Touching a log ends the run within 120 frames, and the run must then have paid some
        // running xp.
        Assert.True(Engine.RunUntil(() => duck.done, 120));

        Paid(Globals.runxp, duck.gameover, duck.xptext);
    }

    [Fact]
    public void ASwimEndsWhenObstaclesPushTheDuckOffTheLeftAndPaysSwimmingXp()
    {
        var duck = Make<SwimmingDuck>("Duck");
        duck.gameObject.AddComponent<Rigidbody2D>();
        duck.scoretext = Make<KeepSwimmingScore>();
        (duck.scoretext.tm, duck.scoretext.duckcode) = (Text(), duck);
        (duck.distancetext, duck.coinstext, duck.totalcoinstext, duck.xptext) = Texts();
        (duck.gameover, duck.instructions) = (new GameObject(), new GameObject());
        // The obstacle is found only by its tag; it has no component of its own.
        var rock = new GameObject { tag = "Obstacle" };
        Engine.Frame();

        Keyboard.Press(KeyCode.Space);
        Engine.Frames(60);
        Assert.True(duck.go);
        Contact(duck, "OnCollisionEnter2D", rock);
        // A collision enter is sent once, then a stay is sent every frame until the swim ends,
        // within 200 frames.
        Assert.True(Engine.RunUntil(() =>
        {
            Contact(duck, "OnCollisionStay2D", rock);
            return duck.done;
        }, 200));

        Paid(Globals.swimxp, duck.gameover, duck.xptext);
    }

    [Fact]
    public void AFlightStartsOnSpaceAndEndsWhenTheSlowingDuckFallsPayingFlyingXp()
    {
        var start = Make<StartFlyingTraining>();
        start.anim = start.gameObject.AddComponent<Animator>();
        start.ft = new GameObject();
        Engine.Frame();
        // Space on the start screen loads the flying scene within 300 frames.
        Keyboard.Press(KeyCode.Space);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "FlyingTraining", 300));

        var duck = Make<DuckLife1.DuckControl>("Duck");
        duck.scoretext = Make<KeepScore>();
        (duck.scoretext.tm, duck.scoretext.duckcode) = (Text(), duck);
        (duck.distancetext, duck.coinstext, duck.totalcoinstext, duck.xptext) = Texts();
        // Starts hidden, so Paid's check that it is active shows the flight really ended.
        duck.gameoverbg = new GameObject();
        duck.gameoverbg.SetActive(false);
        // With no input the duck slows and falls, and must be dead within 3000 frames.
        Assert.True(Engine.RunUntil(() => duck.dead, 3000));

        Paid(Globals.flyxp, duck.gameoverbg, duck.xptext);
    }

    [Fact]
    public void ASeedThrownFromThePileAndEatenGivesTheDuckEnergyXp()
    {
        var seed = Make<SeedCode>("Seed");
        var blueSeed = Make<SeedCode>("Blue Seed");
        var duck = Make<MenuDuckCode>("Duck");
        duck.tag = "Duck";
        duck.anim = duck.gameObject.AddComponent<Animator>();
        (duck.seedcode, duck.blueseedcode, seed.duckcode) = (seed, blueSeed, duck);
        var pile = Make<SeedPileCode>();
        pile.sr = pile.gameObject.AddComponent<SpriteRenderer>();
        // Five empty sprite slots for the pile's pictures.
        pile.seed = new Sprite[5];
        pile.seedcode = seed;
        seed.gameObject.SetActive(false);
        Engine.Frame();

        // One click spends a seed from 5 to 4 and sends the seed out.
        Mouse.Send(pile.gameObject, "OnMouseDown");
        Assert.Equal(4, Globals.seed);
        Assert.True(seed.gameObject.activeSelf);
        Mouse.Send(pile.gameObject, "OnMouseDown"); // one seed in flight at a time
        Assert.Equal(4, Globals.seed);

        // Eating the seed hides it at once, and within 90 frames the energy xp rises from 0 to 6.
        Contact(seed, "OnTriggerEnter2D", duck.gameObject);
        Assert.False(seed.gameObject.activeSelf);
        Engine.Frames(90);
        Assert.Equal(6, Globals.energyxp);
    }
}
