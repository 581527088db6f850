using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mivoza;
using Overworld;
using PrizeRevealScene;
using StandIn;
using UnityEngine;
using Xunit;

public class RacingTests
{
    public RacingTests()
    {
        Engine.Reset(Path.Combine(Path.GetTempPath(), "racing-" + Path.GetRandomFileName()));
        SaveData.profile = new SaveData.Profile { currentArea = WorldMap.Area.SpringMeadows };
        Inventory.ForceLoad();
        Race.overworldDuckOpponent = null;
        Tournament.inQualifiers = false;
        Tournament.inChampionRace = false;
        Tournament.currentRaceId = 0;
        Demo.isDemo = false;
        PrizeRevealManager.prizes = new List<PrizeRevealManager.Prize> { new() { item = new CurrencyItem(0, 150) } };
    }

    static Duck NewDuck(string name) => new Duck { name = name, stats = Duck.Stats.RandomStats(10, 2, name.Length) };

    // The race scene as far as FinishLine needs it (no track prefab here): four racers, the player first,
    // then the racers cross in the given order and the result plays out.
    static List<RaceDuck> RunRace(params int[] finishOrder)
    {
        var raceObject = new GameObject("Race");
        raceObject.SetActive(false);
        var race = raceObject.AddComponent<Race>();
        Race.instance = race;
        for (int i = 0; i < 4; i++)
        {
            var racer = new GameObject("Racer " + i).AddComponent<RaceDuck>();
            racer.transform.SetParent(raceObject.transform);
            racer.duck = i == 0 ? new Duck { name = "Player" } : NewDuck("Rival " + i);
            race.raceDucks.Add(racer);
        }
        race.positionIndicator = new GameObject("Position").AddComponent<RectTransform>();
        typeof(Race).GetField("raceSettings", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(race, new GameObject("Track").AddComponent<RaceSettings>());
        typeof(Race).GetField("musicAudioSource", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(race, new GameObject("Music").AddComponent<AudioSource>());

        new GameObject("Finish").AddComponent<FinishLine>();
        Engine.Frame();
        FinishLine.finishedDucks.AddRange(finishOrder.Select(i => race.raceDucks[i]));
        Engine.Frames(70);
        return race.raceDucks;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AnOverworldRaceRecordsTheOpponentAndPaysPrizesOnlyForAWin(bool win)
    {
        var rival = NewDuck("Puddles Mcgee");
        Race.overworldDuckOpponent = rival;
        Race.areaRaceId = 2;
        Race.recruitAfterRace = false;

        RunRace(win ? new[] { 0, 1, 2, 3 } : new[] { 1, 0, 2, 3 });

        Assert.Equal(win, SaveData.HasDefeatedDuck(WorldMap.Area.SpringMeadows, 2));
        Assert.Equal(win ? "_defeated" : "_rematch", OverworldNpcManager.GetDialogueFileSuffixForNpc("PuddlesMcgee"));
        Assert.Equal(win ? 150 : 0, Inventory.GetCount(new CurrencyItem(0)));

        // A later loss never takes a win back.
        SaveData.LoseRaceAgainstDuck(rival, 2);
        Assert.Equal(win, SaveData.HasDefeatedDuck(WorldMap.Area.SpringMeadows, 2));
    }

    [Fact]
    public void AQualifierRaceGivesTeamPointsByPlaceAndNoPrizeBeforeTheLastRace()
    {
        Tournament.teams = Enumerable.Range(0, 4).Select(i => new Tournament.Team { teamName = "Team " + i }).ToArray();
        Tournament.teams[1].points = 4;
        Tournament.inQualifiers = true;

        RunRace(2, 0, 3, 1);

        Assert.Equal(new[] { 3, 4, 5, 1 }, Tournament.teams.Select(t => t.points));
        Assert.Same(Tournament.teams[2], Tournament.winningTeam);
        Assert.Equal(0, Inventory.GetCount(new CurrencyItem(0)));

        Tournament.currentRaceId = 2;
        RunRace(0, 1, 2, 3);
        Assert.Equal(150, Inventory.GetCount(new CurrencyItem(0)));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void BeatingTheChampionMarksTheArea(bool win)
    {
        Tournament.inChampionRace = true;

        RunRace(win ? new[] { 0, 1, 2, 3 } : new[] { 3, 2, 1, 0 });

        Assert.False(Tournament.inChampionRace);
        Assert.Equal(win, SaveData.GetOverworldArea(WorldMap.Area.SpringMeadows).beatenTournamentChampion);
        Assert.Equal(win ? 1 : 0, SaveData.ChampionsBeatenCount());
        Assert.Equal(win ? 150 : 0, Inventory.GetCount(new CurrencyItem(0)));
    }

    [Fact]
    public void AQualifierRaceIsSetUpFromTheAreaTableAndAReplayPaysTheSmallPrize()
    {
        SaveData.profile.currentArea = WorldMap.Area.QuackbeardsCove;
        Tournament.teams = Enumerable.Range(0, 4).Select(t => new Tournament.Team
        {
            ducks = Enumerable.Range(0, 3).Select(d => NewDuck($"T{t}D{d}")).ToArray()
        }).ToArray();
        Tournament.currentRaceId = 2;

        Tournament.SetUpQualifierRace();

        Assert.Equal(3, Race.id);
        Assert.Equal("QuackbeardsCoveRaceC", Race.raceName);
        Assert.Equal(Tournament.teams.Skip(1).Select(t => t.ducks[2]), Race.enemyDucks);
        Assert.Same(Tournament.teams[0].ducks[2], SaveData.profile.mainDuck);
        Assert.Same(Tournament.GetQualifierRaces().prizes, PrizeRevealManager.prizes);
        Assert.Equal(200, ((CurrencyItem)PrizeRevealManager.prizes[0].item).stackCount);

        SaveData.GetOverworldArea(WorldMap.Area.QuackbeardsCove).beatenTournamentQualifiers = true;
        Tournament.SetUpQualifierRace();

        var replayPrize = Assert.Single(PrizeRevealManager.prizes);
        Assert.Equal((0, 100), (replayPrize.item.id, ((CurrencyItem)replayPrize.item).stackCount));
    }

    [Fact]
    public void TeamNamesJoinAnOpeningWordAndAnEndingWord()
    {
        var names = Enumerable.Range(0, 200).Select(_ => TeamNameGenerator.GenerateName()).ToList();

        Assert.All(names, n => Assert.Matches(@"^(Quacking|Speedy|Waddling|Fluffy|Soaring|Dazzling|Golden|Lucky|Ribbon|Thunder) (Trio|Adventurers|Champions|Drifters|Racers|Voyagers|Warriors|Sprinters|Navigators|Winners)$", n));
        Assert.True(names.Distinct().Count() > 20);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TheDemoEndsAtTheFirstBeatenChampion(bool alreadyViewed)
    {
        Demo.isDemo = true;
        var popups = new GameObject("Popup Manager");
        popups.SetActive(false);
        PopupManager.instance = popups.AddComponent<PopupManager>();
        var area = SaveData.GetOverworldArea(WorldMap.Area.SpringMeadows);
        area.beatenTournamentChampion = true;
        area.postTournamentCutsceneViewed = alreadyViewed;

        var championObject = new GameObject("Champion");
        championObject.SetActive(false);
        var champion = championObject.AddComponent<OverworldNpcDuck>();
        var cutscene = new GameObject("Cutscene");
        cutscene.SetActive(false);
        var postTournament = cutscene.AddComponent<PostTournamentCutscene>();
        postTournament.area = WorldMap.Area.SpringMeadows;
        postTournament.championDuck = champion;
        cutscene.SetActive(true);
        Engine.Frames(20);

        Assert.True(area.postTournamentCutsceneViewed);
        Assert.Equal(alreadyViewed ? 0 : 1, PopupManager.QueueCount<EndOfDemo>());
        Assert.Empty(RecruitQueue.Get());
    }

    [Fact]
    public void ARaceConfigEnemyGetsTheSameStatsFromItsNameEveryTime()
    {
        var config = ScriptableObject.CreateInstance<RaceConfig>();
        config.enemies = new List<RaceConfig.Enemy>
        {
            new() { name = "Gale", averageLevel = 20, maxOffset = 5 },
            new() { name = "Set", customStats = true, stats = new Duck.Stats { running = new(33, Duck.Stats.Grade.A) } },
        };

        var first = config.enemyDucks;
        var again = config.enemyDucks;

        Assert.NotSame(first[0], again[0]);
        foreach (Duck.Skill skill in System.Enum.GetValues(typeof(Duck.Skill)))
        {
            Assert.Equal(first[0].stats.GetStat(skill).level, again[0].stats.GetStat(skill).level);
            Assert.Equal(first[0].stats.GetStat(skill).grade, again[0].stats.GetStat(skill).grade);
            Assert.InRange(first[0].stats.GetStat(skill).level, 15, 24);
        }
        Assert.Equal("Gale", first[0].name);
        Assert.Equal(33, first[1].stats.running.level);
    }

    [Fact]
    public void EquipmentSkillPointsUseTheItemsLevelsAtTheDucksOwnGrade()
    {
        var hat = new Hat(3);
        int levels = hat.stats.ForSkill(Duck.Skill.Jumping);
        Assert.True(levels > 0);
        var stats = new Duck.Stats();

        stats.jumping.grade = Duck.Stats.Grade.S;
        Assert.Equal(20f * levels, stats.GetEquipmentAdjustedSkillPoints(Duck.Skill.Jumping, hat));
        stats.jumping.grade = Duck.Stats.Grade.E;
        Assert.Equal(10f * levels, stats.GetEquipmentAdjustedSkillPoints(Duck.Skill.Jumping, hat));
        Assert.Equal(0f, stats.GetEquipmentAdjustedSkillPoints(Duck.Skill.Energy, hat));
    }
}
