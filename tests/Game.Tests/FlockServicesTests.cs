using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mivoza;
using StandIn;
using TMPro;
using UI.Notifications;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static FlockTests;

public class FlockServicesTests
{
    public FlockServicesTests()
    {
        Engine.Reset(Path.Combine(Path.GetTempPath(), "flockservices-" + Path.GetRandomFileName()));
        SaveData.profile = new SaveData.Profile();
        OwlTasks.completedOwlTaskIds.Clear();
        TrophyManager.completedTrophyIds.Clear();
        TrophyManager.missedTrophiesChecked.Clear();
        PopupManager.instance = new GameObject("Popup Manager").AddComponent<PopupManager>();
    }

    // The "NotificationsManager" prefab's parts: a popup with its texts and buttons, shown in this scene.
    static NotificationsManager MakeNotificationsManager()
    {
        MakeTimeManager(50);
        var popup = new GameObject("Popup");
        popup.AddComponent<Button>();
        var notification = popup.AddComponent<Notification>();
        notification.notificationText = new GameObject("Text").AddComponent<TextMeshProUGUI>();
        notification.notificationActionButton = new GameObject("Action").AddComponent<Button>();
        notification.notificationInfoButton = new GameObject("Info").AddComponent<Button>();
        notification.newlyViewedNotifier = new GameObject("New");
        notification.popupEntryAnimationCurve = notification.popupExitAnimationCurve = new AnimationCurve(new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1));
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
        Assert.Equal(3, Meal.FromIngredients(new List<Ingredient> { new Fish(0, 1), new Crop(2, 1), new Fish(0, 1) }, 4).id);

        // recipe 4 needs pot level 1: below it the same pot is a mixed fallback
        var recipe4 = new List<Ingredient> { new Fish(1, 2), new Crop(1, 2) };
        Assert.Equal(4, Meal.FromIngredients(recipe4, 1).id);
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
        Engine.Frame();

        manager.PushNotificationImmediately(NotificationData.NotificationType.BuildingReady, "Tent");
        var queued = Assert.Single(SaveData.profile.unpushedNotifications);
        Assert.Contains("Tent", queued.text);
        Assert.False(manager.notificationPopup.activeSelf);

        Engine.Frame();

        Assert.True(manager.notificationPopup.activeSelf);
        Assert.Equal(queued.text, manager.notificationPopup.GetComponent<Notification>().notificationText.text);
        Assert.Empty(SaveData.profile.unpushedNotifications);
        Assert.True(Assert.Single(SaveData.profile.pushedNotifications).pushed);
    }

    [Fact]
    public void ARepeatingNotificationIsHeldBackWhileItsTimerRuns()
    {
        var manager = MakeNotificationsManager();
        manager.PushNotificationImmediately(NotificationData.NotificationType.FlockHungry);
        manager.PushNotificationImmediately(NotificationData.NotificationType.FlockHungry);
        Assert.Single(SaveData.profile.unpushedNotifications);
        Assert.Single(SaveData.profile.regularlyPushedNotificationTypes);
    }

    [Fact]
    public void ACompletedOwlTaskPaysItsRewardOnce()
    {
        MakeNotificationsManager();
        var owlTasks = Make<OwlTasks>();
        OwlTasks.CheckTaskCompletion();
        Assert.Empty(OwlTasks.completedOwlTaskIds);

        // task 0: build a toilet, for 10 coins
        SaveData.profile.theFlock.serialisedFlockObjects.Add(new FlockObjectSerialized { category = UpgradeManager.UpgradeUICategory.Misc, id = 3, level = 1 });
        OwlTasks.CheckTaskCompletion();
        Assert.Equal(new[] { 0 }, OwlTasks.completedOwlTaskIds);
        Assert.Equal(NotificationData.NotificationType.OwlTaskComplete, SaveData.profile.unpushedNotifications.Last().type);

        var slot = Make<HeadmasterTaskSlot>(s =>
        {
            s.taskName = s.gameObject.AddComponent<TextMeshProUGUI>();
            s.rewardCount = new GameObject("Count").AddComponent<TextMeshProUGUI>();
            s.complete = new GameObject("Complete");
            s.incomplete = new GameObject("Incomplete");
            s.helpButton = new GameObject("Help");
            s.icon = new GameObject("Icon").AddComponent<Image>();
            s.rewardIcon = new GameObject("RewardIcon").AddComponent<Image>();
            s.rewardButtonBg = new GameObject("RewardButton").AddComponent<Image>();
            s.taskIcons = new Sprite[OwlTasks.owlTasks.Length];
        });
        slot.Init(0);
        Assert.True(slot.complete.activeSelf);

        Assert.True(slot.Collect());
        Assert.False(slot.Collect());
        Assert.Equal(10, Inventory.GetCount(CurrencyItem.Coins(0)));
        Assert.Equal(new[] { 0 }, SaveData.profile.rewardedOwlTaskIds);
        Assert.DoesNotContain(0, OwlTasks.activeTaskIds);
    }

    [Fact]
    public void ATrophyIsWonOnceItsBestScoreThresholdIsReached()
    {
        MakeNotificationsManager();
        Make<TrophyManager>();
        var balancingBeginner = TrophyManager.trophyTasks[0].trophy;

        SaveData.profile.balancingBestScore = 4;
        Engine.Frames(200);
        Assert.False(Inventory.ContainsItem(balancingBeginner));

        SaveData.profile.balancingBestScore = 5;
        Engine.Frames(100);
        Assert.True(Inventory.ContainsItem(balancingBeginner));
        Assert.Contains(balancingBeginner.id, TrophyManager.completedTrophyIds);
        Assert.Contains(SaveData.profile.pushedNotifications.Concat(SaveData.profile.unpushedNotifications),
            n => n.type == NotificationData.NotificationType.TrophyComplete);
    }

    [Fact]
    public void GraduationRaisesOneSkillByOneGrade()
    {
        var duck = Duck.RandomDuck(5);
        var skills = Enumerable.Range(0, 7).Select(i => (Duck.Skill)i).ToArray();
        var before = skills.Select(s => duck.stats.GetStat(s).grade).ToArray();
        var graduation = Make<GraduationManager>(g =>
        {
            g.description = g.gameObject.AddComponent<TextMeshProUGUI>();
            GraduationManager.Grade Grade() => new()
            {
                bg = new GameObject("Bg").AddComponent<Image>(), icon = new GameObject("Icon").AddComponent<Image>(),
                grade = new GameObject("Grade").AddComponent<Image>(), skillPoints = new GameObject("Points").AddComponent<TextMeshProUGUI>(),
            };
            g.gradeBefore = Grade();
            g.gradeAfter = Grade();
            g.skillIcons = new Sprite[7];
            g.grades = new Sprite[10];
            g.hatPrefab = new GameObject("Hat");
        });

        graduation.Init(duck);

        var raised = skills.Where((s, i) => duck.stats.GetStat(s).grade != before[i]).ToArray();
        var skill = Assert.Single(raised);
        Assert.Equal(before[(int)skill] + 1, duck.stats.GetStat(skill).grade);
        Assert.NotEqual(Duck.Stats.Grade.S, before[(int)skill]);
        Assert.True(SaveData.profile.duckGraduated);
    }

    [Fact]
    public void TheTShirtMachinePrintsEachDesignAsANewCostumeWithItsOwnImages()
    {
        var machine = Make<TShirtMachine>(t =>
        {
            t.tShirtCanvas = t.gameObject.AddComponent<RawImage>();
            t.menuContainer = new GameObject("Menu");
            t.drawContainer = new GameObject("Draw");
            t.uploadContainer = new GameObject("Upload");
            t.views = new[] { new TShirtMachine.View { direction = DuckAnimation.Direction.South, mannequinBody = new GameObject("Body"), mannequinWing = new GameObject("Wing") } };
        });
        Engine.Frame();

        machine.SaveTShirt();
        machine.SaveTShirt();

        Assert.Equal(2, SaveData.profile.tShirtCount);
        foreach (var n in new[] { 0, 1 })
        {
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, $"TShirtFront{n}.png")));
            Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, $"TShirtBack{n}.png")));
        }
        var shirts = Inventory.GetItems<Costume>().Where(c => c.id == 33).Select(c => c.customTextureId);
        Assert.Equal(new[] { 0, 1 }, shirts.OrderBy(i => i));
    }
}
