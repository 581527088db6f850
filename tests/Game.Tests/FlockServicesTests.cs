/*
 * Tests the game's flock services: notifications, cooking, owl and mallard tasks, trophies, school
 * graduation, the T-shirt machine, the jelly coin machine, retirement and recruitment. Each xUnit
 * fact builds the components it needs by hand and then drives them. The constructor runs before
 * every fact. It gives each fact its own engine folder, a new save profile and emptied static task
 * and trophy lists, so no state carries over from an earlier fact. Helpers supply the parts the
 * components expect: a notifications manager with its popup, task slots, and duck lists built by
 * the generic Chooser, which uses Part to add child components. Facts advance time with
 * Engine.Frame, Frames and RunUntil, press buttons by invoking onClick, and check
 * SaveData.profile, Inventory and the static id lists.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mivoza;
using StandIn;
using TMPro;
using UI.Notifications;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static FlockTests;
using static FlockLifeTests;
using Category = UpgradeManager.UpgradeUICategory;

public class FlockServicesTests
{
    public FlockServicesTests()
    {
        // A random folder under the temp path gives each fact its own files, such as the T-shirt
        // images saved later, so a file from one fact cannot satisfy another fact's File.Exists
        // check.
        Engine.Reset(Path.Combine(Path.GetTempPath(), "flockservices-" + Path.GetRandomFileName()));
        SaveData.profile = new SaveData.Profile();
        Inventory.ForceLoad();
        // These id lists are static, so they outlive the test instance; without clearing them, a
        // task or trophy completed in one fact would already count as done in the next.
        OwlTasks.completedOwlTaskIds.Clear();
        MallardTasks.completedMallardTaskIds.Clear();
        MallardTasks.activeTaskIds.Clear();
        TrophyManager.completedTrophyIds.Clear();
        TrophyManager.missedTrophiesChecked.Clear();
        RecruitQueue.ResetUpdatedStatus(); // a new run has queued no recruit since the last flock visit
        // A fresh popup manager for every fact, so its popupQueue and window start empty for the
        // assertions on them.
        PopupManager.instance = new GameObject("Popup Manager").AddComponent<PopupManager>();
    }

    // The "NotificationsManager" prefab's parts: a popup with its texts and buttons, shown in this scene.
    internal static NotificationsManager MakeNotificationsManager()
    {
        // Created before the manager so the manager has a time manager from its first frame.
        MakeTimeManager(50);
        var popup = new GameObject("Popup");
        popup.AddComponent<Button>();
        var notification = popup.AddComponent<Notification>();
        notification.notificationText = new GameObject("Text").AddComponent<TextMeshProUGUI>();
        notification.notificationActionButton = new GameObject("Action").AddComponent<Button>();
        notification.notificationInfoButton = new GameObject("Info").AddComponent<Button>();
        notification.newlyViewedNotifier = new GameObject("New");
        // Both tangents are 1 at points (0,0) and (1,1), so entry and exit both follow a straight
        // line from 0 to 1.
        notification.popupEntryAnimationCurve = notification.popupExitAnimationCurve = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
        // The popup is handed to the manager instead of built by it, so the tests can read its
        // activeSelf and its text directly.
        return Make<NotificationsManager>(m =>
        {
            m.notificationPopup = popup;
            m.scenesToShowNotifications = new List<string> { "" };
        });
    }

    [Fact]
    public void ARecipesExactIngredientsInAnyOrderCookItsMealAndOthersAFallback()
    {
        // recipe 3: two of fish 0 and one crop 2, at any pot level
        Assert.Equal(3, Meal.FromIngredients(new List<Ingredient> { new Crop(2, 1), new Fish(0, 2) }, 0).id);
        // The two separate one-unit stacks of fish 0 add up to the recipe's two, in a different
        // order and at pot level 4, so matching sums units by ingredient and ignores order and a
        // higher pot.
        Assert.Equal(3, Meal.FromIngredients(new List<Ingredient> { new Fish(0, 1), new Crop(2, 1), new Fish(0, 1) }, 4).id);

        // recipe 4 needs pot level 1: below it the same pot is a mixed fallback
        var recipe4 = new List<Ingredient> { new Fish(1, 2), new Crop(1, 2) };
        Assert.Equal(4, Meal.FromIngredients(recipe4, 1).id);
        // The same two stacks in a level-0 pot miss recipe 4's level-1 minimum and give meal 32,
        // the same result as the mixed overflow case below.
        Assert.Equal(32, Meal.FromIngredients(recipe4, 0).id);

        Assert.Equal(23, Meal.FromIngredients(new List<Ingredient> { new Crop(3, 2) }, 4).id); // one stack: its single dish
        Assert.Equal(26, Meal.FromIngredients(new List<Ingredient> { new Fish(1, 3) }, 4).id);
        Assert.Equal(30, Meal.FromIngredients(new List<Ingredient> { new Crop(4, 1), new Crop(3, 1) }, 4).id); // crops only
        Assert.Equal(31, Meal.FromIngredients(new List<Ingredient> { new Fish(4, 1), new Fish(3, 1) }, 4).id); // fish only
        Assert.Equal(32, Meal.FromIngredients(new List<Ingredient> { new Fish(0, 3), new Crop(2, 1) }, 4).id); // one unit too many
    }

    [Fact]
    public void ANotificationIsQueuedThenShownAsAPopupOnTheNextFrame()
    {
        var manager = MakeNotificationsManager();
        // The manager gets its first frame before anything is pushed, so the frame after the push
        // is the one that shows the popup.
        Engine.Frame();

        manager.PushNotificationImmediately(NotificationData.NotificationType.BuildingReady, "Tent");
        // Pushing only queues the entry in the save profile; the popup is still hidden on the same
        // frame.
        var queued = Assert.Single(SaveData.profile.unpushedNotifications);
        Assert.Contains("Tent", queued.text);
        Assert.False(manager.notificationPopup.activeSelf);

        // A single frame moves the entry from unpushed to pushed, marks it pushed and shows its
        // text.
        Engine.Frame();

        Assert.True(manager.notificationPopup.activeSelf);
        Assert.Equal(queued.text, manager.notificationPopup.GetComponent<Notification>().notificationText.text);
        Assert.Empty(SaveData.profile.unpushedNotifications);
        Assert.True(Assert.Single(SaveData.profile.pushedNotifications).pushed);
    }

    [Fact]
    public void ANotificationForALaterGameTimeShowsOnceTheClockReachesIt()
    {
        var manager = MakeNotificationsManager();
        Engine.Frame();

        // Due one game-time unit after now, instead of at once.
        manager.PushNotificationAtGameTime(SaveData.profile.gameTime + 1, NotificationData.NotificationType.BuildingReady, "Tent");
        // Thirty frames are not enough for the clock to reach the due time, so the entry is still
        // queued and the popup hidden.
        Engine.Frames(30);
        Assert.False(manager.notificationPopup.activeSelf);
        Assert.Single(SaveData.profile.unpushedNotifications);

        // Up to 60 more frames are allowed for the clock to pass the due time and show the popup.
        Assert.True(Engine.RunUntil(() => manager.notificationPopup.activeSelf, 60));
        Assert.Contains("Tent", manager.notificationPopup.GetComponent<Notification>().notificationText.text);
        Assert.Empty(SaveData.profile.unpushedNotifications);
    }

    [Fact]
    public void ARepeatingNotificationIsHeldBackWhileItsTimerRuns()
    {
        var manager = MakeNotificationsManager();
        // FlockHungry is a repeating type. The first push queues it and starts its timer.
        manager.PushNotificationImmediately(NotificationData.NotificationType.FlockHungry);
        // This second push comes while the timer runs, so nothing is queued and the type is
        // recorded once, not twice.
        manager.PushNotificationImmediately(NotificationData.NotificationType.FlockHungry);
        Assert.Single(SaveData.profile.unpushedNotifications);
        Assert.Single(SaveData.profile.regularlyPushedNotificationTypes);
    }

    // A task window's slot with the parts its prefab gives it.
    static T MakeTaskSlot<T>(int taskCount) where T : TaskSlot => Make<T>(s =>
    {
        // The name text sits on the slot's own object; the other parts are separate objects, as
        // the prefab's children would be.
        s.taskName = s.gameObject.AddComponent<TextMeshProUGUI>();
        s.rewardCount = new GameObject("Count").AddComponent<TextMeshProUGUI>();
        s.complete = new GameObject("Complete");
        s.incomplete = new GameObject("Incomplete");
        s.helpButton = new GameObject("Help");
        s.icon = new GameObject("Icon").AddComponent<Image>();
        s.rewardIcon = new GameObject("RewardIcon").AddComponent<Image>();
        s.rewardButtonBg = new GameObject("RewardButton").AddComponent<Image>();
        // One sprite slot per task in the window's task list.
        s.taskIcons = new Sprite[taskCount];
    });

    [Fact]
    public void ACompletedOwlTaskPaysItsRewardOnce()
    {
        MakeNotificationsManager();
        var owlTasks = Make<OwlTasks>();
        // With nothing built, no task is complete yet.
        OwlTasks.CheckTaskCompletion();
        Assert.Empty(OwlTasks.completedOwlTaskIds);

        // task 0: build a toilet, for 10 coins
        SaveData.profile.theFlock.serialisedFlockObjects.Add(new FlockObjectSerialized { category = UpgradeManager.UpgradeUICategory.Misc, id = 3, level = 1 });
        OwlTasks.CheckTaskCompletion();
        // The toilet entry alone completes task 0 and queues an OwlTaskComplete notification.
        Assert.Equal(new[] { 0 }, OwlTasks.completedOwlTaskIds);
        Assert.Equal(NotificationData.NotificationType.OwlTaskComplete, SaveData.profile.unpushedNotifications.Last().type);

        var slot = MakeTaskSlot<HeadmasterTaskSlot>(OwlTasks.owlTasks.Length);
        // Initialising the slot for task 0 shows its complete marker because the task is already
        // complete.
        slot.Init(0);
        Assert.True(slot.complete.activeSelf);

        // The first Collect pays and returns true. The second returns false and pays nothing, so
        // the coin count stays at 10.
        Assert.True(slot.Collect());
        Assert.False(slot.Collect());
        Assert.Equal(10, Inventory.GetCount(CurrencyItem.Coins(0)));
        Assert.Equal(new[] { 0 }, SaveData.profile.rewardedOwlTaskIds);
        // A rewarded task leaves the active list as well as entering the rewarded list.
        Assert.DoesNotContain(0, OwlTasks.activeTaskIds);
    }

    [Fact]
    public void ATrophyIsWonOnceItsBestScoreThresholdIsReached()
    {
        MakeNotificationsManager();
        Make<TrophyManager>();
        // The fact uses the first trophy task, whose threshold lies between the scores 4 and 5
        // tried below.
        var balancingBeginner = TrophyManager.trophyTasks[0].trophy;

        SaveData.profile.balancingBestScore = 4;
        // Two hundred frames give the manager time to check; a best score of 4 is still below the
        // threshold.
        Engine.Frames(200);
        Assert.False(Inventory.ContainsItem(balancingBeginner));

        SaveData.profile.balancingBestScore = 5;
        Engine.Frames(100);
        Assert.True(Inventory.ContainsItem(balancingBeginner));
        Assert.Contains(balancingBeginner.id, TrophyManager.completedTrophyIds);
        // The trophy notification may already have been shown or may still be waiting, so both
        // lists are searched.
        Assert.Contains(SaveData.profile.pushedNotifications.Concat(SaveData.profile.unpushedNotifications),
            n => n.type == NotificationData.NotificationType.TrophyComplete);
    }

    [Fact]
    public void ADuckSeatedInTheSchoolGraduatesOneGradeHigherOnceItsClassTimeHasRunOnTheClock()
    {
        var duck = Duck.RandomDuck(5);
        var other = Duck.RandomDuck(5);
        (duck.id, other.id) = (1, 2);
        SaveData.profile.flockDucks = new List<Duck> { duck, other };
        // The duck sent to school starts as the main duck; once seated it must hand that role to
        // the other duck.
        SaveData.profile.mainDuck = duck;
        // A level-1 School building, which the school scene needs before its capsule can be used.
        SaveData.profile.theFlock.serialisedFlockObjects.Add(new FlockObjectSerialized { name = "School", category = UpgradeManager.UpgradeUICategory.ShopsTrainingCenter, level = 1 });
        MakeTimeManager(50);
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        var prefabs = new GameObject("Prefabs").transform;
        // The inactive holder keeps the prefabs from running; only their copies run.
        prefabs.gameObject.SetActive(false);
        var chooserWindow = new GameObject("Duck Chooser");
        chooserWindow.transform.SetParent(prefabs);
        // The school's list uses slot 4 with DuckPreviewGrades cards: seven grade images, one per
        // skill from 0 to 6, and ten grade sprites.
        Chooser<DuckPreviewGrades>(chooserWindow.transform, prefabs, 4, card =>
        {
            card.grades = Enumerable.Range(0, 7).Select(i => new DuckPreviewGrades.Grade { skill = (Duck.Skill)i, image = Part<Image>(card.transform) }).ToArray();
            card.gradeSprites = new Sprite[10];
        }).gameObject.AddComponent<RectTransform>();
        MenusTests.Prefab("Duck Chooser", chooserWindow);
        var graduation = new GameObject("Graduation");
        graduation.transform.SetParent(prefabs);
        var manager = graduation.AddComponent<GraduationManager>();
        manager.description = Part<TextMeshProUGUI>(graduation.transform);
        GraduationManager.Grade Grade() => new()
        {
            bg = Part<Image>(graduation.transform), icon = Part<Image>(graduation.transform),
            grade = Part<Image>(graduation.transform), skillPoints = Part<TextMeshProUGUI>(graduation.transform),
        };
        (manager.gradeBefore, manager.gradeAfter) = (Grade(), Grade());
        (manager.skillIcons, manager.grades) = (new Sprite[7], new Sprite[10]);
        (manager.hatPrefab, manager.sunbeam) = (new GameObject("Hat"), Part<RectTransform>(graduation.transform));
        // One more RawImage child under the graduation window, with no field holding it.
        Part<RawImage>(graduation.transform);
        MenusTests.Prefab("Graduation", graduation);

        var capsule = Make<SchoolCapsule>(c =>
        {
            // The capsule's button calls Click, as in the scene, so invoking onClick below goes
            // through the real handler.
            c.gameObject.AddComponent<ButtonMivoza>().onClick.AddListener(c.Click);
            (c.name, c.state, c.time) = (Part<TextMeshProUGUI>(c.transform), Part<TextMeshProUGUI>(c.transform), Part<TextMeshProUGUI>(c.transform));
            (c.selectedContainer, c.lockedCover, c.avatar, c.missingDuck) = (new GameObject("Selected"), new GameObject("Locked"), new GameObject("Avatar"), new GameObject("Missing"));
            c.closeButton = Part<ButtonMivoza>(c.transform).gameObject;
        });
        Make<SchoolScene>(scene => (scene.schoolCapsules, scene.darkCover) = (new List<SchoolCapsule> { capsule }, Part<Image>(scene.transform)));
        // One frame lets the school scene and its capsule start before the first click.
        Engine.Frame();
        var button = capsule.GetComponent<Button>();

        // Clicking the empty capsule opens the duck chooser; two frames let it appear before the
        // card is looked up.
        button.onClick.Invoke();
        Engine.Frames(2);
        var card = DuckChooser.instance.GetDuckPreview(duck);
        // The card prefab's wiring is copied by hand: its button calls the grades card's Click,
        // which seats the duck.
        card.GetComponent<Button>().onClick.AddListener(((DuckPreviewGrades)card).Click);
        card.GetComponent<Button>().onClick.Invoke();
        Assert.True(duck.isTrainingInSchool);
        Assert.Same(other, SaveData.profile.mainDuck);

        // The seven grades before class, used after graduation to find which skill changed.
        var grades = Enumerable.Range(0, 7).Select(i => duck.stats.GetStat((Duck.Skill)i).grade).ToArray();
        Engine.Frames(60 * 310 - 30); // 309.5 s of the 359 s class
        Assert.Equal("49s remaining", capsule.time.text);
        // Visuals paused as the game pauses them (inside a building, a shop): the class time still runs.
        TimeManager.instance.pauseVisuals = true;
        // Up to 60 × 60 frames, a minute, covers the remaining 49.5 s even with visuals paused.
        Assert.True(Engine.RunUntil(() => capsule.state.text == "Ready to graduate", 60 * 60));

        Engine.Frames(30);
        // Clicking the ready capsule graduates the duck and opens the graduation popup.
        button.onClick.Invoke();
        Assert.True(Engine.RunUntil(() => PopupManager.instance.window, 60));
        // Exactly one of the seven skills changes, and it goes up by exactly one grade.
        var raised = Enumerable.Range(0, 7).Where(i => duck.stats.GetStat((Duck.Skill)i).grade != grades[i]).ToArray();
        var skill = Assert.Single(raised);
        Assert.Equal(grades[skill] + 1, duck.stats.GetStat((Duck.Skill)skill).grade);
        Assert.True(SaveData.profile.duckGraduated);
        // The duck is only released from school a little after the graduation window opens, so the
        // fact waits for it.
        Assert.True(Engine.RunUntil(() => !duck.isTrainingInSchool, 60));
    }

    [Fact]
    public void TheTShirtMachinePrintsEachDesignAsANewCostumeWithItsOwnImages()
    {
        var machine = Make<TShirtMachine>(t =>
        {
            // The canvas sits on the machine's own object; the menu, draw and upload containers
            // are separate objects.
            t.tShirtCanvas = t.gameObject.AddComponent<RawImage>();
            t.menuContainer = new GameObject("Menu");
            t.drawContainer = new GameObject("Draw");
            t.uploadContainer = new GameObject("Upload");
            // A single view, facing south, with its mannequin body and wing.
            t.views = new[] { new TShirtMachine.View { direction = DuckAnimation.Direction.South, mannequinBody = new GameObject("Body"), mannequinWing = new GameObject("Wing") } };
        });
        Engine.Frame();

        // Each save adds to the profile's tShirtCount and writes front and back images numbered by
        // the count before the save: 0 for the first and 1 for the second.
        machine.SaveTShirt();
        machine.SaveTShirt();

        Assert.Equal(2, SaveData.profile.tShirtCount);
        foreach (var n in new[] { 0, 1 })
        {
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, $"TShirtFront{n}.png")));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, $"TShirtBack{n}.png")));
        }
        // Each print is a costume with id 33 whose customTextureId matches its image number. Both
        // are compared after sorting, so order in the inventory does not matter.
        var shirts = Inventory.GetItems<Costume>().Where(c => c.id == 33).Select(c => c.customTextureId);
        Assert.Equal(new[] { 0, 1 }, shirts.OrderBy(i => i));
    }
    [Fact]
    public void ACompletedMallardTaskIsFoundOnceCheckingStartsAndPaysItsRewardOnce()
    {
        MakeNotificationsManager();
        Make<MallardTasks>();
        SaveData.profile.duckGraduated = true; // task 2: graduate a duck, for 50 crystal feathers
        // Sixty frames of checking would be enough, yet nothing completes while the tasks are
        // inactive.
        Engine.Frames(60);
        Assert.Empty(MallardTasks.completedMallardTaskIds); // not checked before the tasks are activated

        SaveData.profile.mallardTasksActivated = true;
        // Once activated, the next checks find task 2 already met by the earlier graduation flag.
        Engine.Frames(60);
        Assert.Equal(new[] { 2 }, MallardTasks.completedMallardTaskIds);

        var slot = MakeTaskSlot<SmugglerTaskSlot>(MallardTasks.mallardTasks.Length);
        // Task 2's slot pays 50 crystal feathers on the first Collect and nothing on the second.
        slot.Init(2);
        Assert.True(slot.Collect());
        Assert.False(slot.Collect());
        Assert.Equal(50, Inventory.GetCount(CurrencyItem.CrystalFeathers(0)));
        Assert.Equal(new[] { 2 }, SaveData.profile.rewardedMallardTaskIds);
        // Task 2 leaves the active list, and 0, 1 and 3 stay in order.
        Assert.Equal(new[] { 0, 1, 3 }, MallardTasks.activeTaskIds);
    }

    [Fact]
    public void TheJellyCoinMachineSpendsOneCoinAShotAndPaysThePrizeTheJellyLandsOn()
    {
        // The jelly coin machine building at level 2 picks the second of the two machine objects
        // below.
        SaveData.profile.theFlock.serialisedFlockObjects.Add(new FlockObjectSerialized { category = UpgradeManager.UpgradeUICategory.Misc, id = 2, level = 2 });
        // Exactly one jelly coin, so a first shot succeeds and a second finds none.
        SaveData.profile.jellyCoins = 1;
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        new GameObject("Camera") { tag = "MainCamera" }.AddComponent<Camera>(); // the win shakes it
        T Part<T>(string name) where T : Component => new GameObject(name).AddComponent<T>();
        var machine = Make<JellyCoinMachineController>(m =>
        {
            // Empty arrays for the moving parts, so the machine has nothing to animate.
            m.rotators = new JellyCoinMachineController.Rotator[0];
            m.flippers = new JellyCoinMachineController.Flipper[0];
            m.wobbles = new JellyCoinMachineController.Wobble[0];
            m.cogs = new JellyCoinMachineController.Cog[0];
            m.confettis = new ParticleSystem[0];
            m.shooterPivot = new GameObject("Pivot").transform;
            m.shooter = new GameObject("Shooter").transform;
            m.starBurst = new GameObject("StarBurst").transform;
            m.scruffyGraphic = new GameObject("Scruffy").transform;
            // six prize slots along the bottom row, 2 units apart
            m.prizeTransforms = Enumerable.Range(0, 6).Select(i =>
            {
                var prize = Part<SpriteRenderer>("Prize" + i).transform;
                prize.position = new Vector3(i * 2, -4, 0);
                return prize;
            }).ToArray();
            m.jelly = Part<Rigidbody2D>("Jelly");
            m.jelly.gameObject.AddComponent<TrailRenderer>();
            m.jellyParticles = Part<ParticleSystem>("JellyParticles");
            m.coinParticles = Part<ParticleSystem>("CoinParticles");
            m.coinCounter = Part<TextMeshProUGUI>("Counter");
            m.ropeAnimationUI = Part<RopeAnimationUI>("Rope");
            m.jellyCoinMachines = new[] { new GameObject("Level1"), new GameObject("Level2") };
            m.skillBg = Part<SpriteRenderer>("SkillBg");
            m.shootButton = Part<RectTransform>("Shoot");
            m.shootButton.gameObject.AddComponent<CanvasGroup>();
            m.shootButton.gameObject.AddComponent<ButtonMivoza>();
            m.exitButton = Part<RectTransform>("Exit");
        });
        Engine.Frame();
        // The level-2 building shows jellyCoinMachines[1] and hides [0], one object per level
        // counted from 1.
        Assert.True(machine.jellyCoinMachines[1].activeSelf);
        Assert.False(machine.jellyCoinMachines[0].activeSelf);

        // Shooting spends the coin at once, before the jelly lands.
        machine.Shoot();
        Assert.Equal(0, SaveData.profile.jellyCoins);
        // Slot 4 is at x = 8, so the jelly at x = 8.5 is nearer slot 4 than slot 5 at x = 10.
        machine.jelly.position = machine.prizeTransforms[4].position + Vector3.right * 0.5f; // the jelly falls into slot 4
        Engine.Frames(60);

        Assert.Equal(250, Inventory.GetCount(CurrencyItem.Coins(0))); // 125 coins a machine level
        // After paying out, the jelly is moved back to y = 20.
        Assert.Equal(20, machine.jelly.position.y); // parked above the machine again

        machine.Shoot(); // no jelly coin left: no shot, the jelly stays parked
        Assert.Equal(20, machine.jelly.position.y);
        Assert.Equal(0, SaveData.profile.jellyCoins);
    }
    // One of the retirement window's duck lists, with the card prefab it fills itself from.
    static T Part<T>(Transform parent) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        // Passing false keeps the new child's local position, rotation and scale as created
        // instead of preserving its world values.
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    // A duck list, with the card prefab of its kind in the slot the list fills itself from.
    static DuckChooser Chooser<TCard>(Transform window, Transform prefabs, int slot, System.Action<TCard> fill) where TCard : DuckPreview
    {
        // The card is built under the prefabs holder, so it stays inactive and the list clones it.
        var card = new GameObject("Card");
        card.transform.SetParent(prefabs);
        card.AddComponent<RectTransform>();
        card.AddComponent<ButtonMivoza>();
        var preview = card.AddComponent<TCard>();
        preview.container = Part<RectTransform>(card.transform);
        preview.title = Part<Image>(preview.container);
        // Two extra images with no fields: one under the container and one under the avatar
        // background.
        Part<Image>(preview.container);
        preview.avatarBg = Part<Image>(card.transform);
        Part<Image>(preview.avatarBg.transform);
        preview.avatarGradient = Part<Image>(card.transform);
        preview.nameLabel = Part<TextMeshProUGUI>(card.transform);
        preview.avatar = Part<RawImage>(card.transform);
        preview.schoolCover = new GameObject("School Cover");
        preview.schoolCover.transform.SetParent(card.transform);
        // The caller adds the parts specific to this card kind before the chooser is built.
        fill(preview);

        var chooser = Part<DuckChooser>(window);
        chooser.gameObject.AddComponent<CanvasGroup>();
        Part<ScrollRect>(chooser.transform).viewport = Part<RectTransform>(chooser.transform);
        chooser.content = Part<RectTransform>(chooser.transform);
        // Five prefab slots, and only the given slot holds a card; the card type must match the
        // slot the list uses.
        chooser.previewPrefabs = new GameObject[5];
        chooser.previewPrefabs[slot] = card;
        chooser.sortingDropdown = MenusTests.Dropdown();
        chooser.sortingDropdown.transform.SetParent(chooser.transform);
        // The option prefab is moved under the inactive holder, so only its copies run, like the
        // card.
        chooser.sortingDropdown.optionPrefab.transform.SetParent(prefabs);
        chooser.sortingDropdown.button.AddComponent<Button>();
        chooser.bottomGradient = Part<Image>(chooser.transform);
        chooser.closeButton = Part<ButtonMivoza>(chooser.transform);
        return chooser;
    }

    // The retirement window's list: cards showing what each duck wears.
    static DuckChooser Chooser(Transform window, Transform prefabs) => Chooser<DuckPreviewEquippedItems>(window, prefabs, 1, preview =>
    {
        // Slot 1 with DuckPreviewEquippedItems cards, whose level label and hat, costume and shoe
        // icons and placeholders are filled here.
        var card = preview.transform;
        preview.levelLabel = Part<TextMeshProUGUI>(card);
        (preview.hatIcon, preview.costumeIcon, preview.shoeIcon) = (Part<RawImage>(card), Part<RawImage>(card), Part<RawImage>(card));
        (preview.hatPlaceholder, preview.costumePlaceholder, preview.shoePlaceholder) = (Part<RawImage>(card), Part<RawImage>(card), Part<RawImage>(card));
    });

    // The duck's card in a list, its button wired to the card's Click as the prefab wires it.
    static Button Card(DuckChooser chooser, Duck duck)
    {
        // The card is the chooser's copy for this duck, not the prefab.
        var card = chooser.GetDuckPreview(duck);
        var button = card.GetComponent<Button>();
        // The cast holds because both retirement lists are built with DuckPreviewEquippedItems
        // cards.
        button.onClick.AddListener(((DuckPreviewEquippedItems)card).Click);
        return button;
    }

    [Fact]
    public void ADuckIsRetiredAndUnretiredFromItsCardAfterTheConfirmAndTheFlockKeepsThree()
    {
        // Four random ducks with ids 0 to 3.
        var ducks = Enumerable.Range(0, 4).Select(i => { var d = Duck.RandomDuck(i); d.id = i; return d; }).ToList();
        // ToList copies the list, so retiring from the profile's list leaves ducks intact as the
        // expected order.
        SaveData.profile.flockDucks = ducks.ToList();
        MenusTests.PopupPrefabs();
        new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        // Prefabs sit under an inactive holder, so only their copies run.
        var prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);
        var window = new GameObject("Retirement");
        window.transform.SetParent(prefabs);
        var retirement = window.AddComponent<RetirementManager>();
        // Both lists have the same shape; the first shows the flock and the second shows the
        // retired ducks.
        retirement.flockDuckChooser = Chooser(window.transform, prefabs);
        retirement.retireDuckChooser = Chooser(window.transform, prefabs);
        (retirement.flockTitle, retirement.retireTitle) = (new GameObject("Flock Title").AddComponent<RopeAnimationUI>(), new GameObject("Retire Title").AddComponent<RopeAnimationUI>());
        (retirement.flockDuckCount, retirement.housesCount, retirement.retiredDuckCount) =
            (new GameObject("Flock").AddComponent<TextMeshProUGUI>(), new GameObject("Houses").AddComponent<TextMeshProUGUI>(), new GameObject("Retired").AddComponent<TextMeshProUGUI>());
        retirement.closeButton = new GameObject("Close").AddComponent<ButtonMivoza>();
        MenusTests.Prefab("Retirement", window);
        // The window opens by queuing a Retirement popup, and the manager shows it within 60
        // frames.
        PopupManager.AddToQueue(new Retirement());
        Assert.True(Engine.RunUntil(() => PopupManager.instance.window, 60));

        // The window is looked up on every call instead of kept, because the test waits for it to
        // show again after each confirm.
        RetirementManager Shown() => PopupManager.instance.window.GetComponent<RetirementManager>();
        // Picking the fourth duck only raises a confirm popup.
        Card(Shown().flockDuckChooser, ducks[3]).onClick.Invoke();
        Assert.Equal(4, SaveData.profile.flockDucks.Count); // nothing happens until confirmed
        MenusTests.PopupButton(1).onClick.Invoke(); // "Retire"
        // Confirming removes ducks[3] and keeps the first three in order.
        Assert.Equal(ducks.Take(3), SaveData.profile.flockDucks);
        Assert.Equal(new[] { ducks[3] }, SaveData.profile.retiredDucks);

        // After the confirm, the fact waits up to 120 frames for the retirement window to show
        // again.
        Assert.True(Engine.RunUntil(() => PopupManager.instance.window && Shown(), 120));
        Assert.Equal("1", Shown().retiredDuckCount.text);
        // With three ducks left, picking another is refused with a popup, and the flock stays at
        // three.
        Card(Shown().flockDuckChooser, ducks[0]).onClick.Invoke();
        Assert.Contains("isn't big enough", MenusTests.PopupText());
        Assert.Equal(3, SaveData.profile.flockDucks.Count);

        // The retired duck comes back from its own list, after its confirm.
        MenusTests.PopupButton(0).onClick.Invoke(); // "Okay"
        // The fact also waits for the closing popup to finish, so the next click reaches the
        // reopened window.
        Assert.True(Engine.RunUntil(() => PopupManager.instance.window && Shown() && !PopupManager.instance.IsClosing(), 120));
        Card(Shown().retireDuckChooser, ducks[3]).onClick.Invoke();
        MenusTests.PopupButton(1).onClick.Invoke(); // "Unretire"
        // The duck goes back to the flock, which is four again, and the retired list empties.
        Assert.Equal(4, SaveData.profile.flockDucks.Count);
        Assert.Empty(SaveData.profile.retiredDucks);
    }

    [Fact]
    public void ARecruitJoinsOnlyWithAFreeHouseAndAFlockBelowFifteen()
    {
        NewShelf();
        WellRow();
        TentRow();
        AvatarImageHelper();
        Music.Init();
        var main = Duck.RandomDuck(0);
        // Id 1 matches housingDuckID 1 on the first house, so the main duck occupies it.
        main.id = 1;
        var (recruit, next) = (Duck.RandomDuck(0), Duck.RandomDuck(1));
        foreach (var duck in new[] { recruit, next })
        {
            duck.appearance.hat.id = duck.appearance.costume.id = duck.appearance.shoe.id = -1;
            // The two queued recruits: recruit is offered first and next after it.
            SaveData.profile.recruitmentQueue.Add(new RecruitQueue.RecruitQueueDuck { duck = duck, areaRaceId = -1 });
        }
        // A training building plus two houses, one already taken by the main duck, leaves exactly
        // one free house.
        var flock = LoadFlock(new List<Duck> { main }, Saved(Category.ShopsTrainingCenter, 10, 0, 0, 2),
            Saved(Category.Housing, 1, -3, 3, housingDuckID: 1), Saved(Category.Housing, 1, 3, 3));
        // The scene's HUD, which hides while the welcome plays.
        FlockHud();
        var welcome = Make<WelcomeToTheFlock>(w =>
        {
            w.beams1 = new GameObject("Beams1").AddComponent<Image>();
            w.beams2 = new GameObject("Beams2").AddComponent<Image>();
            w.blur = new GameObject("Blur").AddComponent<Image>();
            w.duckSwap = new GameObject("Swap").AddComponent<Image>();
            w.duckImage = new GameObject("Duck").AddComponent<RawImage>();
            w.title = new GameObject("Title").AddComponent<TextMeshProUGUI>();
            w.name = new GameObject("Name").AddComponent<TextMeshProUGUI>();
        });
        // Two frames let the flock and the welcome start before any window opens.
        Engine.Frames(2);
        // Each call builds a new window and fills it from the recruit queue, so it shows the
        // current house count and front duck.
        Recruitment.RecruitWindowManager OpenWindow()
        {
            T Ui<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();
            var window = Make<Recruitment.RecruitWindowManager>(r =>
            {
                r.exitButton = Ui<Button>(); r.addButton = Ui<Button>();
                r.houseIcon = Ui<Image>(); r.areaBanner = Ui<Image>();
                r.houseCount = Ui<TextMeshProUGUI>(); r.duckNameText = Ui<TextMeshProUGUI>(); r.title = Ui<TextMeshProUGUI>();
                r.totalLevelText = Ui<TextMeshProUGUI>(); r.recruitQueueSizeText = Ui<TextMeshProUGUI>();
                r.hatIcon = Ui<RawImage>(); r.costumeIcon = Ui<RawImage>(); r.shoeIcon = Ui<RawImage>(); r.duckAvatarImage = Ui<RawImage>();
                r.nicknameField = Ui<TMP_InputField>();
                r.statBars = new StatBar[0];
                // One banner sprite slot per WorldMap.Area value.
                r.areaBannerSprites = new Sprite[System.Enum.GetValues(typeof(WorldMap.Area)).Length];
            });
            window.PopulateFromRecruitQueue();
            return window;
        }

        // Two houses, one duck: the welcome plays for the recruit, who then joins the flock.
        var window = OpenWindow();
        // Two houses minus the one taken gives one free house.
        Assert.Equal("1", window.houseCount.text);
        window.addButton.onClick.Invoke();
        // With room, no popup is queued; the welcome plays and the flock is animating.
        Assert.Empty(PopupManager.instance.popupQueue);
        Assert.True(welcome.gameObject.activeSelf);
        Assert.Equal(recruit.name, welcome.name.text);
        Assert.Equal(TheFlockManager.State.Animating, flock.state);
        // The welcome may take up to 600 frames, after which the recruit is in both the save and
        // the live flock and the flock is idle.
        Assert.True(Engine.RunUntil(() => !welcome.gameObject.activeSelf, 60 * 10));
        Assert.Equal(new[] { main, recruit }, SaveData.profile.flockDucks);
        Assert.Equal(new[] { main, recruit }, flock.duckAIs.Select(ai => ai.GetDuck()));
        Assert.Equal(TheFlockManager.State.Idle, flock.state);
        // The accepted recruit leaves the queue, and next is now its only entry.
        Assert.Same(next, RecruitQueue.Get().Single().duck);
        Engine.Frames(60); // the music comes back up

        // Two houses, two ducks: no room for the next one.
        window = OpenWindow();
        // Both houses are now taken, so no house is free.
        Assert.Equal("0", window.houseCount.text);
        window.addButton.onClick.Invoke();
        // The refusal queues a message popup, then the recruit window again, so it reopens after
        // the message.
        Assert.Contains("build a tent", PopupManager.instance.popupQueue.OfType<SingleButtonNoTitle>().Single().message);
        Assert.IsType<Recruitment.RecruitWindow>(PopupManager.instance.popupQueue.Last());
        Assert.False(welcome.gameObject.activeSelf);

        // Fifteen ducks fill the flock whatever the houses: the window offers retirement instead.
        PopupManager.instance.popupQueue.Clear();
        // Thirteen more ducks on top of the two make fifteen, the cap, while still only two houses
        // exist.
        SaveData.profile.flockDucks.AddRange(Enumerable.Range(3, 13).Select(i => Duck.RandomDuck(0)));
        window = OpenWindow();
        window.addButton.onClick.Invoke();
        // At fifteen, the full-flock popup with a title is queued, whatever the houses.
        Assert.Equal("The Flock is full", PopupManager.instance.popupQueue.OfType<TwoButtonTitle>().Single().title);
    }
}
