/*
 * Drives the game's racing flows end to end: overworld races against an NPC duck, tournament
 * qualifiers and champion races, the final race against the Fire Duck, qualifier setup from an
 * area's table, team names, the post-tournament cutscene and race config enemies. Each test sets
 * the static race or tournament fields it needs, then builds the scene's objects by hand through
 * the helpers, which register the prefabs the game loads by name and wire every field while the
 * object is inactive. It then runs frames through Engine and asserts on the saved file, static
 * game state, the popup and recruit queues and the active scene. The constructor runs before every
 * test and resets the engine, the profile and the shared static flags, so no state carries over
 * from one test to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mivoza;
using Overworld;
using Overworld.PostTournamentCutscenes;
using PrizeRevealScene;
using StandIn;
using SteamCloudSaving;
using TMPro;
using UI.Notifications;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class RacingTests
{
    /// <summary>
    /// xUnit makes a new instance for each test method, so this reset runs before every test and
    /// each test sees the same starting state.
    /// </summary>
    public RacingTests()
    {
        // A fresh random folder under the temp path for every test, so the SaveData0 file that
        // Saved reads back can only have been written by the current test.
        Engine.Reset(Path.Combine(Path.GetTempPath(), "racing-" + Path.GetRandomFileName()));
        // Both profile fields refer to one new profile object, so a write through either is seen
        // through the other.
        SaveData.profile0 = SaveData.profile = new SaveData.Profile { currentArea = WorldMap.Area.SpringMeadows };
        // Runs after the profile is replaced, so the inventory counts asserted later start from
        // this fresh profile and not from an earlier test's.
        Inventory.ForceLoad();
        // These static fields outlive a test, so each is put back to its idle value here; a test
        // that needs an overworld opponent, a qualifier or the demo sets it again itself.
        Race.overworldDuckOpponent = null;
        Race.enemyDucks = new List<Duck>();
        Tournament.inQualifiers = false;
        Tournament.inChampionRace = false;
        Tournament.currentRaceId = 0;
        Transition.transitioning = false;
        Demo.isDemo = false;
        IntroCutscene.ending = false;
        // A new popup manager for each test; several tests disable it so that the popups they
        // expect stay in popupQueue and can be counted.
        PopupManager.instance = new GameObject("Popup Manager").AddComponent<PopupManager>();
    }

    /// <summary>
    /// The third argument is the name's length, so two names of equal length, such as "Gale" and
    /// "Puddles", pass the same arguments.
    /// </summary>
    static Duck NewDuck(string name) => new Duck { name = name, stats = Duck.Stats.RandomStats(10, 2, name.Length) };

    /// <summary>
    /// The active flag is set before parenting. An object made inactive runs none of its
    /// components' Awake or OnEnable until it is activated, and the builders rely on this to fill
    /// every field first.
    /// </summary>
    static GameObject Go(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        go.SetActive(active);
        // Unity's bool conversion on the transform: with no parent given, the object stays at the
        // scene root.
        if (parent) go.transform.SetParent(parent);
        return go;
    }

    /// <summary>
    /// The child is created active; if its parent is inactive it stays out of play until that
    /// parent is activated.
    /// </summary>
    static T Add<T>(string name, Transform parent = null) where T : Component => Go(name, parent).AddComponent<T>();

    static TextMeshProUGUI Text(Transform parent) => Add<TextMeshProUGUI>("Text", parent);

    // Prefabs and palette assets are not shipped: the test registers the ones the game loads by name.
    static void Asset<T>(string name, T asset) where T : UnityEngine.Object =>
        ((Dictionary<(string, Type), UnityEngine.Object>)typeof(Resources).GetField("cache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[(name, typeof(T))] = asset;

    /// <summary>
    /// Registered under the GameObject type, so only a load of that name as a GameObject returns
    /// this prefab.
    /// </summary>
    static void Prefab(string name, GameObject prefab) => Asset(name, prefab);

    // A prefab's root: active itself, kept out of play under an inactive holder, as an asset is out of the scene.
    static GameObject PrefabRoot(string name) => Go(name, Go("Prefabs", null, false).transform);

    /// <summary>
    /// Goes through MenusTests.Prefab rather than this class's Prefab; the DNN Transition and smoke
    /// prefabs are registered through it.
    /// </summary>
    static void CachedPrefab(string name, GameObject prefab) => MenusTests.Prefab(name, prefab);

    /// <summary>
    /// A curve made of one straight bezier along +Z. With length 100 it runs from (0,0,0) to
    /// (0,0,100) and its control point sits at (0,0,50), on the line itself, so the road has no
    /// bend.
    /// </summary>
    static Curve Road(string name, Transform parent, float length)
    {
        var curve = Add<Curve>(name, parent);
        curve.curveContainer = new Curve.CurveContainer();
        // Only the first bezier is set, so the whole course is this single segment.
        curve.curveContainer.bezierCurves[0] = new BezierCurve(Vector3.zero, Vector3.forward * length, Vector3.forward * length / 2);
        return curve;
    }

    // The engine's trigger message between two colliders, sent to the behaviours on both objects that handle it.
    static void Contact(Collider a, Collider b)
    {
        // The message is sent both ways: a's behaviours receive b, then b's receive a. Only
        // behaviours on the collider's own object are used, not those on its children.
        foreach (var (target, other) in new[] { (a, b), (b, a) })
            foreach (var behaviour in target.GetComponentsInChildren<MonoBehaviour>().Where(m => m.gameObject == target.gameObject))
                behaviour.GetType().GetMethod("OnTriggerEnter", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)?.Invoke(behaviour, new object[] { other });
    }

    /// <summary>
    /// A container object holding six SpriteRenderers, one for each body part field of the group.
    /// </summary>
    static Avatar.RendererGroup Renderers(Transform parent)
    {
        var group = new Avatar.RendererGroup { container = Go("Group", parent) };
        SpriteRenderer Part() => Add<SpriteRenderer>("Part", group.container.transform);
        (group.torso, group.head, group.wingFront, group.wingBack, group.footFront, group.footBack) = (Part(), Part(), Part(), Part(), Part(), Part());
        return group;
    }

    // A duck avatar with its four renderer groups, its Animator and DuckAnimation.
    static Avatar DuckAvatar(Transform parent)
    {
        // Built inactive so that Avatar and DuckAnimation wake only after all four renderer groups
        // and the settings objects are in place.
        var go = Go("Avatar", parent, false);
        // The Animator is added before Avatar and DuckAnimation, so it is already on the object
        // when they wake.
        go.AddComponent<Animator>();
        var a = go.AddComponent<Avatar>();
        (a.front, a.back, a.forwards, a.backwards) = (Renderers(go.transform), Renderers(go.transform), Renderers(go.transform), Renderers(go.transform));
        (a.frontSilhouette, a.backSilhouette, a.waterSettings, a.appearance) = (new(), new(), new(), new());
        go.AddComponent<DuckAnimation>();
        // Activation comes last and wakes every component here with its fields filled.
        go.SetActive(true);
        return a;
    }

    /// <summary>
    /// A race duck with its physics body, avatar, trail and water effects, and an off-screen
    /// indicator placed on the race canvas.
    /// </summary>
    static RaceDuck Racer(string name, Transform parent, Canvas canvas)
    {
        var go = Go(name, parent, false);
        // The Rigidbody and its BoxCollider sit on a "Body" child, which is why Cross finds the
        // racer's collider with GetComponentInChildren.
        Add<Rigidbody>("Body", go.transform).gameObject.AddComponent<BoxCollider>();
        DuckAvatar(go.transform);
        var racer = go.AddComponent<RaceDuck>();
        racer.trailRenderer = Add<TrailRenderer>("Trail", go.transform);
        racer.swimmingTrail = Add<UnityEngine.VFX.VisualEffect>("Swimming trail", go.transform);
        racer.shadow = Add<UnityEngine.Rendering.Universal.DecalProjector>("Shadow", go.transform);
        racer.waterRipples = Add<ParticleSystem>("Ripples", go.transform);
        racer.splashParticles = Add<ParticleSystem>("Splash", go.transform);
        racer.headBack = racer.headFront = Go("Head", go.transform).transform;
        // The indicator belongs to the canvas, not the racer, and is switched off at the end of
        // this block until the race shows it.
        racer.offScreenIndicator = Add<OffScreenIndicator>("Indicator", canvas.transform);
        racer.offScreenIndicator.rawImage = Add<RawImage>("Head shot", racer.offScreenIndicator.transform);
        racer.offScreenIndicator.distanceText = Text(racer.offScreenIndicator.transform);
        racer.offScreenIndicator.triangle = Go("Triangle", racer.offScreenIndicator.transform).transform;
        racer.offScreenIndicator.gameObject.SetActive(false);
        racer.balanceSpeedCurve = new AnimationCurve();
        // The racer wakes only after every field above is set, for the same reason as DuckAvatar.
        go.SetActive(true);
        return racer;
    }

    // The "Race" scene as its Race component holds it, and the straight track prefab it loads by name.
    static Race RaceScene(string track)
    {
        // The track prefab's root, out of play under an inactive holder like every registered
        // prefab.
        var trackPrefab = PrefabRoot(track);
        var settings = trackPrefab.AddComponent<RaceSettings>();
        // A 100-long straight road is the main race curve, with one camera zone of length 200 on
        // it.
        settings.mainRaceCurve = Road("Road", trackPrefab.transform, 100);
        var zones = settings.mainRaceCurve.gameObject.AddComponent<RaceCameraZones>();
        zones.zones = new List<RaceCameraZones.Zone> { new() { raceCameraZones = zones, length = 200 } };
        // One straight course under each race id the areas' tables name.
        settings.raceSettings = Enumerable.Range(0, 4).Select(_ => new RaceSettings.Settings { raceName = "Straight", skillsInvolved = new[] { Duck.Skill.Running }, startLine = 0, finishLine = 1 }).ToList();
        // Registered under the same name that raceToLoad is set to below, which is how the Race
        // component finds this track.
        Prefab(track, trackPrefab);
        // The head-shot helper prefab: an avatar and a camera, loaded by name as "Avatar Image
        // Helper".
        var headShots = PrefabRoot("Avatar Image Helper");
        DuckAvatar(headShots.transform);
        Add<Camera>("Camera", headShots.transform);
        Prefab("Avatar Image Helper", headShots);

        // The camera that carries Race stays inactive until the end of this method, so Race wakes
        // with its whole UI in place.
        var camera = Go("Main Camera", null, false);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        var canvas = Add<Canvas>("Canvas");
        var race = camera.AddComponent<Race>();
        race.raceToLoad = track;
        race.raceCanvas = canvas;
        // One clip serves as the normal, qualifier and champion music, so the race type makes no
        // difference to which clip is set.
        race.raceMusic = race.qualifierMusic = race.championMusic = new AudioClip();
        race.referee = Add<Referee>("Referee");
        DuckAvatar(race.referee.transform);
        race.positionIndicator = Add<RectTransform>("Position", canvas.transform);
        race.positionIndicatorAnimationCurve = new AnimationCurve();
        // The position badge's text sits under a "Badge" child of the position indicator.
        Text(Go("Badge", race.positionIndicator).transform);
        race.startLine = Add<StartLine>("Start line");
        // Empty confetti arrays, so the lines' effects have nothing to play.
        race.startLine.confettis = new ParticleSystem[0];
        race.finishLine = Add<FinishLine>("Finish line");
        // The finish line's BoxCollider is what Cross and the tests pass to Contact.
        race.finishLine.gameObject.AddComponent<BoxCollider>();
        race.finishLine.confettis = new ParticleSystem[0];
        // The race stats prefab stays inactive, with a name label and no stat bars.
        var stats = Go("Race Stats", null, false);
        stats.AddComponent<RaceStats>().nameLabel = Text(stats.transform);
        stats.GetComponent<RaceStats>().statBars = new StatBar[0];
        race.raceStatsPrefab = stats;
        var ui = race.ui = new Race.UI { canvas = canvas };
        ui.energyBar = Add<RectTransform>("Energy bar", canvas.transform);
        ui.energyBar.gameObject.AddComponent<Image>();
        ui.energyText = Text(canvas.transform);
        ui.energyWarning = Go("Warning", canvas.transform);
        ui.energyContainer = Go("Energy", canvas.transform);
        ui.energyContainer.AddComponent<RopeAnimationUI>();
        ui.abilityContainer = Add<RectTransform>("Abilities", canvas.transform).gameObject;
        ui.energyBarBg = Add<Image>("Energy bg", canvas.transform);
        // Four ability buttons, each with its icon, count and flash images and a cooldown of 1.
        ui.abilityButtons = Enumerable.Range(0, 4).Select(i => new Race.UI.AbilityButton
        {
            button = Add<ButtonMivoza>("Ability " + i, ui.abilityContainer.transform),
            icon = Add<Image>("Icon", canvas.transform), countBg = Add<Image>("Count", canvas.transform), flash = Add<Image>("Flash", canvas.transform),
            countText = Text(canvas.transform), cooldown = 1,
        }).ToArray();
        ui.contextMenu = new Race.UI.ContextMenu { canvasGroup = Add<CanvasGroup>("Context", canvas.transform), name = Text(canvas.transform), description = Text(canvas.transform) };
        // Four racers. The tests read index 0 as the player's duck: Cross waits on its state, and
        // a race counts as won when order[0] is 0.
        race.raceDucks = Enumerable.Range(0, 4).Select(i => Racer("Racer " + i, null, canvas)).ToList();
        camera.SetActive(true);
        return race;
    }

    // Runs the race from its start-line pan to the start, then the racers cross the finish line in the given order.
    static void Cross(Race race, params int[] order)
    {
        // Fails the test if racer 0 has not reached Running within 900, rather than crossing the
        // line before the start.
        Assert.True(Engine.RunUntil(() => race.raceDucks[0].state == RaceDuck.State.Running, 900));
        foreach (int i in order)
        {
            // Each listed racer touches the finish line in turn. The ten frames after each
            // crossing let it be handled before the next one, so the placings follow the array.
            // For order 2, 0, 3, 1, racer 2 is first and the player second.
            Contact(race.raceDucks[i].GetComponentInChildren<Collider>(), race.finishLine.GetComponent<Collider>());
            Engine.Frames(10);
        }
    }

    /// <summary>
    /// Reads the profile back from the SaveData0 file, so assertions check what was written to disk
    /// and not the profile in memory.
    /// </summary>
    static SaveData.Profile Saved() => SaveLoadFile.Load("SaveData0");

    /// <summary>
    /// Adds up stackCount over every saved entry whose type name and id match the item, so split
    /// stacks count together: two stacks of 100 coins give 200, and no entry gives 0.
    /// </summary>
    static int SavedCount(SaveData.Profile saved, InventoryItem item) =>
        saved.serialisedInventoryItems.Where(i => i.type == item.GetType().ToString() && i.id == item.id).Sum(i => i.stackCount);

    /// <summary>
    /// The first order has the player win; in the second, racer 2 wins and the player comes second.
    /// </summary>
    [Theory]
    [InlineData(new[] { 0, 1, 2, 3 })]
    [InlineData(new[] { 2, 0, 3, 1 })]
    public void AnOverworldRaceEndsAtTheFinishLineAndSavesThePlacingAndThePrize(int[] order)
    {
        // What the NPC's race action sets up before the pre-race screen.
        var rival = NewDuck("Puddles Mcgee");
        // The rival's entry is a new Duck copied by name and stats, so the enemy list and
        // overworldDuckOpponent do not hold the same object.
        Race.enemyDucks = new List<Duck> { new() { name = rival.name, stats = rival.stats }, NewDuck("Gale"), NewDuck("Set") };
        Race.overworldDuckOpponent = rival;
        // Area race id 2 is the slot read back from raceStates[2] below.
        Race.areaRaceId = 2;
        Race.recruitAfterRace = false;
        Race.id = 0;
        Race.raceName = "SpringMeadowsRaceA";
        // A single prize of 150 currency item 0.
        PrizeRevealManager.prizes = new() { new() { item = new CurrencyItem(0, 150) } };
        var race = RaceScene("SpringMeadowsRaceA");

        Cross(race, order);

        // The results scene loading is what leads to the checks of the saved file below.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Race Results", 600));
        // With order[0] as the winner, the player has won only when racer 0 crossed first.
        bool won = order[0] == 0;
        var saved = Saved();
        Assert.Equal(won ? SaveData.RaceState.RacedAndBeaten : SaveData.RaceState.RacedAndLost,
            saved.overworldAreas.Single(a => a.area == WorldMap.Area.SpringMeadows).raceStates[2]);
        // The profile starts with no coins, so the saved count is exactly the prize on a win and 0
        // on a loss.
        Assert.Equal(won ? 150 : 0, SavedCount(saved, new CurrencyItem(0)));

        // The NPC's dialogue suffix follows the saved race state: "_defeated" after a win,
        // "_rematch" after a loss.
        Assert.Equal(won ? "_defeated" : "_rematch", OverworldNpcManager.GetDialogueFileSuffixForNpc("PuddlesMcgee"));

        // A later loss never takes a win back.
        SaveData.LoseRaceAgainstDuck(rival, 2);
        // After LoseRaceAgainstDuck, HasDefeatedDuck still gives the first result: true after a
        // win, false after a loss.
        Assert.Equal(won, SaveData.HasDefeatedDuck(WorldMap.Area.SpringMeadows, 2));
    }

    /// <summary>
    /// Race id 0 pays no coins and race id 2 pays the 150 prize; the test is built on 2 being the
    /// last qualifier.
    /// </summary>
    [Theory]
    [InlineData(0, 0)]
    [InlineData(2, 150)]
    public void AQualifierRaceGivesTeamPointsByPlaceAndAPrizeOnlyForWinningTheLastRace(int raceId, int coins)
    {
        // Four teams, with team 1 starting on 4 points so that its last place shows up as a gain
        // of zero.
        Tournament.teams = Enumerable.Range(0, 4).Select(i => new Tournament.Team { teamName = "Team " + i }).ToArray();
        Tournament.teams[1].points = 4;
        Tournament.inQualifiers = true;
        Tournament.currentRaceId = raceId;
        PrizeRevealManager.prizes = new() { new() { item = new CurrencyItem(0, 150) } };
        PopupManager.instance.enabled = false;   // the standings wait in the queue
        var race = RaceScene("SpringMeadowsRaceA");

        // Crossing order 0, 2, 3, 1: team 0 is first, team 2 second, team 3 third and team 1 last.
        Cross(race, 0, 2, 3, 1);
        // Extra frames so the points and the standings popup are in place before the checks.
        Engine.Frames(90);

        // Read against that order, team 0 gets 5, team 2 gets 3, team 3 gets 1, and team 1 stays
        // on its 4. Places pay 5, 3, 1 and 0.
        Assert.Equal(new[] { 5, 4, 3, 1 }, Tournament.teams.Select(t => t.points));
        // One standings popup waits in the disabled manager's queue.
        Assert.Single(PopupManager.instance.popupQueue.OfType<TournamentStandings>());
        // Inventory count of currency item 0: 150 only after race 2, 0 after race 0.
        Assert.Equal(coins, Inventory.GetCount(new CurrencyItem(0)));
    }

    // The notifications manager the game's start instantiates and keeps across scenes.
    static void NotificationsManagerKept()
    {
        // Built inactive and activated only after the popup and its Notification component are
        // set.
        var notifications = Go("Notifications Manager", null, false);
        var manager = notifications.AddComponent<NotificationsManager>();
        manager.notificationPopup = Add<Button>("Popup", notifications.transform).gameObject;
        manager.notificationPopup.AddComponent<Notification>();
        manager.scenesToShowNotifications = new List<string>();
        notifications.SetActive(true);
        // DontDestroyOnLoad keeps the manager and the time manager alive when the race loads the
        // results scene.
        UnityEngine.Object.DontDestroyOnLoad(notifications);
        UnityEngine.Object.DontDestroyOnLoad(FlockTests.MakeTimeManager(12).gameObject);
    }

    [Fact]
    public void AQualifierWonAfterLosingToAnOverworldDuckLeavesThatDucksRaceAsItWas()
    {
        NotificationsManagerKept();
        var rival = NewDuck("Puddles Mcgee");
        Race.enemyDucks = new List<Duck> { new() { name = rival.name, stats = rival.stats }, NewDuck("Gale"), NewDuck("Set") };
        (Race.overworldDuckOpponent, Race.areaRaceId, Race.recruitAfterRace, Race.id, Race.raceName) = (rival, 2, true, 0, "SpringMeadowsRaceA");
        // No prizes for the first race.
        PrizeRevealManager.prizes = new();
        // Racer 1 crosses first and the player second, so the player loses the race against the
        // rival.
        Cross(RaceScene("SpringMeadowsRaceA"), 1, 0, 2, 3);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Race Results", 600));

        // The news studio after the duck select page sets up the first qualifier.
        Tournament.teams = Enumerable.Range(0, 4).Select(t => new Tournament.Team { teamName = "Team " + t, ducks = new[] { NewDuck("Duck " + t) } }).ToArray();
        Tournament.inQualifiers = true;
        // SetUpQualifierRace fills Race.raceName and the qualifier's other race fields, which the
        // scene built on the next line uses.
        Tournament.SetUpQualifierRace();
        PopupManager.instance.enabled = false;
        Cross(RaceScene(Race.raceName), 0, 1, 2, 3);
        Engine.Frames(90);

        // The player's team 0 crossed first and takes the 5 points.
        Assert.Equal(5, Tournament.teams[0].points);
        // The rival's race stays lost although a race against overworld ducks was just won, and
        // the rival is not queued as a recruit.
        Assert.Equal(SaveData.RaceState.RacedAndLost, SaveData.GetOverworldArea(WorldMap.Area.SpringMeadows).raceStates[2]);
        Assert.Empty(RecruitQueue.Get());
    }

    // The "Tournament" scene's main page: the three buttons, the ticks on them, and the race button.
    static Tournament TournamentScene()
    {
        // The tournament page is built with a time manager from FlockTests.
        FlockTests.MakeTimeManager(12);
        var go = Go("Tournament", null, false);
        var tournament = go.AddComponent<Tournament>();
        tournament.title = Text(go.transform);
        // Each button gets its Text child first, then the Shine child, then the tick when one is
        // given, so the tick is always child 2; the lines after the four buttons rely on this.
        Transform Button(string name, string tick)
        {
            var button = Add<ButtonMivoza>(name, go.transform);
            button.gameObject.AddComponent<Image>();
            Text(button.transform);
            var shine = button.gameObject.AddComponent<ShineWipe>();
            shine.image = Add<Image>("Shine", button.transform);
            if (tick != null) Add<Image>(tick, button.transform);
            return button.transform;
        }
        tournament.qualifierButton = Button("Qualifiers", "Qualifiers tick");
        tournament.championButton = Button("Champion", "Champion tick");
        tournament.exitButton = Button("Exit", null);
        tournament.raceButton = Button("Race", null);
        tournament.raceButton.gameObject.AddComponent<CanvasGroup>();
        tournament.qualifiersTick = tournament.qualifierButton.GetChild(2).gameObject;
        tournament.championRaceTick = tournament.championButton.GetChild(2).gameObject;
        tournament.raceContainers = new Transform[0];
        tournament.raceCapsules = new RaceCapsule[0];
        tournament.championVoiceLines = new Tournament.ChampionVoiceLine[0];
        // The test adds the ChampionButton listener itself, so invoking onClick later calls it.
        tournament.championButton.GetComponent<ButtonMivoza>().onClick.AddListener(tournament.ChampionButton);
        go.SetActive(true);
        // One frame so the page's first-frame setup has run before the tests read the buttons.
        Engine.Frame();
        return tournament;
    }

    [Fact]
    public void AnAreasTicketItemUnlocksItsQualifiers()
    {
        // Volcano Town with no ticket in the fresh profile, so the qualifier button is not
        // interactable.
        SaveData.profile.currentArea = WorldMap.Area.VolcanoTown;
        Assert.False(TournamentScene().qualifierButton.GetComponent<ButtonMivoza>().interactable);

        // The skydive's prize: the area's ticket as an item.
        Inventory.AddItem(SpecialItem.TournamentTicketForArea(WorldMap.Area.VolcanoTown));

        // A second page is built after the ticket item is added, and this time its qualifier
        // button is open.
        Assert.True(TournamentScene().qualifierButton.GetComponent<ButtonMivoza>().interactable);
        // The ticket only counts for the area it names; Spring Meadows' collected flag stays
        // unset.
        Assert.False(SaveData.GetOverworldArea(WorldMap.Area.SpringMeadows).collectedTournamentTicket);
    }

    [Fact]
    public void TheChampionButtonAfterTheVolcanoTownQualifiersHasNoChampionToRace()
    {
        SaveData.profile.currentArea = WorldMap.Area.VolcanoTown;
        var area = SaveData.GetOverworldArea(WorldMap.Area.VolcanoTown);
        // The ticket and the qualifiers are both done in Volcano Town before the page is built.
        area.collectedTournamentTicket = area.beatenTournamentQualifiers = true;
        var tournament = TournamentScene();

        // The prize reveal brings the winner back here, with the champion button open.
        tournament.championButton.GetComponent<ButtonMivoza>().onClick.Invoke();
        // Time for a champion race to start, if the button were going to start one.
        Engine.Frames(60);
        Assert.False(Tournament.inChampionRace);
        // Neither the champion race nor a champion win comes from this button in Volcano Town.
        Assert.False(area.beatenTournamentChampion);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void WinningTheChampionRaceMarksTheChampionAndGivesTheTrophy(bool win)
    {
        var area = SaveData.GetOverworldArea(WorldMap.Area.SpringMeadows);
        // Spring Meadows with the ticket collected and the qualifiers beaten, so the champion
        // button leads on to the champion reveal.
        area.collectedTournamentTicket = area.beatenTournamentQualifiers = true;
        var tournament = TournamentScene();

        tournament.championButton.GetComponent<ButtonMivoza>().onClick.Invoke();
        // Fails if the Champion Reveal scene has not loaded within 300.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Champion Reveal", 300));

        // The pre-race screen goes on to the race, where the champion's track is loaded.
        var race = RaceScene("SpringMeadowsRaceT");
        // Only two crossings: on a win the player is first, otherwise racer 1 is.
        Cross(race, win ? new[] { 0, 1 } : new[] { 1, 0 });

        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Race Results", 600));
        // The champion race flag is cleared once the results scene is reached, whether the race
        // was won or lost.
        Assert.False(Tournament.inChampionRace);
        Assert.Equal(win, area.beatenTournamentChampion);
        // The trophy is special item 0, found once in the saved file after a win and not at all
        // after a loss.
        Assert.Equal(win ? 1 : 0, SavedCount(Saved(), new SpecialItem(0)));
    }

    // The "Final Race" scene: the player's duck, the Fire Duck on its path, the start and finish lines, the position badge.
    static FinalRace FinalRaceScene(float fireDuckPathLength)
    {
        // Loading the scene destroys the objects that were not kept across loads, the
        // constructor's popup manager among them, which is why a new one is made after the frame.
        SceneManager.LoadScene("Final Race");
        Engine.Frame();
        PopupManager.instance = new GameObject("Popup Manager").AddComponent<PopupManager>();
        PopupManager.instance.enabled = false;   // the intro popup waits in the queue; time runs as after its countdown
        // The DNN transition prefab with its background, logo and sound, registered through
        // CachedPrefab.
        var dnn = PrefabRoot("DNN Transition");
        var transition = dnn.AddComponent<DnnTransition>();
        (transition.bg, transition.logo, transition.soundEffect) = (Add<Image>("Bg", dnn.transform), Add<Image>("Logo", dnn.transform), new AudioClip());
        CachedPrefab("DNN Transition", dnn);

        // As in the race scene, the camera that carries FinalRace wakes only after its fields are
        // wired.
        var camera = Go("Main Camera", null, false);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        var finalRace = camera.AddComponent<FinalRace>();
        // The player is a Rigidbody with a BoxCollider; the tests pass that collider to Contact
        // with the finish line.
        finalRace.duckRb = Add<Rigidbody>("Player");
        finalRace.duckRb.gameObject.AddComponent<BoxCollider>();
        // The player's DuckAnimation comes from a separate avatar, and the loss test calls
        // ExpressionComplete on it.
        finalRace.playerDuckAnimation = DuckAvatar(null).duckAnimation;
        var fireDuck = Go("Fire Duck", null, false);
        // The Fire Duck's avatar is nested under "Float" and "Tilt" children.
        DuckAvatar(Go("Tilt", Go("Float", fireDuck.transform).transform).transform);
        finalRace.fireDuck = fireDuck.AddComponent<FireDuck>();
        (finalRace.fireDuck.fireRenderers, finalRace.fireDuck.flippedFireRenderers, finalRace.fireDuck.glowMaterial) = (new Renderer[0], new Renderer[0], new Material());
        fireDuck.SetActive(true);
        // The path length sets how far the Fire Duck has to go: 100 in the win test, 4 in the loss
        // test.
        finalRace.fireDuckPath = Road("Fire Duck Path", null, fireDuckPathLength);
        var canvas = Add<Canvas>("Canvas");
        finalRace.positionIndicator = Go("Position", canvas.transform);
        Text(finalRace.positionIndicator.transform);
        // The start line exists in the scene but FinalRace holds no reference to it.
        Add<StartLine>("Start line").confettis = new ParticleSystem[0];
        finalRace.finishLine = Add<FinishLine>("Finish line");
        // The finish line's collider, marked as the final race's line just below.
        finalRace.finishLine.gameObject.AddComponent<BoxCollider>();
        (finalRace.finishLine.finalRace, finalRace.finishLine.confettis) = (true, new ParticleSystem[0]);
        camera.SetActive(true);
        return finalRace;
    }

    [Fact]
    public void TheFinalRaceIsWonByCrossingTheFinishLineFirst()
    {
        // A 100-long path, so after 60 frames the Fire Duck has not reached its end and the player
        // can still win.
        var finalRace = FinalRaceScene(100);
        Engine.Frames(60);

        // The player touches the finish line first.
        Contact(finalRace.duckRb.GetComponent<Collider>(), finalRace.finishLine.GetComponent<Collider>());

        // A win loads the Intro News Studio scene.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Intro News Studio", 600));
        // The news transition plays its reveal half and clears its own block.
        Assert.True(Engine.RunUntil(() => !UnityEngine.Object.FindObjectOfType<DnnTransition>(), 120));
        // The win sets IntroCutscene.ending, which the constructor cleared.
        Assert.True(IntroCutscene.ending);
        // The final race counts as beating Volcano Interior's champion.
        Assert.True(SaveData.GetOverworldArea(WorldMap.Area.VolcanoInterior).beatenTournamentChampion);
    }

    [Fact]
    public void TheFinalRaceIsLostWhenTheFireDuckReachesTheEndOfItsPathFirst()
    {
        // A path only 4 long: within 300 frames the Fire Duck reaches its end and the race is
        // lost.
        var finalRace = FinalRaceScene(4);
        Engine.Frames(300);

        // The race is over: crossing the line now wins nothing, and the sad look's end reloads the scene.
        Contact(finalRace.duckRb.GetComponent<Collider>(), finalRace.finishLine.GetComponent<Collider>());
        // The crossing after the loss is given time to act, and the champion flag stays unset.
        Engine.Frames(200);
        Assert.False(SaveData.GetOverworldArea(WorldMap.Area.VolcanoInterior).beatenTournamentChampion);
        finalRace.playerDuckAnimation.ExpressionComplete();   // the animation event at the end of the clip
        // Unity's bool conversion on the component turns false once it is destroyed, which is how
        // the scene reload is detected.
        Assert.True(Engine.RunUntil(() => !finalRace, 600));
        // The reload brings back the same Final Race scene, and the ending flag stays off.
        Assert.Equal("Final Race", SceneManager.GetActiveScene().name);
        Assert.False(IntroCutscene.ending);
    }

    [Fact]
    public void AQualifierRaceIsSetUpFromTheAreaTableAndAReplayPaysTheSmallPrize()
    {
        // Quackbeard's Cove, four teams of three ducks each, and current race id 2.
        SaveData.profile.currentArea = WorldMap.Area.QuackbeardsCove;
        Tournament.teams = Enumerable.Range(0, 4).Select(t => new Tournament.Team
        {
            ducks = Enumerable.Range(0, 3).Select(d => NewDuck($"T{t}D{d}")).ToArray()
        }).ToArray();
        Tournament.currentRaceId = 2;

        Tournament.SetUpQualifierRace();

        // The race id and the track name come from the area's table for race id 2.
        Assert.Equal(3, Race.id);
        Assert.Equal("QuackbeardsCoveRaceC", Race.raceName);
        // Race id 2 picks each team's third duck: teams 1 to 3 give the enemies, and team 0's
        // becomes the player's main duck.
        Assert.Equal(Tournament.teams.Skip(1).Select(t => t.ducks[2]), Race.enemyDucks);
        Assert.Same(Tournament.teams[0].ducks[2], SaveData.profile.mainDuck);
        // The prize list is the same object as the qualifier table's own prizes, not a copy.
        Assert.Same(Tournament.GetQualifierRaces().prizes, PrizeRevealManager.prizes);
        Assert.Equal(200, ((CurrencyItem)PrizeRevealManager.prizes[0].item).stackCount);

        // Qualifiers already beaten make the next set-up a replay.
        SaveData.GetOverworldArea(WorldMap.Area.QuackbeardsCove).beatenTournamentQualifiers = true;
        Tournament.SetUpQualifierRace();

        var replayPrize = Assert.Single(PrizeRevealManager.prizes);
        // A replay pays a single prize of 100 currency item 0 in place of the table's 200.
        Assert.Equal((0, 100), (replayPrize.item.id, ((CurrencyItem)replayPrize.item).stackCount));
    }

    [Fact]
    public void TeamNamesJoinAnOpeningWordAndAnEndingWord()
    {
        // 200 generated names are enough to check both the format and the variety.
        var names = Enumerable.Range(0, 200).Select(_ => TeamNameGenerator.GenerateName()).ToList();

        // Each name is exactly one of ten opening words, a space, and one of ten ending words.
        Assert.All(names, n => Assert.Matches(@"^(Quacking|Speedy|Waddling|Fluffy|Soaring|Dazzling|Golden|Lucky|Ribbon|Thunder) (Trio|Adventurers|Champions|Drifters|Racers|Voyagers|Warriors|Sprinters|Navigators|Winners)$", n));
        // More than 20 distinct names out of the 100 possible pairs, so the choice is not fixed.
        Assert.True(names.Distinct().Count() > 20);
    }

    // Spring Meadows' post-tournament cutscene: Tenzing hidden until it plays, and the bramble clip's container.
    static SpringMeadowsPostTournamentCutscene PostTournamentCutsceneInScene()
    {
        // Built inactive so the cutscene wakes only once its NPC, clip container and champion are
        // wired.
        var cutscene = Go("Cutscene", null, false);
        var postTournament = cutscene.AddComponent<SpringMeadowsPostTournamentCutscene>();
        (postTournament.area, postTournament.clearObstacle) = (WorldMap.Area.SpringMeadows, true);
        (postTournament.npcToHide, postTournament.animationContainer, postTournament.machete) = (Go("Bramble guard"), Go("Bramble clip", null, false), Go("Machete").transform);
        // Tenzing's object stays inactive, hidden until the cutscene shows it.
        var champion = Go("Champion", null, false);
        var avatar = DuckAvatar(champion.transform);
        var icon = Go("Talk icon", champion.transform);
        // The talk icon's inner image sits under "Bubble" and "Float" children.
        Add<Image>("Inner", Go("Float", Go("Bubble", icon.transform).transform).transform);
        postTournament.championDuck = champion.AddComponent<OverworldNpcDuck>();
        var npc = postTournament.championDuck;
        (npc.npcName, npc.sceneName, npc.duck, npc.npcRig, npc.overheadIcon) = ("Tenzing", "Spring Meadows", new Duck(), avatar.transform, icon.transform);
        (npc.headRenderer, npc.neutralMouthSprites, npc.interactTriggerRadius) = (Add<SkinnedMeshRenderer>("Head", champion.transform), new[] { new Texture2D(1, 1) }, Go("Talk ring", champion.transform));
        // The talk ring's SphereCollider is the champion's interaction trigger.
        npc.interactTriggerRadius.AddComponent<SphereCollider>();
        // Two voice clips, each with its own AudioClip.
        npc.voiceClips = new[] { new VoiceClip { clip = new AudioClip() }, new VoiceClip { clip = new AudioClip() } };
        // Activation starts the cutscene's own checks of the area's state.
        cutscene.SetActive(true);
        return postTournament;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TheDemoEndsAtTheFirstBeatenChampion(bool alreadyViewed)
    {
        Demo.isDemo = true;
        PopupManager.instance.enabled = false;
        var area = SaveData.GetOverworldArea(WorldMap.Area.SpringMeadows);
        // The champion is beaten, and the viewed flag is set from the test data.
        area.beatenTournamentChampion = true;
        area.postTournamentCutsceneViewed = alreadyViewed;

        PostTournamentCutsceneInScene();
        // Twenty frames let the cutscene's checks run.
        Engine.Frames(20);

        // The viewed flag is set in both cases.
        Assert.True(area.postTournamentCutsceneViewed);
        // The end-of-demo popup is queued only the first time; with the cutscene already viewed
        // nothing is queued.
        Assert.Equal(alreadyViewed ? 0 : 1, PopupManager.QueueCount<EndOfDemo>());
        // The demo queues no recruit.
        Assert.Empty(RecruitQueue.Get());
    }

    [Fact]
    public void AfterTheTournamentTheBeatenChampionTalksClearsTheBramblesAndIsQueuedToJoinTheFlock()
    {
        // Boot starts the game from the "Spring Meadows" scene with the game's assembly.
        Engine.Boot(typeof(Race).Assembly, "Spring Meadows");   // the game's start, with its music player
        // The profile and inventory are set again after Boot, so the test works on a new profile.
        SaveData.profile0 = SaveData.profile = new SaveData.Profile { currentArea = WorldMap.Area.SpringMeadows };
        Inventory.ForceLoad();
        var area = SaveData.GetOverworldArea(WorldMap.Area.SpringMeadows);
        area.beatenTournamentChampion = true;
        // The overworld manager is built inactive and woken once its area and NPC container are
        // set.
        var overworld = Go("Overworld Manager", null, false);
        var overworldManager = overworld.AddComponent<OverworldManager>();
        (overworldManager.area, overworldManager.npcsContainer) = (WorldMap.Area.SpringMeadows, Go("NPCs"));
        overworldManager.characterNpcs = new();
        overworld.SetActive(true);
        Go("NPC Manager").AddComponent<OverworldNpcManager>();
        Go("Event System").AddComponent<UnityEngine.EventSystems.EventSystem>();
        // The dialogue prefabs from OverworldTests, which the talk below needs.
        OverworldTests.DialoguePrefabs();
        // Both smoke prefabs are registered as empty roots under their names.
        foreach (var smoke in new[] { "Smoke Particles", "Smoke Particles Small" }) CachedPrefab(smoke, PrefabRoot(smoke));
        NotificationsManagerKept();
        // The player's overworld duck, placed at (5, 0, 0).
        var movement = OverworldTests.OverworldDuck(new Vector3(5, 0, 0));
        var hudObject = Go("HUD", null, false);
        var hud = hudObject.AddComponent<OverworldHUD>();
        (hud.overworldPanel, hud.flockPanel, hud.playerOverheadIcon) = (Go("Overworld", hudObject.transform), Go("Flock", hudObject.transform), Go("Icon", hudObject.transform));
        // One RopeAnimationUI serves as the menu, close and main panel, so PanelHeight reads the
        // position of all three.
        hud.menuPanelAnimation = hud.closePanelAnimation = hud.mainPanelAnimation = Add<RopeAnimationUI>("Panel", hudObject.transform);
        var travel = new HUD.PanelButton { buttonType = HUD.ButtonType.Travel, buttonMivoza = Add<ButtonMivoza>("Travel", hud.mainPanelAnimation.transform), alertIcon = Go("Alert", hudObject.transform) };
        (hud.panelButtons, hud.menuAlertIcon, hud.speechBubbleContainer) = (new[] { travel }, Go("Menu alert", hudObject.transform), Go("Speech bubbles", hudObject.transform).transform);
        hud.darkCover = Add<ButtonMivoza>("Dark cover", hudObject.transform);
        Go("Icon image", hud.playerOverheadIcon.transform);
        hud.bgBlur = Add<CanvasGroup>("Blur", hudObject.transform);
        hud.coinCounter = Add<CoinCounter>("Coins", hudObject.transform);
        (hud.coinCounter.coinPanel, hud.coinCounter.coinCountText) = (Add<RopeAnimationUI>("Coin panel", hudObject.transform).gameObject, Text(hudObject.transform));
        hudObject.SetActive(true);
        // The panel's local y, used to tell whether the HUD is shown (near 0) or moved away (above
        // 100).
        float PanelHeight() => hud.menuPanelAnimation.transform.localPosition.y;

        var cutscene = PostTournamentCutsceneInScene();
        // Two frames are enough for the recruit to be queued and the duck's movement disabled.
        Engine.Frames(2);

        // Tenzing is queued once, with area race id -1.
        var recruit = Assert.Single(RecruitQueue.Get());
        Assert.Equal(("Tenzing", -1), (recruit.duck.name, recruit.areaRaceId));
        Assert.True(area.postTournamentCutsceneViewed);
        // The player's duck cannot move while the cutscene runs.
        Assert.Equal(OverworldDuckMovement.State.Disabled, movement.state);

        // Tenzing's shipped lines, each read out and then moved on with Select.
        Assert.True(Engine.RunUntil(() => Dialogue.showing, 600));
        // The shown line is the text in the dialogue's one CanvasGroup without a Button.
        string Said() => Dialogue.instance.GetComponentsInChildren<CanvasGroup>().Single(g => !g.GetComponent<Button>()).GetComponentInChildren<TextMeshProUGUI>().text;
        // Each line of the dialogue file is split on '|' and its second field is taken, so every
        // line needs at least one '|'.
        var lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "Dialogue/Overworld/Spring Meadows/Tenzing.txt")).Select(l => l.Split('|')[1]);
        foreach (var line in lines)
        {
            // Waits until the shown text begins with the file's line and has stopped scrolling,
            // before pressing Return to go on.
            Assert.True(Engine.RunUntil(() => Said().StartsWith(line) && !Dialogue.IsTextScrolling(), 600));
            Engine.Frames(40);
            Assert.True(PanelHeight() > 100);                  // the HUD is out of sight while they talk
            // Return moves the dialogue on to the next line.
            Keyboard.Press(KeyCode.Return);
        }
        // After the last line the bramble clip's container is shown, and the guard NPC is hidden.
        Assert.True(Engine.RunUntil(() => cutscene.animationContainer.activeSelf, 300));
        Assert.False(cutscene.npcToHide.activeSelf);

        // The bramble clip's animation events, sent one by one as the clip plays.
        foreach (Action clipEvent in new Action[] { () => cutscene.BrambleHit(0), cutscene.BrambleSlice, cutscene.BrambleExplosion, cutscene.End })
        {
            // Thirty frames between events, standing in for the gaps in the clip.
            Engine.Frames(30);
            clipEvent();
        }

        // The clip's end wipes back to the area: the champion gone, the duck free, the HUD back and the camera following.
        Assert.True(Engine.RunUntil(() => !cutscene.championDuck.gameObject.activeSelf, 600));
        // The clip container is hidden again once the wipe is done.
        Assert.False(cutscene.animationContainer.activeSelf);
        // The duck can move again and the panel is back within 1 unit of its resting height.
        Assert.True(Engine.RunUntil(() => movement.state == OverworldDuckMovement.State.Running && Math.Abs(PanelHeight()) < 1, 300));
        Assert.True(WorldCamera.instance.enabled);
        // Tenzing is still queued only once; the cutscene's end does not add him again.
        Assert.Single(RecruitQueue.Get());
    }

    [Fact]
    public void ARaceConfigEnemyGetsTheSameStatsFromItsNameOnEveryRun()
    {
        // A RaceConfig with one enemy whose stats come from its level settings and one with custom
        // stats.
        var config = ScriptableObject.CreateInstance<RaceConfig>();
        config.enemies = new List<RaceConfig.Enemy>
        {
            new() { name = "Gale", averageLevel = 20, maxOffset = 5 },
            new() { name = "Set", customStats = true, stats = new Duck.Stats { running = new(33, Duck.Stats.Grade.A) } },
        };

        // Read once, and the values below are checked on this list.
        var ducks = config.enemyDucks;

        // Worked values: what the name "Gale" gives, the same in every process.
        var skills = Enum.GetValues(typeof(Duck.Skill)).Cast<Duck.Skill>();
        // Levels and grades are read per skill in the enum's order; the name "Gale" gives these
        // same values on every run.
        Assert.Equal(new[] { 16, 15, 17, 18, 20, 18, 23 }, skills.Select(s => ducks[0].stats.GetStat(s).level));
        Assert.Equal(new[] { Duck.Stats.Grade.S, Duck.Stats.Grade.B, Duck.Stats.Grade.E, Duck.Stats.Grade.B, Duck.Stats.Grade.C, Duck.Stats.Grade.E, Duck.Stats.Grade.D }, skills.Select(s => ducks[0].stats.GetStat(s).grade));
        // Reading enemyDucks again gives new Duck objects, not the ones read before.
        Assert.NotSame(ducks[0], config.enemyDucks[0]);
        // With customStats set, the given running level of 33 is used as it is.
        Assert.Equal(33, ducks[1].stats.running.level);
    }
}
