/*
 * Drives overworld and mini-game components through a test engine, with no real scenes or shipped
 * prefabs, and checks what they write to the save profile, the inventory, the popup queue and the
 * active scene. xUnit makes a new instance for each test, so the constructor gives each test a
 * fresh storage folder, a fresh Crystal Desert profile, a reloaded inventory and cleared shared
 * statics. Helpers build each component on an inactive object, fill its fields, and only then let
 * it wake. They also register the prefabs the game looks up by name and assemble the overworld
 * duck, HUD, dialogue canvas and mini-game rigs. Tests then call trigger callbacks or press keys
 * directly. They advance time with Engine.Frame, Frames or RunUntil and assert on the state that
 * results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using FishingBeach;
using Mivoza;
using Overworld;
using StandIn;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using Xunit;

public class OverworldTests
{
    /// <summary>
    /// Resource path of Pimples' desert dialogue, without extension. It is read twice in these
    /// tests: as a raw ".txt" file under the build's Resources folder to get the expected lines,
    /// and through ResourcesCache with a "_defeated" suffix to load the file shown after the
    /// balloon is won.
    /// </summary>
    const string Desert = "Dialogue/Overworld/Crystal Desert/PimplesTheClown";

    /// <summary>
    /// Runs before every test, because xUnit constructs the class once per test. Everything reset
    /// here is static, so without it a profile, a transition flag or a context menu from one test
    /// would still be in place in the next.
    /// </summary>
    public OverworldTests()
    {
        // Each test gets a randomly named folder under the temp path, so files written by one test
        // are never seen by another.
        Engine.Reset(Path.Combine(Path.GetTempPath(), "overworld-" + Path.GetRandomFileName()));
        // The current area is the desert, so area-relative checks such as HasDefeated and the
        // bridge gate read the desert's records unless a test changes it.
        SaveData.profile = new SaveData.Profile { currentArea = WorldMap.Area.CrystalDesert };
        // Called after the new profile is assigned, so the inventory loaded here belongs to this
        // test's profile rather than to an earlier one.
        Inventory.ForceLoad();
        // A transition left open by an earlier test would otherwise make duck-state waits such as
        // "Running && !transitioning" hang until they time out.
        Transition.transitioning = false;
        ContextMenuBase.instance = null;
    }

    // Builds a component on an inactive object, so its fields are set before Awake runs on activation.
    static T Make<T>(Action<T> setup = null, GameObject go = null) where T : Component => FlockTests.Make(setup, go);

    /// <summary>
    /// Plain named object. Tests pass active false for parts that must stay hidden, or that must
    /// not wake until their fields are filled.
    /// </summary>
    static GameObject Go(string name = "go", bool active = true)
    {
        var go = new GameObject(name);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Row format, as these strings use it: method|text|answers split by ':'|one action per answer
    /// split by ':'. Conditions take the form Name-argument, and "null" stands for an answer that
    /// has no action.
    /// </summary>
    [Fact]
    public void DialogueRowsBecomeInstructionsWhoseActionsAndConditionsActOnTheProfile()
    {
        // Four rows give four instructions: a question with two answers, a conditional skip of one
        // step, and two plain lines. The last plain line carries a coin action.
        var steps = SerialisedDialogue.ConvertToInstructions(new TextAsset(
            "Show|Want a ride?|Let me fly it!:Not now|Scene-Hot Air Balloon:null\nSkipIf|1|HasDefeated-0\nShow|Beat a racer first.\nShow|Here's your fare.|Thanks!|GiveCoins-10"));

        Assert.Equal(new[] { Dialogue.MethodName.Show, Dialogue.MethodName.SkipIf, Dialogue.MethodName.Show, Dialogue.MethodName.Show },
            steps.Select(s => s.methodName));
        Assert.Equal(new[] { "Let me fly it!", "Not now" }, steps[0].options);
        // "Scene-Hot Air Balloon" parses to a callable action. The literal "null" leaves that
        // answer with no action.
        Assert.NotNull(steps[0].actions[0]);
        Assert.Null(steps[0].actions[1]);
        // Answer 0 is listed as a moving answer because its action changes scene. Answer 1 has no
        // action, so it is not listed.
        Assert.Equal(new[] { 0 }, steps[0].moveActionIds);
        // The row "Show|Beat a racer first." gives no answers, and the loader supplies the single
        // "..." answer that continues.
        Assert.Equal(new[] { "..." }, steps[2].options);

        // The skip hangs on the area's race 0 being won, read when the step is reached.
        Assert.Equal(1, steps[1].value);
        // The condition is evaluated when it is called, not when it is parsed. It is false with no
        // race won, true once race 0 is won in the desert, and false again after moving to Spring
        // Meadows, where race 0 has not been won.
        Assert.False(steps[1].condition());
        SaveData.WinRaceAgainstDuck(new Duck { name = "Sandy" }, 0, false);
        Assert.True(steps[1].condition());
        SaveData.profile.currentArea = WorldMap.Area.SpringMeadows;
        Assert.False(steps[1].condition());

        // Invoking the first action of the fourth row adds 10 to a fresh profile's 0 coins.
        steps[3].actions[0]();
        Assert.Equal(10, SaveData.profile.coins);
    }

    /// <summary>
    /// "&amp;&amp;" joins two actions under one answer. A condition such as HasCoins-12 compares
    /// against the coins held at the moment it is checked.
    /// </summary>
    [Fact]
    public void DialogueRowsCombineActionsAndCheckAtTheTimeTheyRun()
    {
        var steps = SerialisedDialogue.ConvertToInstructions(new TextAsset(
            "Show|Take these.|Thanks!|GiveCoins-5&&GiveCoins-7\nGotoIf|3|HasCoins-12\nShow|Bye|Ok:No|Dance:Print-hi"));

        // Coins start at 0, below the 12 the GotoIf needs.
        Assert.False(steps[1].condition());
        // Single confirms that the two actions became one delegate. Running it adds 5 then 7,
        // giving the 12 coins checked next.
        steps[0].actions.Single()();
        Assert.Equal(12, SaveData.profile.coins);
        // The same parsed condition now passes, because the profile changed after parsing.
        Assert.True(steps[1].condition());
        Assert.Null(steps[2].actions[0]);            // an unknown action is logged and left out
        Assert.NotNull(steps[2].actions[1]);
        // Neither "Dance" nor "Print-hi" changes scene, so no answer is marked as moving.
        Assert.Empty(steps[2].moveActionIds);

        // A blank row (a trailing newline) names no method and stops the load.
        Assert.ThrowsAny<ArgumentException>(() => SerialisedDialogue.ConvertToInstructions(new TextAsset("Show|Hi\n")));
    }

    /// <summary>
    /// Suffixes are kept per NPC name. Incrementing a fresh name gives "_1" and then "_2". After a
    /// lost ticket sets "_rematch", incrementing leaves it unchanged. A name never touched has an
    /// empty suffix.
    /// </summary>
    [Fact]
    public void AnNpcsDialogueFileSuffixCountsUpOnlyFromANumber()
    {
        OverworldNpcManager.IncrementDialogueFileNameIdForNpc("Laura");
        Assert.Equal("_1", OverworldNpcManager.GetDialogueFileSuffixForNpc("Laura"));
        OverworldNpcManager.IncrementDialogueFileNameIdForNpc("Laura");
        Assert.Equal("_2", OverworldNpcManager.GetDialogueFileSuffixForNpc("Laura"));

        // The lost ticket switches Shivers to the rematch dialogue before the increment. The
        // assert after the increment shows the increment has no effect on a non-numeric suffix.
        SaveData.LoseTournamentTicket("Shivers");
        OverworldNpcManager.IncrementDialogueFileNameIdForNpc("Shivers");
        Assert.Equal("_rematch", OverworldNpcManager.GetDialogueFileSuffixForNpc("Shivers"));
        Assert.Equal("", OverworldNpcManager.GetDialogueFileSuffixForNpc("Pat"));
    }

    /// <summary>
    /// Desert bridge in its broken layout: blocker and broken span active, fixed span and its
    /// collider inactive. The component then flips these on waking if the profile says the bridge
    /// is fixed.
    /// </summary>
    static CrystalDesertBrokenBridge Bridge() => Make<CrystalDesertBrokenBridge>(b =>
    {
        b.blocker = Go("blocker");
        b.brokenBridge = Go("broken");
        b.fixedBridge = Go("fixed", false);
        b.fixedBridgeColliders = new List<GameObject> { Go("collider", false) };
        b.bridgeAnimator = Go("animator").AddComponent<Animator>();
    });

    /// <summary>
    /// Lava gate with its obstacle and trigger active. A hidden cutscene avatar is included because
    /// the component takes one.
    /// </summary>
    static LavaStreamBlock Lava() => Make<LavaStreamBlock>(l =>
    {
        l.lavaStreamMeshRenderer = Go("lava").AddComponent<MeshRenderer>();
        l.block = Go("block").AddComponent<NavMeshObstacle>();
        l.trigger = Go("trigger").AddComponent<BoxCollider>();
        l.cutsceneDuckAvatar = Go("cutscene duck", false).AddComponent<Avatar>();
    });

    /// <summary>
    /// Each gate reads its flag as it is built. Those made before the flags change keep the closed
    /// layout, while those made after it open.
    /// </summary>
    [Fact]
    public void AreaGatesOpenOnlyWhenTheirProfileFlagSaysSo()
    {
        var shut = Bridge();
        Engine.Frame();
        // A GameObject in a Unity assert is tested for existence. True means the blocker is still
        // there, and the false assert later means it was destroyed.
        Assert.True(shut.blocker);
        Assert.True(shut.brokenBridge.activeSelf);
        Assert.False(shut.fixedBridge.activeSelf);
        Assert.False(shut.fixedBridgeColliders[0].activeSelf);
        var lava = Lava();
        // These lava asserts run before any frame. With the flag false, nothing has been turned
        // off.
        Assert.True(lava.block.gameObject.activeSelf);
        Assert.True(lava.trigger.gameObject.activeSelf);

        SaveData.profile.hasFixedCrystalDesertBridge = true;
        SaveData.profile.hasSolidifiedLavaStream = true;
        var open = Bridge();
        lava = Lava();
        Engine.Frame();
        // The blocker of the bridge built after the flag is set has been destroyed, not merely
        // hidden.
        Assert.False(open.blocker);
        Assert.False(open.brokenBridge.activeSelf);
        Assert.True(open.fixedBridge.activeSelf);
        Assert.True(open.fixedBridgeColliders[0].activeSelf);
        // The lava's obstacle and trigger objects are deactivated once the stream is solid, which
        // opens the path through it.
        Assert.False(lava.block.gameObject.activeSelf);
        Assert.False(lava.trigger.gameObject.activeSelf);

        // Seen from Sunflower Ravine the bridge counts as fixed without the flag.
        SaveData.profile.hasFixedCrystalDesertBridge = false;
        SaveData.profile.currentArea = WorldMap.Area.SunflowerRavine;
        // No frame is run between building and asserting, so the area check takes effect as the
        // component is made.
        Assert.True(Bridge().fixedBridge.activeSelf);
    }

    /// <summary>
    /// Builds one buried spot of any kind with its own trigger box, a chest holding a lid, and a
    /// shovel. Reflection lets one helper fill the same-named "chest" and "shovelObject" fields on
    /// the three buried types. The chest starts active, so any hiding seen later is the component's
    /// doing.
    /// </summary>
    static T Buried<T>() where T : MonoBehaviour
    {
        var go = Go(typeof(T).Name);
        go.AddComponent<BoxCollider>();
        var chest = Go("chest");
        chest.AddComponent<BoxCollider>();
        Go("lid").transform.SetParent(chest.transform);
        return Make<T>(b =>
        {
            typeof(T).GetField("chest").SetValue(b, chest);
            typeof(T).GetField("shovelObject").SetValue(b, Go("shovel"));
        }, go);
    }

    /// <summary>
    /// Calls the enter callback registered on the trigger's object directly, instead of waiting for
    /// physics to report contact. Other is the collider passed as entering.
    /// </summary>
    static void Enter(Component trigger, Collider other) => trigger.GetComponent<CollisionHelper.TriggerEnterDetector>().action(other);

    /// <summary>
    /// Hunt progress 2 with the two special items makes the map the live stage. The clue only
    /// answers at progress 0, and the chest only shows from progress 3. Digging is possible only
    /// after the player's collider enters the live spot, and one dig moves progress to 3 and closes
    /// that spot.
    /// </summary>
    [Fact]
    public void TheTreasureHuntDigsOnlyTheStageItsProgressAndItemsAllow()
    {
        Assert.False(TreasureHunt.CanDig());
        SaveData.profile.quackbeardsCoveTreasureHuntProgress = 2;
        Inventory.AddItem(new SpecialItem(15));
        Inventory.AddItem(new SpecialItem(17));
        // The scene holds an overworld duck and an inactive context menu set as the shared menu
        // instance before the hunt wakes.
        Go("duck").AddComponent<OverworldDuckMovement>();
        ContextMenuBase.instance = Go("menu", false).AddComponent<ContextMenu>();
        var hunt = Make<TreasureHunt>(h =>
        {
            h.buriedClue = Buried<BuriedTreasureHuntClue>();
            h.buriedMap = Buried<BuriedTreasureHuntMap>();
            h.buriedTreasure = Buried<BuriedTreasure>();
        });
        var player = Go("player").AddComponent<BoxCollider>();
        // The tag is what separates the player from the untagged "npc" collider used below. That
        // collider enters the same spot and is ignored.
        player.gameObject.tag = "Player";

        Assert.True(hunt.buriedMap.GetComponent<Collider>().enabled);
        Assert.False(hunt.buriedClue.GetComponent<Collider>().enabled);
        Assert.False(hunt.buriedMap.chest.activeSelf);              // the chest shows from progress 3

        // Progress is 2, so entering the clue's trigger does nothing, and CanDig stays false.
        Enter(hunt.buriedClue, player);                          // the clue stage is over (progress 0 only)
        Enter(hunt.buriedMap, Go("npc").AddComponent<BoxCollider>());   // only the player digs
        Assert.False(TreasureHunt.CanDig());

        Enter(hunt.buriedMap, player);
        // Only the player entering the map at progress 2 enables digging.
        Assert.True(TreasureHunt.CanDig());
        TreasureHunt.Dig();
        Assert.Equal(3, SaveData.profile.quackbeardsCoveTreasureHuntProgress);
        // After the dig the map's spot is no longer diggable and its collider is off, so it cannot
        // be entered again.
        Assert.False(hunt.buriedMap.diggable);
        Assert.False(hunt.buriedMap.GetComponent<Collider>().enabled);
        Assert.False(TreasureHunt.CanDig());
        // A second Dig with nothing allowed leaves progress at 3.
        TreasureHunt.Dig();
        Assert.Equal(3, SaveData.profile.quackbeardsCoveTreasureHuntProgress);
    }

    // The overworld duck as an area scene holds it: agent, movement and main duck on one object tagged Player, its body
    // (the rigidbody) riding above the agent and its avatar as children; the main camera with the world camera framing it.
    internal static OverworldDuckMovement OverworldDuck(Vector3 at)
    {
        var go = Go("duck", false);
        go.tag = "Player";
        go.transform.position = at;
        var avatar = DuckAvatar(true);
        avatar.transform.SetParent(go.transform);
        avatar.front.head = Go("head").AddComponent<MeshRenderer>();   // where its beak and eyes are drawn
        var body = Go("body").AddComponent<Rigidbody>();
        body.transform.SetParent(go.transform);
        // The rigidbody sits 0.6 above the agent's root.
        body.transform.localPosition = Vector3.up * 0.6f;
        var movement = go.AddComponent<OverworldDuckMovement>();
        (movement.rb, movement.agent, movement.avatar, movement.duckAnimation) = (body, go.AddComponent<NavMeshAgent>(), avatar, avatar.duckAnimation);
        (movement.movementSpeed, movement.accelerationCurve) = (40, new AnimationCurve(new Keyframe(0, 1, 0, 0)));
        (movement.clickParticleEffect, movement.highlightTargetParticleEffect, movement.splashParticleEffect) =
            (Go("click").AddComponent<ParticleSystem>(), Go("target mark").AddComponent<ParticleSystem>(), Go("splash").AddComponent<ParticleSystem>());
        movement.splashTrail = Go("trail").AddComponent<UnityEngine.VFX.VisualEffect>();
        go.AddComponent<BoxCollider>();
        var mainDuck = go.AddComponent<OverworldMainDuck>();
        (mainDuck.headRenderer, mainDuck.talkingMouthSprites) = (Go("beak").AddComponent<SkinnedMeshRenderer>(), new[] { new Texture2D(1, 1) });
        // Disabled before activation, so the main-duck component never runs its own start-up.
        // Other code reaches only the fields set here.
        mainDuck.enabled = false;                  // where it spawns is the area loader's part; its avatar and beak are used
        // Activated last, after the agent, movement, collider and main duck are all attached and
        // filled.
        go.SetActive(true);
        var camera = Go("camera", false);
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        // One camera zone, a 100-unit cube centred on the origin, so every position used by these
        // tests lies inside it.
        Make<WorldCamera>(w => (w.target, w.zones) = (go.transform, new List<WorldCamera.Zone> { new() { bounds = new Bounds(Vector3.zero, Vector3.one * 100) } }), camera);
        return movement;
    }

    /// <summary>
    /// Registers the two prefabs the item-gained popup instantiates by name. The items passed form
    /// the table of item types it can show, with the icon and text colour for each.
    /// </summary>
    static void ItemGainedPrefabs(params ItemGained.Item[] items)
    {
        Prefab("Simple Canvas", Go("Simple Canvas").AddComponent<Canvas>().gameObject);
        var gained = Go("Item Gained");
        Prefab("Item Gained", Make<ItemGained>(i =>
        {
            (i.icon, i.text, i.canvasGroup) = (Child<UnityEngine.UI.RawImage>(gained, "icon"), Child<TMPro.TextMeshProUGUI>(gained, "text"), gained.AddComponent<CanvasGroup>());
            i.items = items;
        }, gained).gameObject);
    }

    [Fact]
    public void AFishHookedWithTheRodAtTheSpotGoesInTheBagAndTheRecords()
    {
        // Boots the Fishing Beach scene, which resets the profile and inventory again. Adding the
        // rod must come after this call.
        BootMiniGame("Fishing Beach");
        Inventory.AddItem(new SpecialItem(1));                    // the rod
        var duck = OverworldDuck(Vector3.zero);
        var icon = Go("Overhead Icon Canvas");
        icon.AddComponent<Canvas>();
        var container = Go("container");
        container.transform.SetParent(icon.transform);
        // Overhead icon prefab: a canvas with a container child holding the icon image. Its canvas
        // group lives on the root.
        Prefab("Overhead Icon Canvas", Make<OverheadIcon>(o => (o.container, o.canvasGroup, o.icon) = (container.transform, icon.AddComponent<CanvasGroup>(), Child<UnityEngine.UI.Image>(container, "icon")), icon).gameObject);
        ItemGainedPrefabs(new ItemGained.Item { itemType = ItemGained.ItemType.Blighter });
        var hook = Go("hook");
        Child<SpriteRenderer>(hook, "hook sprite");
        var hooked = Go("hooked fish");
        Child<SpriteRenderer>(hooked, "fish sprite");
        var jumping = Go("jumping fish");
        jumping.AddComponent<Animator>();
        Go("fish").transform.SetParent(jumping.transform);
        // The bite curve runs from (0,0) to (1,1) with slope 1 at both keys, a straight ramp.
        var manager = Make<FishingManager>(m =>
        {
            (m.fishingRodLine, m.fishingRodTip, m.fishingRodHookEnd) = (Go("line").AddComponent<LineRenderer>(), Go("tip").transform, hook.transform);
            (m.fishBiteAnimationCurve, m.hookedFishPrefab, m.jumpingFishPrefab) = (new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1)), hooked, jumping);
            m.fishSprites = Enumerable.Range(0, 5).Select(_ => new Sprite()).ToList();
        });
        var spot = Make<FishingSpot>(s =>
        {
            (s.type, s.interactTrigger, s.highlight) = (FishingSpot.FishingSpotType.Rod, Go("spot trigger").AddComponent<BoxCollider>(), Go("highlight").AddComponent<DrawHighlight>());
            // Weights 0 and 1 leave type 2 as the only fish that can be picked, so the catch is
            // predictable.
            s.catchableFish = new List<FishingSpot.FishingSpotFishStat> { new() { type = 4, weightedProbability = 0 }, new() { type = 2, weightedProbability = 1 } };
            (s.hookedFishPositionMarker, s.mashIconParent, s.mashIconOn, s.mashIconOff) = (Go("marker"), Go("mash"), Go("mash on"), Go("mash off"));
            s.mashIconOn.AddComponent<SpriteRenderer>();
            s.mashIconOff.AddComponent<SpriteRenderer>();
            // With the spot at (3,0,2), this offset puts the fishing place at (3,0,1), the
            // position checked once fishing starts.
            s.fishingPositionOffset = new Vector3(0, 0, -1);
        });
        spot.transform.position = new Vector3(3, 0, 2);
        // Two frames let the freshly woken manager, spot and duck finish starting before the duck
        // enters the ring.
        Engine.Frames(2);

        Enter(spot.interactTrigger, duck.GetComponent<Collider>());   // the duck walks into the spot's ring
        // RunUntil advances frames until the condition holds or the frame budget runs out. The
        // assert needs it to return true, and here the icon must show within 60 frames.
        Assert.True(Engine.RunUntil(() => spot.overheadIcon, 60));
        Keyboard.Press(KeyCode.Return);
        Assert.True(Engine.RunUntil(() => manager.fishing, 300));     // walked to the spot's fishing place first
        Assert.True(Vector3.Distance(duck.agent.transform.position, new Vector3(3, 0, 1)) < 0.5f);
        Assert.True(Engine.RunUntil(() => spot.rodFishingState == FishingSpot.RodFishingState.Bite, 900));
        Keyboard.Press(KeyCode.Return);
        Assert.True(Engine.RunUntil(() => manager.fighting, 5));
        // At most 40 presses, each 10 frames apart, stopping as soon as the fight ends. This gives
        // the fish up to 400 frames to give in.
        for (int i = 0; i < 40 && manager.fighting; i++)               // tapped until the fish gives in (its id in seconds)
        {
            Keyboard.Press(KeyCode.Return);
            Engine.Frames(10);
        }
        // Ending the fight does not put the fish in the bag at once. It arrives some frames later,
        // which the next wait allows for.
        Assert.False(Inventory.ContainsItem(new Fish(2, 1)));
        Assert.True(Engine.RunUntil(() => Inventory.ContainsItem(new Fish(2, 1)), 300));

        Assert.Equal(1, Inventory.GetCount(new Fish(2, 1)));
        // The catch is recorded in both id lists. The Blighter item registered above is shown, and
        // its flag is set.
        Assert.Equal(new[] { 2 }, SaveData.profile.fishCaught);
        Assert.Equal(new[] { 2 }, SaveData.profile.fishingIds);
        Assert.True(SaveData.profile.caughtBlighter);
        // After the catch the manager returns to a state where a new cast is allowed.
        Assert.True(Engine.RunUntil(() => manager.canFish, 300));
    }

    // The area HUD as far as hiding and showing it goes: its rope panels, coin panel and blurred background.
    static T Hud<T>() where T : HUD
    {
        RopeAnimationUI Rope(string name) => Go(name).AddComponent<RopeAnimationUI>();
        // The HUD object is never activated, so the HUD's own Awake and Update don't run. Code
        // under test reaches these panels only through the instance field each test assigns.
        var hud = Go("hud", false).AddComponent<T>();
        (hud.menuPanelAnimation, hud.closePanelAnimation, hud.mainPanelAnimation) = (Rope("menu"), Rope("close"), Rope("main"));
        hud.coinCounter = Go("coins", false).AddComponent<CoinCounter>();
        // The coin panel is a rope animation in its own right, the same as the three main panels.
        hud.coinCounter.coinPanel = Rope("coin panel").gameObject;
        hud.bgBlur = Go("blur").AddComponent<CanvasGroup>();
        return hud;
    }

    /// <summary>
    /// Registers the context menu prefab: a canvas holding a title, a close button and the four
    /// layout rects. It also carries a button template with a text label, which the menu copies
    /// once for each choice.
    /// </summary>
    static void ContextMenuPrefab()
    {
        var menu = Go("Context Menu");
        menu.AddComponent<RectTransform>();
        menu.AddComponent<Canvas>();
        var button = Go("menu button");
        button.AddComponent<ButtonMivoza>();
        Child<TMPro.TextMeshProUGUI>(button, "label");
        Prefab("Context Menu", Make<ContextMenu>(c =>
        {
            (c.titleLabel, c.buttonPrefab, c.closeButton) = (Child<TMPro.TextMeshProUGUI>(menu, "title"), button, Child<ButtonMivoza>(menu, "close"));
            (c.bg, c.shadow, c.container, c.inside) = (Child<RectTransform>(menu, "bg"), Child<RectTransform>(menu, "shadow"), Child<RectTransform>(menu, "container"), Child<RectTransform>(menu, "inside"));
        }, menu).gameObject);
    }

    [Fact]
    public void TheDesertGateRefusesADuckWithoutItsThreeKeysAndOpensForOneWithThem()
    {
        // Boots the desert, then disables the popup manager so queued popups are never consumed
        // and can be inspected.
        BootMiniGame("Crystal Desert");
        PopupManager.instance.enabled = false;        // popups wait in the queue, where the test reads them
        OverworldHUD.instance = Hud<OverworldHUD>();
        ContextMenuPrefab();
        Go("npc manager").AddComponent<OverworldNpcManager>();
        var duck = OverworldDuck(new Vector3(-4, 0, -6));
        // The gate object stays inactive until Make finishes filling the gate. The rigidbody on it
        // is in place before the gate wakes.
        var gateObject = Go("gate", false);
        gateObject.AddComponent<Rigidbody>();
        var gate = Make<CrystalDesertLockedGate>(g =>
        {
            g.insideTrigger = Go("inside");
            g.insideTrigger.AddComponent<BoxCollider>();
            (g.leftGate, g.rightGate, g.gateHighlighters) = (Go("left").transform, Go("right").transform, new List<DrawHighlight>());
            g.locks = Enumerable.Range(0, 3).Select(i => Go("lock " + i)).ToList();
            (g.gateBlocker, g.tournamentBuilding) = (Go("blocker").AddComponent<NavMeshObstacle>(), Go("tournament", false).AddComponent<TournamentBuilding>());
            (g.frontOfGateLocal, g.poofParticles) = (new Vector3(0, 0, -2), Go("poof").AddComponent<ParticleSystem>());
        }, gateObject);
        Engine.Frames(2);
        // The tournament building is disabled by the closed gate by the time two frames have run.
        Assert.False(gate.tournamentBuilding.enabled);

        // One full attempt: enter the inner trigger, choose Unlock from the menu it opens, and let
        // the duck walk to the front point, where its movement is switched off. Then wait for
        // movement to come back after any transition.
        void TryTheGate()
        {
            Enter(gate.insideTrigger.transform, duck.GetComponent<Collider>());
            Engine.Frame();                                                      // the menu opens without its close button
            Choose("Unlock");
            Assert.True(Engine.RunUntil(() => duck.state == OverworldDuckMovement.State.Disabled, 300));   // walked up to it
            // The duck started at (-4,0,-6) and must now be within half a unit of the front point.
            Assert.True(Vector3.Distance(duck.agent.transform.position, new Vector3(0, 0, -2)) < 0.5f);
            Assert.True(Engine.RunUntil(() => duck.state == OverworldDuckMovement.State.Running && !Transition.transitioning, 600));
        }

        TryTheGate();
        Assert.False(SaveData.profile.hasOpenedCrystalDesertGate);
        Assert.True(gate.gateBlocker.enabled);
        // Without items 19, 20 and 21 the attempt leaves the gate shut. It queues exactly one
        // single-button popup whose message begins with the missing-keys text.
        Assert.StartsWith("You don't have all 3 keys", PopupManager.instance.popupQueue.OfType<SingleButtonNoTitle>().Single().message);
        // Cleared so the empty-queue assert after the second attempt tests only that attempt.
        PopupManager.instance.popupQueue.Clear();

        // The three key items are added in one pass. The second attempt then opens the gate,
        // removes the obstacle, enables the building, and queues no popup.
        foreach (var key in new[] { 19, 20, 21 }) Inventory.AddItem(new SpecialItem(key));
        TryTheGate();
        Assert.True(SaveData.profile.hasOpenedCrystalDesertGate);
        Assert.False(gate.gateBlocker.enabled);
        Assert.True(gate.tournamentBuilding.enabled);
        Assert.Empty(PopupManager.instance.popupQueue);
    }

    // The dialogue prefabs the game instantiates by name: the canvas with its exit button; the message bubble (arrow
    // shadow, background, arrow, sized background, then its text and the speaker's name); the answer bubble (background
    // shadow, arrow shadow, arrow, two masked highlight circles, then its text).
    internal static void DialoguePrefabs()
    {
        var canvas = Go("Dialogue Canvas");
        canvas.AddComponent<Canvas>();
        // The exit button is a child of the canvas and carries a RectTransform.
        Child<UnityEngine.UI.Button>(canvas, "exit").gameObject.AddComponent<RectTransform>();
        Prefab("Dialogue Canvas", canvas);
        var message = Go("Message Bubble");
        message.AddComponent<CanvasGroup>();
        // The four images are added in the listed order, so the bubble's children appear in that
        // same order.
        foreach (var name in new[] { "arrow shadow", "background", "arrow", "sized background" }) Child<UnityEngine.UI.Image>(message, name);
        Child<TMPro.TextMeshProUGUI>(message, "text");
        Child<TMPro.TextMeshProUGUI>(message, "name");
        Prefab("Message Bubble", message);
        var answer = Go("Answer Bubble");
        answer.AddComponent<RectTransform>();
        answer.AddComponent<CanvasGroup>();
        answer.AddComponent<UnityEngine.UI.Button>();
        foreach (var name in new[] { "background shadow", "arrow shadow", "arrow" }) Child<UnityEngine.UI.Image>(answer, name);
        // Each of the two masks holds its own image plus a "circle" image child.
        foreach (var name in new[] { "arrow mask", "mask" })
        {
            var mask = Child<UnityEngine.UI.Mask>(answer, name).gameObject;
            mask.AddComponent<UnityEngine.UI.Image>();
            Child<UnityEngine.UI.Image>(mask, "circle");
        }
        Child<TMPro.TextMeshProUGUI>(answer, "text");
        Prefab("Answer Bubble", answer);
    }

    // Pimples in the desert with the duck nearby.
    static (OverworldDuckMovement, OverworldNpc) PimplesWithTheDuckNearby()
    {
        // Boots the desert, then sets up the shared singletons a talk touches: HUD, area manager,
        // notifications and an event system. It also registers the dialogue prefabs before the
        // duck and Pimples are built.
        BootMiniGame("Crystal Desert");
        OverworldHUD.instance = Hud<OverworldHUD>();
        OverworldHUD.instance.speechBubbleContainer = Go("speech bubbles").transform;
        OverworldManager.instance = Go("area", false).AddComponent<OverworldManager>();
        UI.Notifications.NotificationsManager.instance = Go("notifications", false).AddComponent<UI.Notifications.NotificationsManager>();
        UI.Notifications.NotificationsManager.instance.notificationPopup = Go("notification", false).AddComponent<UI.Notifications.Notification>().gameObject;
        Go("event system").AddComponent<UnityEngine.EventSystems.EventSystem>();
        DialoguePrefabs();
        Go("npc manager").AddComponent<OverworldNpcManager>();
        // The duck starts at (-5,0,-3), away from Pimples at the origin, so starting a talk
        // involves a walk-up.
        var duck = OverworldDuck(new Vector3(-5, 0, -3));
        var icon = Go("overhead icon");
        icon.AddComponent<CanvasGroup>();
        Go("icon").transform.SetParent(icon.transform);
        var pimples = Make<OverworldNpc>(n =>
        {
            (n.npcName, n.sceneName, n.headRenderer, n.neutralMouthSprites) = ("Pimples The Clown", "Crystal Desert", Go("head").AddComponent<SkinnedMeshRenderer>(), new[] { new Texture2D(1, 1) });
            (n.npcRig, n.interactTriggerRadius, n.overheadIcon) = (DuckAvatar().transform, Go("talk ring"), icon.transform);
            n.npcRig.SetParent(n.transform);
            n.interactTriggerRadius.AddComponent<SphereCollider>();
        });
        // Two frames let the NPC, manager and duck start before any test acts.
        Engine.Frames(2);
        return (duck, pimples);
    }

    // The duck stands in Pimples' ring and presses Select, walks up to him, reads his lines one by one with Select, and
    // is left at his question.
    static OverworldDuckMovement TalkToPimplesUpToHisQuestion()
    {
        var (duck, pimples) = PimplesWithTheDuckNearby();

        // The duck stands in Pimples' ring and presses Select: it walks up to him and he starts talking.
        pimples.interactTriggerRadius.GetComponent<CollisionHelper.TriggerStayDetector>().action(duck.GetComponent<Collider>());
        Assert.True(pimples.isInteractable);
        Keyboard.Press(KeyCode.Return);
        Assert.True(Engine.RunUntil(() => Dialogue.showing, 600));
        // The duck ended the walk within 2 units of Pimples.
        Assert.True(Vector3.Distance(duck.agent.transform.position, pimples.transform.position) < 2);
        var lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", Desert + ".txt")).Select(l => l.Split('|')[1]).ToList();
        // On the dialogue canvas: the message bubble, and an answer bubble (a button with text) for each answer.
        string Said() => Dialogue.instance.GetComponentsInChildren<CanvasGroup>().Single(g => !g.GetComponent<UnityEngine.UI.Button>()).GetComponentInChildren<TMPro.TextMeshProUGUI>().text;
        // Texts of all answer buttons. The exit button has no text child, so the Where drops it.
        string[] Answers() => Dialogue.instance.GetComponentsInChildren<UnityEngine.UI.Button>().Select(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>()).Where(t => t).Select(t => t.text).ToArray();

        foreach (var line in lines.Take(2))                   // each line is read out, then Select moves on
        {
            // Each of the first two lines must finish scrolling with the single "..." answer
            // shown. Forty frames then pass before Return, so the press lands after the answer is
            // ready.
            Assert.True(Engine.RunUntil(() => Said().StartsWith(line) && Answers().SequenceEqual(new[] { "..." }) && !Dialogue.IsTextScrolling(), 600));
            Engine.Frames(40);
            Keyboard.Press(KeyCode.Return);
        }
        // The third line is the question, with two answers.
        Assert.True(Engine.RunUntil(() => Said().StartsWith(lines[2]) && Answers().Length == 2 && !Dialogue.IsTextScrolling(), 600));
        Engine.Frames(30);                                    // the answers come up, one highlighted with a wave through its text
        // Sorted by length, "Let me fly it!" (14 characters) comes before "<sprite=0 tint> Not
        // now" (23). The sprite tag is the mark put on the answer that leaves.
        Assert.True(Engine.RunUntil(() => Answers().OrderBy(a => a.Length).SequenceEqual(new[] { "Let me fly it!", "<sprite=0 tint> Not now" }), 120));   // leaving is marked as the end
        Assert.Equal("Crystal Desert", SceneManager.GetActiveScene().name);
        return duck;
    }

    [Fact]
    public void TalkingToPimplesLineByLineAndTakingHisBalloonFliesToItsMiniGame()
    {
        TalkToPimplesUpToHisQuestion();
        // The last answer starts highlighted, so one Up press reaches the first answer.
        Keyboard.Press(KeyCode.UpArrow);                      // up from the last answer, highlighted first, to the first
        Engine.Frames(2);
        Keyboard.Press(KeyCode.Return);                       // and that answer is the one chosen
        // Choosing that answer loads the Hot Air Balloon scene within 600 frames.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Hot Air Balloon", 600));
    }

    [Fact]
    public void SteppingOutOfTheRingDuringTheWalkUpLetsTheDuckTalkWhenItComesBack()
    {
        var (duck, pimples) = PimplesWithTheDuckNearby();
        var ring = pimples.interactTriggerRadius;
        // Enter the ring and press Select, then fire the exit callback one frame later, before the
        // walk-up reaches Pimples.
        ring.GetComponent<CollisionHelper.TriggerStayDetector>().action(duck.GetComponent<Collider>());
        Keyboard.Press(KeyCode.Return);
        Engine.Frame();
        ring.GetComponent<CollisionHelper.TriggerExitDetector>().action(duck.GetComponent<Collider>());   // out of the ring before he is reached
        Engine.Frames(300);
        // After 300 frames no dialogue has started, so leaving the ring cancelled the pending
        // talk.
        Assert.False(Dialogue.InProgress());

        ring.GetComponent<CollisionHelper.TriggerStayDetector>().action(duck.GetComponent<Collider>());   // back in, and Select again
        Keyboard.Press(KeyCode.Return);
        // Re-entering and pressing Select again starts the talk, so the earlier cancel left
        // nothing blocking it.
        Assert.True(Engine.RunUntil(() => Dialogue.showing, 600));
    }

    [Fact]
    public void ClickingAnAnswerThatEndsTheTalkGivesTheDuckBackItsMovement()
    {
        var duck = TalkToPimplesUpToHisQuestion();
        // While the question is shown the duck's movement is switched off.
        Assert.Equal(OverworldDuckMovement.State.Disabled, duck.state);
        // The leaving answer's text carries the sprite prefix, so it is matched by its ending.
        // Invoking onClick is the same path a mouse click takes.
        Dialogue.instance.GetComponentsInChildren<UnityEngine.UI.Button>().Single(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>()?.text.EndsWith("Not now") == true).onClick.Invoke();

        // The talk is over at once, but the NPC manager's own flag clears a few frames later. That
        // is why the next line waits for it before the state asserts.
        Assert.False(Dialogue.InProgress());
        Assert.True(Engine.RunUntil(() => !OverworldNpcManager.instance.dialogueInProgress, 120));
        Assert.Equal(OverworldDuckMovement.State.Running, duck.state);
        // The dialogue canvas has been destroyed.
        Assert.False(Dialogue.instance);
        Assert.Equal("Crystal Desert", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void ARowAfterTheLastAnswerOfADialogueFileRunsAndEndsTheTalk()
    {
        // Pimples starts a talk as an NPC does, from a file whose last row follows its last answer.
        var (_, pimples) = PimplesWithTheDuckNearby();
        // The manager starts the talk first. Both screen positions are then set by hand before
        // showing the instructions.
        OverworldNpcManager.instance.StartDialogue(pimples);
        (Dialogue.npcScreenPosition, Dialogue.playerScreenPosition) = (new Vector3(900, 600), new Vector3(700, 400));
        // The GiveSpecialItem row comes after the only Show and its one answer, so it runs only if
        // the dialogue continues past that answer.
        Dialogue.Show(SerialisedDialogue.ConvertToInstructions(new TextAsset("Show|Here, take this key.|Thanks!\nGiveSpecialItem|19")));
        Assert.True(Engine.RunUntil(() => Dialogue.showing && !Dialogue.IsTextScrolling(), 600));
        Engine.Frames(40);
        Keyboard.Press(KeyCode.Return);

        // One Return finishes the talk, having run the trailing row. Item 19 is in the bag exactly
        // once.
        Assert.True(Engine.RunUntil(() => !Dialogue.InProgress(), 120));
        Assert.Equal(1, Inventory.GetCount(new SpecialItem(19)));
    }

    [Fact]
    public void AClimbAskedForWhileTheDuckIsHeldLeavesTheVinesToClimbOnceItIsFree()
    {
        var (duck, _) = PimplesWithTheDuckNearby();
        // Overhead icon for the player, with three image children in the order bubble, skill,
        // question mark.
        var icon = OverworldHUD.instance.playerOverheadIcon = Go("player overhead icon", false);   // bubble, skill icon, question mark
        foreach (var name in new[] { "bubble", "skill", "question mark" }) Child<UnityEngine.UI.RawImage>(icon, name);
        // The climbing trainer is unlocked first, so climbing is allowed on skill grounds.
        SaveData.SetCharacterStatus(SaveData.OverworldCharacter.ClimbingTrainer, SaveData.OverworldCharacterStatus.Unlocked);
        var vines = Make<Climbable>(c =>
        {
            (c.bottom, c.top) = (Go("vines bottom"), Go("vines top"));
            c.bottom.AddComponent<BoxCollider>().isTrigger = c.top.AddComponent<BoxCollider>().isTrigger = true;
            c.gameObject.AddComponent<Rigidbody>();
            // The vines' centre is at height 1.5, halfway between the bottom end (0) and the top
            // end (3). The duck, near height 0, is at the bottom.
            c.transform.position = new Vector3(-5, 1.5f, -2);   // between its ends, which tells the duck's end
            (c.bottomPosition, c.topPosition, c.topEndPosition, c.climbDuration) = (new Vector3(-5, 0, -2), new Vector3(-5, 3, -2), new Vector3(-5, 3, 0), 0.5f);
        });
        var body = duck.GetComponent<Collider>();

        // Movement off: entering the bottom and pressing Select must not start a climb. The next
        // assert confirms this by both end colliders still being enabled.
        duck.ToggleMovement(false);                           // held, as in a talk or a cutscene
        Enter(vines.bottom.transform, body);
        Keyboard.Press(KeyCode.Return);
        Engine.Frames(2);
        Assert.True(vines.bottom.GetComponent<Collider>().enabled && vines.top.GetComponent<Collider>().enabled);

        // With movement back, the same enter and press carry the duck up. It climbs for 0.5
        // seconds and ends at the top-end point (-5,3,0).
        duck.ToggleMovement(true);
        Enter(vines.bottom.transform, body);
        Keyboard.Press(KeyCode.Return);
        Assert.True(Engine.RunUntil(() => Vector3.Distance(duck.rb.position, vines.topEndPosition) < 0.01f, 300));   // up and off the top
    }

    [Fact]
    public void AFiredArrowFollowsItsBallisticPath()
    {
        // The arrow's rigidbody is added before the arrow component, on the same object.
        var arrow = Go("arrow").AddComponent<Rigidbody>().gameObject.AddComponent<Arrow>();
        arrow.transform.position = new Vector3(1, 2, 5);
        arrow.Fire(4, 10, 9.81f);
        Engine.Frames(60);

        var p = arrow.transform.position;
        // Time in flight is taken from x: a horizontal speed of 4 from x=1, so t = (x-1)/4. After
        // 60 frames this is close to 1.
        float t = (p.x - 1) / 4;
        Assert.InRange(t, 0.97f, 1.01f);
        // At that t, the height must match the model used by the static helpers, and z must not
        // change.
        Assert.Equal(Arrow.CalculateYPosition(2, 10, t, 9.81f), p.y, 3);
        Assert.Equal(5, p.z, 3);
        // The three helpers fit the plain ballistic formulas: velocity 20 - 9.81*2 = 0.38; height
        // 0 + 20*1 - 0.5*9.81*1 = 15.095; x 1 + 3*2 = 7.
        Assert.Equal(0.38f, Arrow.CalculateYVelocity(20, 2, 9.81f), 3);
        Assert.Equal(15.095f, Arrow.CalculateYPosition(0, 20, 1, 9.81f), 3);
        Assert.Equal(7, Arrow.CalculateXPosition(1, 3, 2), 3);
    }

    [Fact]
    public void TouchingTheBalloonKeyWinsItsItemAndTicketAndFliesBackToTheDesert()
    {
        BootMiniGame("Hot Air Balloon");
        var key = Go("key");
        key.AddComponent<Rigidbody>();
        // The balloon object gets a HotAirBalloon before the manager's fields are set. The key has
        // a rigidbody for its collision detector.
        Make<BalloonManager>(m => { m.balloon = Go("balloon"); m.balloon.AddComponent<HotAirBalloon>(); m.key = key; });
        Engine.Frame();

        // Calls the key's collision callback with no collider, to show the reward does not need a
        // specific collider.
        key.GetComponent<CollisionHelper.CollisionEnterDetector>().action(null);

        Assert.True(Inventory.ContainsItem(new SpecialItem(21)));
        // Winning sets Pimples' suffix to "_defeated". The file with that suffix loads as a single
        // Show row.
        Assert.Equal("_defeated", OverworldNpcManager.GetDialogueFileSuffixForNpc("PimplesTheClown"));
        var after = SerialisedDialogue.ConvertToInstructions(ResourcesCache.LoadTextAsset(Desert + "_defeated"));
        Assert.Equal(Dialogue.MethodName.Show, after.Single().methodName);
        // The mini game then returns to the desert scene.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Crystal Desert", 600));
    }

    /// <summary>
    /// Muddy flock stairs with one mud patch, an alert image, a pre-stairs object and a prize
    /// chest. The chest's bubble, icon, name and quantity are all placed under one canvas.
    /// </summary>
    static CastleStairs Stairs() => Make<CastleStairs>(s =>
    {
        var canvas = Go("canvas").AddComponent<Canvas>().gameObject;
        (s.muds, s.alert, s.preStairs) = (new[] { Go("mud") }, Child<UnityEngine.UI.Image>(canvas, "alert").gameObject, Go("pre-stairs"));
        var chest = s.prizeChest = Go("chest").AddComponent<PrizeChest>();
        (chest.lid, chest.prizeBubbleContainer, chest.icon) = (Go("lid").transform, Child<CanvasGroup>(canvas, "bubble").transform, Child<UnityEngine.UI.RawImage>(canvas, "icon"));
        Child<RectTransform>(Child<RectTransform>(chest.prizeBubbleContainer.gameObject, "panel").gameObject, "pointer");   // shown while the chest is on screen
        (chest.itemName, chest.quantity) = (Child<TMPro.TextMeshProUGUI>(canvas, "name"), Child<TMPro.TextMeshProUGUI>(canvas, "quantity"));
    });

    /// <summary>
    /// Clicks the one context menu button whose text equals the label. Single throws if no button
    /// matches or if several do.
    /// </summary>
    static void Choose(string label) =>
        ContextMenu.instance.GetComponentsInChildren<ButtonMivoza>().Single(b => b.GetComponentInChildren<TMPro.TextMeshProUGUI>()?.text == label).onClick.Invoke();

    [Fact]
    public void TheMuddyStairsLetUpOnlyADuckWithRunningLevelThree()
    {
        // The flock with one rested duck, its HUD, context menu, popups and the energy trainer by the stairs.
        Tutorial.showTutorial = false;
        // The flock rows are loaded through the flock tests' helpers before the duck and the saved
        // upgrades are applied.
        FlockLifeTests.NewShelf();
        FlockLifeTests.WellRow();
        FlockLifeTests.TentRow();
        var duck = Duck.RandomDuck(0);
        (duck.id, duck.stats.running.level, duck.attributes) = (1, 2, new Duck.Attributes { happiness = 1, hunger = 1, sleepiness = 1, toilet = 1 });
        var flock = FlockLifeTests.LoadFlock(new List<Duck> { duck }, FlockLifeTests.Saved(UpgradeManager.UpgradeUICategory.ShopsTrainingCenter, 10, 0, 0, 2),
            FlockLifeTests.Saved(UpgradeManager.UpgradeUICategory.Housing, 1, -3, 3, 1, 1));
        var avatar = flock.duckAIPrefab.GetComponentInChildren<Avatar>(true);
        (avatar.frontSilhouette, avatar.backSilhouette) = (new() { container = Go("front silhouette") }, new() { container = Go("back silhouette") });
        FlockHUD.instance = Hud<FlockHUD>();
        ContextMenuPrefab();
        PopupManager.instance = Go("popups").AddComponent<PopupManager>();
        // Disabled, so the level popup stays queued for the asserts below.
        PopupManager.instance.enabled = false;        // popups wait in the queue, where the test reads them
        var trainer = Make<InGameTrainer>(t =>
        {
            var canvas = Go("trainer canvas").AddComponent<Canvas>().gameObject;
            (t.skill, t.head, t.animator) = (Duck.Skill.Energy, Go("head").transform, t.gameObject.AddComponent<Animator>());
            (t.bubbleContainer, t.bubbleText) = (Child<RectTransform>(canvas, "bubble"), Child<TMPro.TextMeshProUGUI>(canvas, "text"));
            t.bubbleContainer.gameObject.AddComponent<CanvasGroup>();
        });
        var stairs = Stairs();
        Engine.Frames(2);
        Assert.True(stairs.preStairs.activeSelf);
        // Exactly one duck AI exists, matching the single duck in the flock.
        var runner = flock.duckAIs.Single();

        // The player clicks the stairs (the flock's mouse raycast, which hits nothing in the stand-in, hands the click to their
        // Click) and picks "Run up": the duck runs to their foot, where the climb starts.
        void RunUp()
        {
            // Calls the stairs' click handler directly, then chooses "Run up". The duck's AI is
            // switched to Stopped while it is sent to the stairs.
            stairs.Click();
            Choose("Run up");
            Assert.Equal(DecisionMaking.AIState.Stopped, runner.decisionMaking.state);
        }
        RunUp();
        // Waits up to 3600 frames for the refusal popup.
        Assert.True(Engine.RunUntil(() => PopupManager.instance.popupQueue.Count > 0, 60 * 60));
        Assert.Equal("You need level 3 running to make it up these stairs!", PopupManager.instance.popupQueue.OfType<SingleButtonNoTitle>().Single().message);
        // The energy trainer comments, the duck's AI returns to Running, and the stairs flag stays
        // false.
        Assert.Equal("Time for more running training!", trainer.bubbleText.text);
        Assert.Equal(DecisionMaking.AIState.Running, runner.decisionMaking.state);
        Assert.False(SaveData.profile.hasRunUpFlockStairs);

        PopupManager.instance.popupQueue.Clear();
        // Raising the level in place on the same duck lets the second run succeed.
        duck.stats.running.level = 3;
        RunUp();
        Assert.True(Engine.RunUntil(() => SaveData.profile.hasRunUpFlockStairs, 60 * 60));
        // The chest's currency item arrives in the same run, and no refusal popup is queued. The
        // run ends by loading Spring Meadows.
        Assert.True(Engine.RunUntil(() => Inventory.ContainsItem(new CurrencyItem(1, 3)), 60 * 10));   // the chest opens on the way up
        Assert.Empty(PopupManager.instance.popupQueue);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Spring Meadows", 600));

        // From then on the stairs load without mud.
        var open = Stairs();
        Assert.False(open.preStairs.activeSelf);
        Assert.False(open.alert.activeSelf);
    }

    // A duck avatar with no renderers (so the water line is skipped), its Animator and DuckAnimation.
    static Avatar DuckAvatar(bool mainDuck = false)
    {
        // Inactive until every field is filled, so Avatar and DuckAnimation wake with their parts
        // already set.
        var go = Go("avatar", false);
        go.AddComponent<Animator>();
        var a = go.AddComponent<Avatar>();
        a.isMainDuck = mainDuck;
        (a.front, a.back, a.forwards, a.backwards, a.frontSilhouette, a.backSilhouette, a.waterSettings) = (new(), new(), new(), new(), new(), new(), new());
        go.AddComponent<DuckAnimation>();
        go.SetActive(true);
        return a;
    }

    static void BootMiniGame(string scene)
    {
        // Boots the named scene from the game assembly that holds BalloonManager. The profile and
        // inventory are then reset again, after the boot, so the test starts from an empty desert
        // profile.
        Engine.Boot(typeof(BalloonManager).Assembly, scene);
        SaveData.profile = new SaveData.Profile { currentArea = WorldMap.Area.CrystalDesert };
        Inventory.ForceLoad();
    }

    [Fact]
    public void StoppingTheMineCartInTheLastZoneWinsTheCrystalDesertTicket()
    {
        BootMiniGame("Crystal Mines");
        Collider2D Zone(string name) => Go(name).AddComponent<BoxCollider2D>();
        var mines = Make<CrystalMines>(m =>
        {
            m.duckAnimation = DuckAvatar().duckAnimation;
            m.leftLoop = Zone("left loop"); m.rightLoop = Zone("right loop"); m.loopTrigger = Zone("loop");
            m.zone5mph = Zone("5 mph"); m.zone0mph = Zone("0 mph");
            m.frontCart = Go("cart").AddComponent<Rigidbody2D>();
            m.duckRb = Go("duck").AddComponent<Rigidbody2D>();
            // No wheels.
            m.wheels = new Rigidbody2D[0];
            m.chestLid = Go("lid").transform;
        });
        Engine.Frame();
        // Disabled after one frame, so the zone callbacks registered at start-up remain while the
        // ride's own updates stop.
        mines.enabled = false;               // the ride itself is physics; only its end zone is driven
        var stop = mines.zone0mph.GetComponent<CollisionHelper.TriggerEnterDetector2D>();

        stop.action(null);
        // A second entry into the stop zone must not add another ticket.
        stop.action(null);                   // entered twice, rewarded once
        Engine.Frames(200);

        var ticket = SpecialItem.TournamentTicketForArea(WorldMap.Area.CrystalDesert);
        // The desert's ticket is special item 10. After the stops, exactly one is held and the
        // desert's mini game counts as beaten.
        Assert.Equal(10, ticket.id);
        Assert.Equal(1, Inventory.GetCount(ticket));
        Assert.True(SaveData.GetOverworldArea(WorldMap.Area.CrystalDesert).beatenMiniGame);
    }

    [Fact]
    public void AMineCartThatComesToRestInTheLastZoneReturnsToTheDesertRatherThanRestarting()
    {
        BootMiniGame("Crystal Mines");
        Go("camera").AddComponent<Camera>().tag = "MainCamera";
        Collider2D Zone(string name) => Go(name).AddComponent<BoxCollider2D>();
        var track = Go("track").AddComponent<Curve>();     // also the mine's roof, above the cart
        // A single Bezier curve from (0,5) to (100,5) with its control at (50,5), which makes a
        // flat line at height 5. The same curve is used as both track and ceiling.
        track.curveContainer = new Curve.CurveContainer();
        track.curveContainer.bezierCurves[0] = new BezierCurve(new Vector3(0, 5), new Vector3(100, 5), new Vector3(50, 5));
        var mines = Make<CrystalMines>(m =>
        {
            m.duckAnimation = DuckAvatar().duckAnimation;
            m.leftLoop = Zone("left loop"); m.rightLoop = Zone("right loop"); m.loopTrigger = Zone("loop");
            m.zone5mph = Zone("5 mph"); m.zone0mph = Zone("0 mph");
            (m.frontCart, m.midCart) = (Go("cart").AddComponent<Rigidbody2D>(), Go("mid cart").AddComponent<Rigidbody2D>());
            m.duckRb = Go("duck").AddComponent<Rigidbody2D>();
            (m.wheels, m.cartShadows, m.cartBodies) = (new Rigidbody2D[0], new Transform[0], new Transform[0]);
            (m.chestLid, m.headBone, m.curve, m.ceiling) = (Go("lid").transform, Go("head").transform, track, track);
        });
        Engine.Frame();
        PopupManager.instance.enabled = false;        // popups wait in the queue, where the test reads them
        // Called after one frame, so the intro popup the mines queue on starting is already in the
        // queue to clear.
        PopupManager.instance.popupQueue.Clear();     // the intro is read and closed

        // The ride is physics: the cart rolls into the stop zone and comes to rest there.
        mines.zone0mph.GetComponent<CollisionHelper.TriggerEnterDetector2D>().action(null);
        // Zeroing the cart's velocity after the stop entry leaves it at rest inside the zone.
        mines.frontCart.velocity = Vector2.zero;
        // A NewThing popup appears within 300 frames. The test lets it stand for 60 frames before
        // clearing it.
        Assert.True(Engine.RunUntil(() => PopupManager.instance.popupQueue.OfType<NewThing>().Any(), 60 * 5));
        Engine.Frames(60);                            // the ticket popup is read for a second, then closed
        PopupManager.instance.popupQueue.Clear();

        // The game loads the desert rather than restarting, and exactly one desert ticket is held.
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Crystal Desert", 60 * 10));
        Assert.Equal(1, Inventory.GetCount(SpecialItem.TournamentTicketForArea(WorldMap.Area.CrystalDesert)));
    }

    /// <summary>
    /// Volcano skydive rig: the duck's body sits under a separate "faller" parent, with a chest
    /// that has a lid. Returns the body so tests can move it.
    /// </summary>
    static Rigidbody Skydive()
    {
        var duckRb = Go("duck").AddComponent<Rigidbody>();
        duckRb.transform.SetParent(Go("faller").transform);
        var chest = Go("chest").AddComponent<PrizeChest>();
        chest.lid = Go("lid").transform;
        Make<VolcanoSkydive>(v =>
        {
            v.duckRb = duckRb; v.avatar = DuckAvatar(); v.baseCamera = Go("base camera", false);
            v.splashParticles = Go("splash").AddComponent<ParticleSystem>(); v.prizeChest = chest;
        });
        return duckRb;
    }

    [Fact]
    public void LandingTheVolcanoSkydiveWinsTheVolcanoTownTicket()
    {
        BootMiniGame("Volcano Skydive");
        var duckRb = Skydive();
        // Thirty frames of normal play award nothing.
        Engine.Frames(30);
        var ticket = SpecialItem.TournamentTicketForArea(WorldMap.Area.VolcanoTown);
        Assert.Equal(0, Inventory.GetCount(ticket));

        // Moving the body to this depth is what the assertions that follow treat as a landing. The
        // ticket and the beaten flag come within 150 frames.
        duckRb.position = new Vector3(0, -680, 0);
        Engine.Frames(150);
        Assert.True(Inventory.ContainsItem(ticket));
        Assert.True(SaveData.GetOverworldArea(WorldMap.Area.VolcanoTown).beatenMiniGame);
    }

    /// <summary>
    /// Pixel colours that the pipe segment table matches: red is a pump and blue is an end cap.
    /// </summary>
    static readonly Color Pump = new Color(1, 0, 0), Cap = new Color(0, 0, 1);

    // Cloud Pipes whose three levels are the row of pixels given: a pump, and caps that connect to nothing.
    static void Pipes(params Color[] row)
    {
        // Each level is a texture one pixel high and row.Length wide, with one pixel per grid
        // cell, painted in the given colours.
        Texture2D Level() { var t = new Texture2D(row.Length, 1); for (int x = 0; x < row.Length; x++) t.SetPixel(x, 0, row[x]); return t; }
        var pipe = Go("pipe");
        // The pipe prefab gets one inactive child per PipeShape value, each with a box collider, a
        // highlight and a "water" child.
        foreach (CloudPipes.PipeShape shape in Enum.GetValues(typeof(CloudPipes.PipeShape)))
        {
            var part = Go(shape.ToString(), false);
            part.transform.SetParent(pipe.transform);
            part.AddComponent<BoxCollider>();
            part.AddComponent<DrawHighlight>();
            Go("water").transform.SetParent(part.transform);
        }
        Make<CloudPipes>(c =>
        {
            c.pipePrefab = pipe;
            c.pipeSegmentInfos = new[]
            {
                new CloudPipes.PipeSegmentInfo { pipeShape = CloudPipes.PipeShape.Pump, colour = Pump, connections = new Vector2Int[0] },
                new CloudPipes.PipeSegmentInfo { pipeShape = CloudPipes.PipeShape.End, colour = Cap, connections = new Vector2Int[0] },
            };
            (c.level3, c.level4, c.level5) = (Level(), Level(), Level());
            c.backgrounds = new[] { Go("sky 1"), Go("sky 2"), Go("sky 3") };
        });
    }

    [Fact]
    public void FillingTheThirdCloudPipesLevelWinsTheCloudRepublicTicket()
    {
        BootMiniGame("Cloud Pipes");
        // A level made of one pump is full from the start, so each level is won without input.
        Pipes(Pump);                                 // a lone pump is full at once

        var ticket = SpecialItem.TournamentTicketForArea(WorldMap.Area.CloudRepublic);
        // The Cloud Republic ticket is special item 12.
        Assert.Equal(12, ticket.id);
        // After 90 frames the first level is won, but the ticket only comes with the third. Up to
        // 1200 more frames are allowed for it, and exactly one ticket is held at the end.
        Engine.Frames(90);                           // level one is won, level two is built under the transition
        Assert.False(Inventory.ContainsItem(ticket));
        Assert.True(Engine.RunUntil(() => Inventory.ContainsItem(ticket), 1200));
        Assert.True(SaveData.GetOverworldArea(WorldMap.Area.CloudRepublic).beatenMiniGame);
        Assert.Equal(1, Inventory.GetCount(ticket));
    }

    [Fact]
    public void ClimbingAboveToadstoolTowerBeatsItsMiniGame()
    {
        BootMiniGame("Toadstool Tower");
        // Each platform prefab has a "top" child with a box collider.
        GameObject Platform(string name) { var p = Go(name); Go("top").AddComponent<BoxCollider>().transform.SetParent(p.transform); return p; }
        var duckRb = Go("duck").AddComponent<Rigidbody>();
        Make<ToadstoolTower>(t =>
        {
            t.platformPrefab = Platform("platform"); t.bouncePlatformPrefab = Platform("bounce"); t.crumblePlatformPrefab = Platform("crumble");
            t.duckRb = duckRb; t.duckAnimation = DuckAvatar().duckAnimation;
        });
        Engine.Frames(30);
        Assert.False(SaveData.GetOverworldArea(WorldMap.Area.ToadstoolTowers).beatenMiniGame);

        // The duck's body is moved straight to height 245. One frame later the mini game is
        // beaten, and the game returns to the Toadstool Towers scene.
        duckRb.position = new Vector3(0, 245, 0);
        Engine.Frame();
        Assert.True(SaveData.GetOverworldArea(WorldMap.Area.ToadstoolTowers).beatenMiniGame);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Toadstool Towers", 600));
    }

    // The beach clean-up with its cranes at the heights given, over a tide standing at 1.
    static CraneManager Beach(params float[] craneHeights)
    {
        // The duck control stays disabled while it is used. Its body and avatar are filled in
        // before its object is activated.
        var duck = Go("duck", false);
        var control = duck.AddComponent<SunflowerTT.DuckControl>();
        control.enabled = false;
        control.rigidbody = Go("duck body").AddComponent<Rigidbody>();
        control.avatar = DuckAvatar();
        control.avatar.transform.SetParent(duck.transform);
        duck.SetActive(true);
        var cranes = Go("cranes");
        foreach (var y in craneHeights)
        {
            var crane = Go("crane").AddComponent<BoxCollider>().transform;
            crane.SetParent(cranes.transform);
            // Each crane is a box collider at the given height under one parent, so the manager
            // can reach them all from craneObjects.
            crane.position = new Vector3(0, y, 0);
        }
        var water = Go("water");
        // The tide is at height 1, so a crane at height 0 starts below it, while cranes at 5 and 6
        // start above.
        water.transform.position = new Vector3(0, 1, 0);
        var warning = Go("warning", false);
        warning.AddComponent<CraneWarning>();
        var cameraRig = Go("camera rig", false);
        cameraRig.AddComponent<Animator>();
        // The manager sits on the inactive camera rig with its Animator.
        return Make<CraneManager>(c =>
        {
            c.duckControl = control; c.craneObjects = cranes; c.water = water; c.warningPrefab = warning;
            c.canvas = Go("canvas").AddComponent<Canvas>();
            c.counter = Go("counter").AddComponent<TMPro.TextMeshProUGUI>();
            c.countdown = Go("countdown").AddComponent<TMPro.TextMeshProUGUI>();
            (c.splash, c.smoke) = (Go("splash").AddComponent<ParticleSystem>(), Go("smoke").AddComponent<ParticleSystem>());
            // One collect sound.
            c.collectSounds = new[] { new AudioClip() };
        }, cameraRig);
    }

    // The host's rematch dialogue, which the area shows next, ends by offering the mini game again.
    static void AssertOffersTheGameAgain(string dialogue, string scene)
    {
        // The last instruction of the rematch file must be a Show whose first answer moves away.
        // The raw file must name the mini game in a Scene action.
        var last = SerialisedDialogue.ConvertToInstructions(ResourcesCache.LoadTextAsset("Dialogue/Overworld/" + dialogue)).Last();
        Assert.Equal(Dialogue.MethodName.Show, last.methodName);
        Assert.Equal(new[] { 0 }, last.moveActionIds);
        Assert.Contains("Scene-" + scene, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Dialogue", "Overworld", dialogue + ".txt")));
    }

    [Fact]
    public void GivingUpTheBeachCleanUpAfterLosingACraneLosesPatsTicket()
    {
        BootMiniGame("Beach Clean Up");
        PopupManager.instance.enabled = false;        // popups wait in the queue, where the test reads them
        // One crane at height 0, under the tide from the start. After 120 frames one attempt is
        // counted and a two-button popup is queued, offering "Give up".
        Beach(0);
        Engine.Frames(120);                          // the crane sits under the tide from the start
        Assert.Equal(1, SaveData.profile.sunflowerAttempts);
        var lost = PopupManager.instance.popupQueue.OfType<TwoButtonTitle>().Single();
        Assert.Equal("Give up", lost.leftButtonLabel);
        // Pat's suffix is still empty before giving up.
        Assert.Equal("", OverworldNpcManager.GetDialogueFileSuffixForNpc("Pat"));

        // Runs the popup's left button action directly. Giving up switches Pat to the rematch
        // dialogue and returns to Sunflower Ravine.
        lost.leftButtonAction();
        Assert.Equal("_rematch", OverworldNpcManager.GetDialogueFileSuffixForNpc("Pat"));
        AssertOffersTheGameAgain("Sunflower Ravine/Pat_rematch", "Beach Clean Up");
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Sunflower Ravine", 600));
    }

    // Prefabs are not shipped: the test builds the one the game instantiates by name.
    static void Prefab(string name, GameObject prefab) => MenusTests.Prefab(name, prefab);

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        // The component is created on a new named object, which is then parented, keeping its
        // world position.
        var c = Go(name).AddComponent<T>();
        c.transform.SetParent(parent.transform);
        return c;
    }

    /// <summary>
    /// Two mini games, each with its pause key, the NPC whose ticket is lost, and the area scene
    /// returned to.
    /// </summary>
    [Theory]
    [InlineData("Cloud Pipes", KeyCode.Escape, "Laura", "Cloud Kingdom")]
    [InlineData("Volcano Skydive", KeyCode.M, "Shivers", "Volcano Town")]
    public void QuittingAMiniGameFromThePauseMenuLosesItsTicket(string scene, KeyCode key, string npc, string area)
    {
        BootMiniGame(scene);
        // The pause popup prefab. Its text children are found in the order message, title, Exit
        // label, Cancel label.
        var pause = Go("TwoButtonTitle");            // message, title, then the Exit and Cancel buttons with their labels
        Child<TMPro.TextMeshProUGUI>(pause, "message");
        Child<TMPro.TextMeshProUGUI>(pause, "title");
        foreach (var name in new[] { "exit", "cancel" })
            Child<TMPro.TextMeshProUGUI>(Child<UnityEngine.UI.Button>(pause, name).gameObject, "label");
        Prefab("TwoButtonTitle", pause);
        PopupManager.instance.enabled = false;
        // A pump next to a cap can't fill, so Cloud Pipes keeps running. The other case uses the
        // skydive rig.
        if (scene == "Cloud Pipes") Pipes(Pump, Cap);    // a level that can't fill, so play goes on
        else Skydive();
        Engine.Frame();
        PopupManager.instance.popupQueue.Clear();      // the intro is taken as read
        // Once the intro is cleared the popup manager is turned back on, so the pause popup is
        // shown rather than left queued. Thirty frames then pass with nothing showing.
        PopupManager.instance.enabled = true;
        Engine.Frames(30);
        Assert.False(PopupManager.popupShowing);

        Keyboard.Press(key);
        Engine.Frames(2);
        var window = PopupManager.instance.window;
        // Skip(1) drops the message text, leaving the title and the two button labels. The game is
        // paused, with Time.timeScale at 0.
        Assert.Equal(new[] { "Paused", "Exit", "Cancel" }, window.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Skip(1).Select(t => t.text));
        Assert.Equal(0, Time.timeScale);
        // The second press while paused queues nothing, and the NPC's suffix is still empty.
        Keyboard.Press(key);                          // pressed again while paused: nothing more is queued
        Engine.Frames(2);
        Assert.Empty(PopupManager.instance.popupQueue);
        Assert.Equal("", OverworldNpcManager.GetDialogueFileSuffixForNpc(npc));

        // The first button under the window is Exit. Clicking it loses the ticket, restores the
        // time scale to 1 and returns to the area scene.
        window.GetComponentsInChildren<UnityEngine.UI.Button>()[0].onClick.Invoke();
        Assert.Equal("_rematch", OverworldNpcManager.GetDialogueFileSuffixForNpc(npc));
        AssertOffersTheGameAgain(area + "/" + npc + "_rematch", scene);
        Assert.Equal(1, Time.timeScale);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == area, 600));
    }

    [Fact]
    public void CollectingTheLastBeachCraneWinsAndCuesTheRavinesCutscene()
    {
        BootMiniGame("Beach Clean Up");
        // Cleared first, so the assert at the end shows the win set it.
        SunflowerCutscene.play = false;
        PopupManager.instance.enabled = false;        // the intro waits in the queue
        Go("camera").AddComponent<Camera>().tag = "MainCamera";
        // The crane entry has an icon texture. The assert after the first pickup checks that exact
        // texture is what gets shown.
        var crane = new ItemGained.Item { itemType = ItemGained.ItemType.Crane, icon = new Texture2D(1, 1), textColour = Color.white };
        ItemGainedPrefabs(new ItemGained.Item { itemType = ItemGained.ItemType.Wood }, crane);
        // Two cranes at heights 5 and 6, both above the tide at 1.
        var beach = Beach(5, 6);
        // A separate duck control whose body collects the cranes. Each collection fires that
        // body's enter callback, with the crane as the other collider.
        var pickup = Make<SunflowerTT.DuckControl>(d => { d.rigidbody = Go("pickup").AddComponent<Rigidbody>(); d.avatar = DuckAvatar(); });
        Engine.Frame();
        var cranes = beach.craneObjects.GetComponentsInChildren<BoxCollider>();

        Enter(pickup.rigidbody, cranes[0]);
        Engine.Frame();
        // One of two cranes collected. The popup shows "+1" with the crane's icon, and after 120
        // frames the mini game is still running.
        Assert.Equal("1/2", beach.counter.text);
        var shown = ItemGained.canvas.GetComponentInChildren<ItemGained>();
        Assert.Equal("+1", shown.text.text);
        Assert.Same(crane.icon, shown.icon.texture);
        Engine.Frames(120);
        Assert.Equal("Beach Clean Up", SceneManager.GetActiveScene().name);

        Enter(pickup.rigidbody, cranes[1]);
        // Straight after the last crane the area isn't yet beaten. The flag is set by the time the
        // ravine scene has loaded.
        Assert.False(SaveData.GetOverworldArea(WorldMap.Area.SunflowerRavine).beatenMiniGame);
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Sunflower Ravine", 600));
        Assert.True(SaveData.GetOverworldArea(WorldMap.Area.SunflowerRavine).beatenMiniGame);
        Assert.True(SunflowerCutscene.play);          // the ravine's cutscene gives Pat's crown, the area's ticket
        // Winning also resets the attempt count to 0.
        Assert.Equal(0, SaveData.profile.sunflowerAttempts);
    }

    [Fact]
    public void ClearingTheArcheryCavesLastDoorOpensTheKeyChestAndLeavesForTheDesert()
    {
        BootMiniGame("Archery Cave");
        var camera = Go("camera").AddComponent<Camera>();
        camera.tag = "MainCamera";
        var clip = new AudioClip();
        // The room prefab sits 100 below the origin, so position-based lookups never match it. It
        // holds four targets and a zone.
        var room = Go("room");                           // a room prefab with four targets, kept out of the way
        room.AddComponent<Animator>();
        room.transform.position = Vector3.down * 100;
        for (int i = 0; i < 4; i++)
        {
            var target = Go("target " + i);
            target.AddComponent<Animator>();
            target.transform.SetParent(room.transform);
            Make<ArcheryTarget>(t => t.targetHit = clip, target);
        }
        Make<ArcheryZone>(z => z.doorOpen = clip, room);

        var canvas = Go("canvas").AddComponent<Canvas>();
        var bubble = Go("bubble");
        bubble.AddComponent<CanvasGroup>();
        bubble.transform.SetParent(canvas.transform);
        Go("icon").transform.SetParent(bubble.transform);
        // The image is placed under the bubble's first child, the icon.
        Go("image").transform.SetParent(bubble.transform.GetChild(0));
        var keyRoom = Go("key room");
        var chest = Go("chest").AddComponent<PrizeChest>();
        // The chest sits in the key room, which is the zone reached after the required number of
        // doors.
        chest.transform.SetParent(keyRoom.transform);
        (chest.lid, chest.prizeBubbleContainer, chest.icon) = (Go("lid").transform, bubble.transform, Go("icon").AddComponent<UnityEngine.UI.RawImage>());
        (chest.itemName, chest.quantity) = (Go("name").AddComponent<TMPro.TextMeshProUGUI>(), Go("count").AddComponent<TMPro.TextMeshProUGUI>());

        var gameZone = Go("game zone");
        var duck = Go("duck", false);
        duck.AddComponent<Rigidbody>();
        var avatar = DuckAvatar();
        avatar.transform.SetParent(duck.transform);
        // The avatar's front head renderer is set before the archery scripts are attached.
        avatar.front.head = Go("head").AddComponent<MeshRenderer>();   // where the duck's eyes look
        var graphic = Go("graphic");
        Go("sprite").transform.SetParent(graphic.transform);
        var movement = duck.AddComponent<DuckMovementArchery>();
        (movement.rigidbody, movement.graphic, movement.frontGraphic, movement.backGraphic, movement.gameZone) = (duck.GetComponent<Rigidbody>(), graphic.transform, Go("front"), Go("back"), gameZone);
        var control = duck.AddComponent<DuckControlArchery>();
        (control.fakeArm, control.realArm) = (Go("fake arm").AddComponent<SkinnedMeshRenderer>(), Go("real arm").AddComponent<SkinnedMeshRenderer>());
        // Activated only after movement and control are attached and filled.
        duck.SetActive(true);
        var joint = Go("bow joint");
        Make<DuckBow>(b =>
        {
            b.transform.SetParent(joint.transform);
            b.lineRenderer = Go("line").AddComponent<LineRenderer>();
            (b.arrow, b.bentString, b.flatString) = (Go("arrow"), Go("bent"), Go("flat"));
            (b.wingJoint, b.linkedWingjoint, b.fingerJoint, b.fingerEnd, b.elbowJoint) = (Go("wing"), Go("linked wing"), Go("finger"), Go("finger end"), Go("elbow"));
        }, Go("bow"));

        Transform Spot(string name, Vector3 at) { var t = Go(name).transform; t.SetParent(gameZone.transform); t.position = at; return t; }
        var slider = Go("slider");
        Make<ArcheryManager>(m =>
        {
            (m.doorsToWin, m.zones, m.keyZone, m.timeToFinish) = (2, new[] { room }, keyRoom, 120);
            (m.startSpawn, m.end) = (Spot("start", Vector3.zero), Spot("end", Vector3.right * 10));
            m.slider = slider.AddComponent<RectTransform>();
            slider.AddComponent<UnityEngine.UI.Image>();
            (m.frontWall, m.backWall, m.mainCameraLocation, m.transportCameraLocation) = (Go("front wall"), Go("back wall"), Go("main view"), Go("transport view"));
            (m.gameZone, m.sliderGameObject) = (gameZone, Go("slider holder"));
        });
        Engine.Frame();

        // Each room's door opens once every target left in it is hit; rooms are told apart by where they were spawned.
        void ClearRoomAt(Vector3 at) =>
            Array.ForEach(UnityEngine.Object.FindObjectsOfType<ArcheryZone>().Single(z => z.transform.position == at).GetComponentsInChildren<ArcheryTarget>(), t => t.Hit());
        ClearRoomAt(Vector3.zero);
        // Controls go off while the duck runs through the open door, then come back once it
        // arrives. The game zone has moved to x 10.
        Assert.True(Engine.RunUntil(() => control.disableControls, 200));
        Assert.True(Engine.RunUntil(() => !control.disableControls, 600));   // the duck has run through to the next room
        Assert.Equal(10, gameZone.transform.position.x, 1);
        // The key is not awarded after the first door.
        Assert.False(Inventory.ContainsItem(new SpecialItem(19)));

        ClearRoomAt(Vector3.right * 10);
        // Clearing the second room reaches the key room. Its chest gives item 19 once, and only
        // one chest in the scene ends up opened.
        Assert.True(Engine.RunUntil(() => Inventory.ContainsItem(new SpecialItem(19)), 600));   // the key room's chest
        Assert.Equal(1, Inventory.GetCount(new SpecialItem(19)));
        Assert.Single(UnityEngine.Object.FindObjectsOfType<PrizeChest>(), c => c.opened);
        // Controls stay off after the win, and the game loads the desert.
        Assert.True(control.disableControls);                                // the game is over: no control comes back
        Assert.True(Engine.RunUntil(() => SceneManager.GetActiveScene().name == "Crystal Desert", 600));

        // Back in the desert, holding the key closes the cave's entrance.
        var cave = Go("cave").AddComponent<BoxCollider>().gameObject.AddComponent<CrystalArcheryCaveMinigameEntrance>();
        Engine.Frame();
        Assert.False(cave);
    }
}
