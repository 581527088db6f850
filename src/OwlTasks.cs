/*
 * Tracks a fixed, ordered list of flock tasks, each with a condition over save data and a reward.
 * A single persistent instance picks up to three unrewarded tasks as the active set. While owl
 * tasks are activated in the profile, it polls the active tasks' conditions, marks the ones that
 * pass as completed and pushes a notification for each. A task leaves the active set only when
 * GiveReward records its index in the profile's rewarded list, which also refills the set with the
 * next unrewarded task.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UI.Notifications;
using Mivoza;
public class OwlTasks : MonoBehaviour
{
    static OwlTasks instance;

    /// <summary>
    /// True once the rewarded list holds at least as many entries as there are tasks, 11 here; it
    /// compares counts only, not which indices are present.
    /// </summary>
    public static bool allComplete => SaveData.profile.rewardedOwlTaskIds.Count >= owlTasks.Length;
    
    /// <summary>
    /// A task's id is its index in this array, and those ids are what the profile stores as
    /// rewarded, so inserting or reordering entries changes which saved progress maps to which
    /// task; array order is also the order in which tasks become active.
    /// </summary>
    public static FlockTask[] owlTasks = new FlockTask[]
    {
        new FlockTask()
        {
            name = "Build a Toilet",
            description = "Your poor ducks are bursting! Build them a *Toilet* so they have somewhere to go",
            condition = () => SaveData.IsBuilt(UpgradeManager.UpgradeUICategory.Misc, 3),
            reward = new CurrencyItem(0, 10),
        },
        new FlockTask()
        {
            name = "Build a Lumber Tree",
            description = "The more *Lumber Trees* you have, the faster your ducks can collect *wood.* Build one using the *Upgrade Well*",
            condition = () => SaveData.CountBuilt(UpgradeManager.UpgradeUICategory.Resources, 3) > 1,
            reward = new CurrencyItem(1, 10),
        },
        new FlockTask()
        {
            name = "Grow a Duckroot",
            description = "First build a *Farming Patch, Seed Box* and *Gardener's Shed.* Then put some *Duckroot Seeds* into the *Seed Box* and let your ducks do the rest!",
            condition = () => SaveData.profile.grownDuckroot,
            reward = new CurrencyItem(0, 20),
        },
        new FlockTask()
        {
            name = "Build a decoration",
            description = "Your flock will be happier if the village is well decorated. Build a *decoration* using the *Upgrade Well*",
            condition = () => SaveData.IsDecorationBuilt(),
            reward = new CurrencyItem(1, 20),
        },
        new FlockTask()
        {
            name = "Build a Cooking Pot",
            description = "By building a *Cooking Pot,* you can make *meals* right in the Flock! Build one from the *Upgrade Well*",
            condition = () => SaveData.IsBuilt(UpgradeManager.UpgradeUICategory.Misc, 0),
            reward = new CurrencyItem(0, 30),
        },
        new FlockTask()
        {
            name = "Reach level 10 energy",
            description = "You can train *energy* by feeding your ducks *meals.* You can feed ducks from the *cooking pot* or your *bag.* Get a duck to *level 10* energy!",
            condition = () => SaveData.profile.flockDucks.Any(d => d.stats.energy.level >= 10),
            reward = new CurrencyItem(1, 30),
        },
        new FlockTask()
        {
            name = "Build a Janitors Station",
            description = "That *Toilet* is looking a bit worse for wear. Built a *Janitor Station* so the ducks can clean up after themselves!",
            condition = () => SaveData.IsBuilt(UpgradeManager.UpgradeUICategory.Misc, 1),
            reward = new CurrencyItem(0, 40),
        },
        new FlockTask()
        {
            name = "Recruit 3 ducks",
            description = "A big flock is a happy flock. Recruit *3 ducks* by heading out into the world and beating them in *races!*",
            condition = () => SaveData.profile.flockDucks.Count > 3,
            reward = new CurrencyItem(1, 40),
        },
        new FlockTask()
        {
            name = "Buy some clothing",
            description = "Your ducks could do with a style upgrade. Build a *clothing shop* and buy some gear for them!",
            condition = () => SaveData.profile.boughtClothing,
            reward = new CurrencyItem(0, 50),
        },
        new FlockTask()
        {
            name = "Cook some Sizzleseed Tacos",
            description = "*Sizzleseed Tacos* are an easy nutritious *meal.* Just put *3 Seedspice* and *1 Duckroot* into a *Cooking Pot!*",
            condition = () => SaveData.profile.cookedTacos,
            reward = new CurrencyItem(1, 50),
        },
        new FlockTask()
        {
            name = "Win a tournament",
            description = "The *tournament* in *Spring Meadows* is your first big challenge. Beat the other ducks and take the *prize!*",
            condition = () => SaveData.GetOverworldArea(WorldMap.Area.SpringMeadows).beatenTournamentChampion,
            reward = new CurrencyItem(2, 1),
        },
    };

    /// <summary>
    /// Indices whose condition has passed, plus those already rewarded when Awake ran;
    /// CheckTaskCompletion uses it so the same task never notifies twice.
    /// </summary>
    public static List<int> completedOwlTaskIds = new List<int>();
    /// <summary>
    /// At most three task indices, the lowest unrewarded ones, rebuilt by RefreshActiveTasks.
    /// </summary>
    public static List<int> activeTaskIds = new List<int>();

    void Awake()
    {
        // A second copy, or any copy once every task is rewarded, destroys itself before touching
        // the static lists.
        if (instance || allComplete)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        // Seeding from the rewarded ids stops already rewarded tasks from being reported again.
        completedOwlTaskIds.AddRange(SaveData.profile.rewardedOwlTaskIds);
        DontDestroyOnLoad(gameObject);
        RefreshActiveTasks();
    }

    /// <summary>
    /// Walks the tasks in array order, skips rewarded indices and stops at three; for example, with
    /// 0 and 2 rewarded the set becomes 1, 3 and 4, with fewer than three left it holds what
    /// remains, and with all rewarded it is empty.
    /// </summary>
    static void RefreshActiveTasks()
    {
        activeTaskIds.Clear();
        for (int i = 0; i < owlTasks.Length; i++)
        {
            if (SaveData.profile.rewardedOwlTaskIds.Contains(i))
                continue;
            activeTaskIds.Add(i);
            if (activeTaskIds.Count >= 3)
                break;
        }
    }

    void Update()
    {
        if (!SaveData.profile.owlTasksActivated)
            return;
        Limiter.DoEveryFiftyFrames(CheckTaskCompletion);
    }

    /// <summary>
    /// A task is marked only if it is active, not yet completed and its condition returns true on
    /// this call; each such task pushes its own notification, so two tasks passing in one call give
    /// two notifications.
    /// </summary>
    public static void CheckTaskCompletion()
    {
        for (int i = 0; i < owlTasks.Length; i++)
        {
            if (completedOwlTaskIds.Contains(i))
                continue;
            if (!activeTaskIds.Contains(i))
                continue;
            if (!owlTasks[i].condition())
                continue;
            completedOwlTaskIds.Add(i);
            
            NotificationsManager.instance.PushNotificationImmediately(NotificationData.NotificationType.OwlTaskComplete);
        }
    }

    /// <summary>
    /// Marks the reward as claimed in the profile and rebuilds the active set so the next
    /// unrewarded task takes the freed slot; the completed list is left as it is.
    /// </summary>
    public static void GiveReward(int taskId)
    {
        SaveData.profile.rewardedOwlTaskIds.Add(taskId);
        RefreshActiveTasks();
    }
}
