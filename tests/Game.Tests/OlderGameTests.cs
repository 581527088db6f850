using System.IO;
using System.Reflection;
using DuckLife1;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class OlderGameTests
{
    public OlderGameTests()
    {
        Engine.Reset(Path.Combine(Path.GetTempPath(), "dl1-" + Path.GetRandomFileName()));
        G.currentchallenge = 0;
        G.language = G.Languages.English;
        Globals.coins = 0; Globals.seed = 5; Globals.blueseed = 0; Globals.hat = 0; Globals.colour = 1;
        Globals.energyxp = Globals.flyxp = Globals.runxp = Globals.swimxp = 0;
        Globals.completed = new bool[15];
        Globals.currentrace = 1;
        Globals.results = new int[4];
    }

    static T Make<T>(string name = "x") where T : Component => new GameObject(name).AddComponent<T>();

    static void Trigger(MonoBehaviour target, GameObject other) =>
        target.GetType().GetMethod("OnTriggerEnter2D", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(target, new object[] { other.AddComponent<BoxCollider2D>() });

    [Fact]
    public void GlobalsSaveAndLoadRoundTripThroughPlayerPrefs()
    {
        Globals.coins = 42; Globals.seed = 7; Globals.runxp = 123.5f; Globals.hat = 2;
        Globals.completed[1] = Globals.completed[4] = true;
        Globals.SaveData();
        Assert.Equal("ftfftffffffffff", PlayerPrefs.GetString("completed"));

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
        Globals.LoadData();
        Assert.Equal(1, Globals.colour);
        Assert.Equal(5, Globals.seed);

        G.currentchallenge = 3;
        Globals.coins = 999;
        Globals.SaveData();
        Assert.False(PlayerPrefs.HasKey("coins"));
    }

    [Fact]
    public void SeedsAreBoughtWithCoinsOnlyWhenAffordable()
    {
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
        Engine.Frame();
        Assert.True(bowler.locked);
        Mouse.Send(bowler.gameObject, "OnMouseDown");
        Assert.Equal((250, 0), (Globals.coins, Globals.hat));

        Globals.completed[4] = true;
        var won = Make<HatBtn>();
        won.id = 2;
        won.sr = won.gameObject.AddComponent<SpriteRenderer>();
        Engine.Frame();
        Mouse.Send(won.gameObject, "OnMouseDown");
        Mouse.Send(won.gameObject, "OnMouseDown");
        Mouse.Send(won.gameObject, "OnMouseDown");
        Assert.Equal((50, 2), (Globals.coins, Globals.hat));
    }

    static ResultsCode Results()
    {
        var r = Make<ResultsCode>();
        r.duck = new GameObject().transform; r.enemy1 = new GameObject().transform;
        r.enemy2 = new GameObject().transform; r.enemy3 = new GameObject().transform;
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
        foreach (var tag in new[] { "Duck", "Enemy2", "Duck", "Enemy1", "Enemy3" })
            Trigger(flag, new GameObject { tag = tag });
        Assert.Equal(new[] { 1, 3, 2, 4 }, Globals.results);
        Engine.Frame();
        Assert.Equal("BeginnerResults", SceneManager.GetActiveScene().name);

        var first = Results();
        Engine.Frame();
        Assert.Equal(1, first.playerposition);
        Assert.Equal(100, Globals.coins);
        Assert.True(Globals.completed[4]);
        Assert.Contains("bowler hat", first.resulttxt.text);

        var again = Results();
        Engine.Frame();
        Assert.Equal(100, Globals.coins);
        Assert.StartsWith("You came first!\n\nYou have already", again.resulttxt.text);
    }

    [Fact]
    public void AColourRacePaysFifty_AndAPlaceNobodyReachedStaysDisqualified()
    {
        Globals.currentrace = 2;
        Globals.results = new[] { 2, 1, 0, 0 };
        var second = Results();
        Engine.Frame();
        Assert.Equal(2, second.playerposition);
        Assert.Equal(0, Globals.coins);
        Assert.True(second.disqualified[2].activeSelf);
        Assert.False(second.disqualified[1].activeSelf);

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
        flag.countdown.gameObject.SetActive(false);
        Engine.Frame();
        Trigger(flag, new GameObject { tag = "Duck" });
        Assert.True(flag.countdown.gameObject.activeSelf);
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
        Engine.Frame();
        Assert.False(other.gameObject.activeSelf);
        Trigger(flag, new GameObject { tag = "Enemy1" });
        Trigger(flag, new GameObject { tag = "Duck" });
        Engine.Frame();
        Assert.Equal("FinalResults", SceneManager.GetActiveScene().name);
    }

    [Theory]
    [InlineData(0, 0, "Baby Duckling", "Trainee", "Energetic")]
    [InlineData(1600, 0, "Amateur", "Speedy Duck", "Sprinter")]
    [InlineData(1500, 3500, "Duck God", "Duck God", "Swimmer")]
    [InlineData(1500, 3600, "Duck God", "N/A", "Swimmer")]
    public void TheStatsScreenRanksTheTotalLevel(float runxp, float swimxp, string rank, string next, string type)
    {
        Globals.runxp = runxp; Globals.swimxp = swimxp;
        var stats = Make<StatsCode>();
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
        Globals.completed[1] = Globals.completed[2] = Globals.completed[4] = true;
        Mouse.Send(btn.gameObject, "OnMouseDown");
        Engine.Frame();
        Assert.NotEqual("AmateurRaces", SceneManager.GetActiveScene().name);

        var mark = Make<TickOrPadlockCode>();
        mark.lockable = true; mark.firstRaceId = 5; mark.lastRaceId = 8;
        mark.padlocksprite = Resources.Load<Sprite>("padlock"); mark.tick = Resources.Load<Sprite>("tick");
        mark.gameObject.AddComponent<SpriteRenderer>();
        Engine.Frame();
        Assert.Same(mark.padlocksprite, mark.GetComponent<SpriteRenderer>().sprite);

        Globals.completed[3] = true;
        Mouse.Send(btn.gameObject, "OnMouseDown");
        Engine.Frame();
        Assert.Equal("AmateurRaces", SceneManager.GetActiveScene().name);
    }
}
