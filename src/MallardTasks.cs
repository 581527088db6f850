/*
 * Tracks a fixed list of side tasks, offers at most three unrewarded ones at a time, and pushes a
 * notification when an offered task's condition becomes true. A single persistent component drives
 * periodic checks from Update, and static lists hold the per-session state. Task ids are array
 * indices. Save data records the rewarded ids, RefreshActiveTasks derives the active slots from
 * them, CheckTaskCompletion marks active tasks complete, and GiveReward records a reward and
 * refills the slots. Checks find nothing until RefreshActiveTasks has filled the active list,
 * which Awake does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UI.Notifications;
using Mivoza;

public class MallardTasks : MonoBehaviour
{
    /// <summary>
    /// Set by the first surviving Awake, and a later component that finds it set destroys itself.
    /// Nothing in this class resets it.
    /// </summary>
    private static MallardTasks instance;

    /// <summary>
    /// Becomes true once the number of rewarded entries reaches the task count, for example 40
    /// entries for the 40 tasks below. It compares counts only, not which ids were rewarded.
    /// </summary>
    public static bool allComplete
    {
        get
        {
            return SaveData.profile.rewardedMallardTaskIds.Count >= mallardTasks.Length;
        }
    }

    private void Awake()
    {
        // Destroying a duplicate keeps a single Update loop running. When every task is already
        // rewarded, no component survives, so no periodic checks happen at all.
        if (instance || allComplete)
        {
            Destroy(gameObject);
            // Destroy is deferred until later in the frame, so without this return the doomed
            // object would still claim instance and mark itself persistent.
            return;
        }
        instance = this;
        // Seeds the session's completed list with already-rewarded ids so that CheckTaskCompletion
        // never notifies for them. Tasks completed but unclaimed in an earlier session are not
        // included, so they are detected and notified again.
        completedMallardTaskIds.AddRange(SaveData.profile.rewardedMallardTaskIds);
        // Keeps the component across scene loads so that checking continues in every scene.
        DontDestroyOnLoad(gameObject);
        RefreshActiveTasks();
    }

    /// <summary>
    /// Takes the first three task ids, in array order, that have not been rewarded. Completion
    /// alone does not free a slot: a completed but unclaimed task stays active until GiveReward
    /// records it. For example, rewarded {0, 2} gives active {1, 3, 4}, and fewer than three ids
    /// remain only near the end of the list.
    /// </summary>
    private static void RefreshActiveTasks()
    {
        // Cleared first so that ids rewarded since the last call drop out instead of accumulating.
        activeTaskIds.Clear();
        for (int i = 0; i < mallardTasks.Length; i++)
        {
            if (!SaveData.profile.rewardedMallardTaskIds.Contains(i))
            {
                activeTaskIds.Add(i);
                // Caps the offer at three tasks even though many more may be unrewarded.
                if (activeTaskIds.Count >= 3)
                {
                    break;
                }
            }
        }
    }

    private void Update()
    {
        // No checks run from here until the profile has activated these tasks, although the
        // component stays alive.
        if (!SaveData.profile.mallardTasksActivated)
        {
            return;
        }
        // The check is handed to Limiter as a delegate instead of being called directly, so how
        // often it actually runs is decided there.
        Limiter.DoEveryFiftyFrames(() => CheckTaskCompletion());
    }

    /// <summary>
    /// Public and static, so other code can trigger a check directly, and such calls do not test
    /// the activation flag that Update tests.
    /// </summary>
    public static void CheckTaskCompletion()
    {
        for (int i = 0; i < mallardTasks.Length; i++)
        {
            // The order of the tests matters. condition() is only invoked for tasks that are
            // active and not yet completed, so at most three task conditions are evaluated per
            // call.
            if (!completedMallardTaskIds.Contains(i) && activeTaskIds.Contains(i) && mallardTasks[i].condition())
            {
                // Recording the id before notifying gives each task one notification per session,
                // however many later checks still find its condition true.
                completedMallardTaskIds.Add(i);
                // The notification carries only a type, not the task id, so it does not say which
                // task finished.
                NotificationsManager.instance.PushNotificationImmediately(NotificationData.NotificationType.MallardTaskComplete);
            }
        }
    }

    /// <summary>
    /// Records the reward by task id and immediately refills the active slots. It only records: the
    /// task's reward value is not read here. For example, with {0, 2} rewarded and {1, 3, 4}
    /// active, GiveReward(1) leaves {3, 4, 5} active.
    /// </summary>
    public static void GiveReward(int taskId)
    {
        SaveData.profile.rewardedMallardTaskIds.Add(taskId);
        RefreshActiveTasks();
    }

    /// <summary>
    /// The array index is the task id stored in save data. Inserting, removing or reordering
    /// entries changes which task a saved id refers to and alters allComplete. Array order is also
    /// the order in which tasks are offered, since RefreshActiveTasks takes the lowest unrewarded
    /// ids, and the rewards rise from 50 to 100 along it.
    /// </summary>
    public static FlockTask[] mallardTasks = new FlockTask[]
    {
        new FlockTask()
        {
            // Each condition is a delegate evaluated at check time, so it reflects current save,
            // inventory and trophy state rather than the state when the array was built. Names and
            // descriptions are not read anywhere in this class.
            name = "Recruit Kat the Cat",
            description = "Kat is a master of *balance.* You will find her somewhere in *Toadstool Towers.* Convince her to join your flock!",
            condition = () => SaveData.profile.theFlock.extraTrainerCount >= 5,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 50),
        },
        new FlockTask()
        {
            name = "Build 10 paths",
            description = "Add a little class to your flock by adding some *paths.* You can build paths using the *upgrade well*",
            condition = () => SaveData.CountBuilt(UpgradeManager.UpgradeUICategory.Paths) >= 10,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 50),
        },
        new FlockTask()
        {
            name = "Graduate a duck from School",
            description = "Send a duck to *school* and pick them up when they've finished learning. You can get to the *school* by clicking the *school building* in the flock",
            condition = () => SaveData.profile.duckGraduated,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 50),
        },
        new FlockTask()
        {
            name = "Make a Zingerbelch Cocktail",
            description = "Zingerbelch cocktails are made in a very strange way - in a *cooking pot!* Just add *3 Juicespruce* and *1 Seedspice!*",
            condition = () => SaveData.profile.cookedCocktail,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 50),
        },
        new FlockTask()
        {
            name = "Recruit 10 ducks",
            description = "A big flock is a happy flock. Recruit *10 ducks* by heading out into the world and beating them in *races!*",
            condition = () => SaveData.profile.recruitedCount >= 10,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 50),
        },
        new FlockTask()
        {
            name = "Win clothing from Scruffy",
            description = "*Scruffy* in *Quackbeard's Cove* can help you build a *jelly coin machine* in your flock where you can win prizes. Win a *costume* or *hat!*",
            condition = () => SaveData.profile.wonClothing,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 50),
        },
        new FlockTask()
        {
            name = "Catch a Blighter",
            description = "*Benson the Bear* in the *Fishing Beach* can help you get started with *fishing.* Catch a *blighter* using a fishing rope!",
            condition = () => SaveData.profile.caughtBlighter,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 50),
        },
        new FlockTask()
        {
            name = "Win the Toadstool Towers tournament",
            description = "Defeat the *Toadstool Towers* champion to win the champion trophy and unlock the next area",
            condition = () => SaveData.GetOverworldArea(WorldMap.Area.ToadstoolTowers).beatenTournamentChampion,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 50),
        },
        new FlockTask()
        {
            name = "Train a skill to level 50",
            description = "*Level 50* is the highest that *beginner training* can train a skill to. Reach *level 50* in any skill",
            condition = () => SaveData.profile.flockDucks.Any((Duck f) => f.stats.HighestLevel() >= 50),
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 60),
        },
        new FlockTask()
        {
            name = "Build 5 decorations",
            description = "Your flock will be happier if the village is well decorated. Build 5 *decorations* using the *Upgrade Well*",
            condition = () => SaveData.CountBuilt(UpgradeManager.UpgradeUICategory.Decoration) >= 5,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 60),
        },
        new FlockTask()
        {
            name = "Give a duck a haircut",
            description = "*Polly the Parrot* in *Quackbeard's Cove* can open a *Salon* in your flock. Change the *hairstyle* of one of your ducks",
            condition = () => SaveData.profile.haircutGiven,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 60),
        },
        new FlockTask()
        {
            name = "Grow 20 Duckroot",
            description = "Make sure to fill up your *seed box* or your ducks won't be able to plant any seeds!",
            condition = () => SaveData.profile.duckrootsGrown >= 20,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 60),
        },
        new FlockTask()
        {
            name = "Catch a Lunker",
            description = "Catch a *lunker* at the *Fishing Beach* using a fishing rope",
            condition = () => SaveData.profile.caughtLunker,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 60),
        },
        new FlockTask()
        {
            name = "Unlock Running Pro Training",
            description = "If you upgrade your *training centre* using the *upgrade well,* you can start unlocking pro training. Unlock *running pro training*",
            condition = () => SaveData.profile.theFlock.proSkillsUnlocked.Contains(Duck.Skill.Running),
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 60),
        },
        new FlockTask()
        {
            name = "Catch a Whopper",
            description = "Catch a *whopper* at the *Fishing Beach* using a fishing rod. Whoppers are usually found *far out to sea*",
            condition = () => SaveData.profile.caughtWhopper,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 60),
        },
        new FlockTask()
        {
            name = "Build a Stage",
            description = "If you build a *stage* in your flock using the *upgrade well,* your ducks can teach *multiple* other ducks skills at the same time. Share the knowledge!",
            condition = () => SaveData.IsBuilt(UpgradeManager.UpgradeUICategory.ShopsTrainingCenter, 9),
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 60),
        },
        new FlockTask()
        {
            name = "Win the Crystal Desert tournament",
            description = "Defeat the *Crystal Desert* champion to win the champion trophy and unlock the next area",
            condition = () => SaveData.GetOverworldArea(WorldMap.Area.CrystalDesert).beatenTournamentChampion,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 70),
        },
        new FlockTask()
        {
            name = "Retire a duck",
            description = "Your flock only has space for *15 ducks,* so if you want to recruit any more you'll have to send some into *retirement.* Retire ducks using the *cruise ship* in the flock",
            condition = () => SaveData.profile.retiredDucks.Count > 0,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 70),
        },
        new FlockTask()
        {
            name = "Make a Dazeradish Pie",
            description = "*Dazeradish Pies* are delicious and nutritious. Make one in a *cooking pot* using *2 Dazeradish* and *2 Seedspice!*",
            condition = () => SaveData.profile.cookedPie,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 70),
        },
        new FlockTask()
        {
            name = "Upgrade a tent to a Fancy Tent",
            description = "Ducks sleep better in *fancy tents,* so generate more *crystal feathers* when they sleep in them! Upgrade a tent using the *upgrade well*",
            condition = () => SaveData.profile.upgradedToFancyTent,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 70),
        },
        new FlockTask()
        {
            name = "Give a duck a tattoo",
            description = "*Tyler the Tiger* in *Toadstool Towers* can open a *Tattoo Parlour* in your flock. Give one of your ducks a tattoo",
            condition = () => SaveData.profile.givenTattoo,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 70),
        },
        new FlockTask()
        {
            name = "Grow a Juicespruce",
            description = "Put some *Juicespruce Seeds* into the *Seed Box* and let your ducks do the rest!",
            condition = () => SaveData.profile.grownJuicespruce,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 70),
        },
        new FlockTask()
        {
            name = "Buy a hat",
            description = "*Edgar the Eagle* in *Crystal Desert* can open a *hat shop* in your flock. Buy a hat in the shop!",
            condition = () => SaveData.profile.boughtHat,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 70),
        },
        new FlockTask()
        {
            name = "Dye something in the Dye Shop",
            description = "*Chloe the Chameleon* in *Sunflower Ravine* can open a *dye shop* in your flock. Change the colour of a *hat* or *costume*",
            condition = () => SaveData.profile.dyedItem,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 70),
        },
        new FlockTask()
        {
            name = "Win the Sunflower Ravine tournament",
            description = "Defeat the *Sunflower Ravine* champion to win the champion trophy and unlock the next area",
            condition = () => SaveData.GetOverworldArea(WorldMap.Area.SunflowerRavine).beatenTournamentChampion,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 80),
        },
        new FlockTask()
        {
            name = "Fill 10 pages of your Cookbook",
            description = "You can fill a page of the *cookbook* by cooking that item. Use the *cooking pot* to cook *10 items* in the cookbook",
            condition = () => SaveData.profile.unlockedRecipes.Count >= 10,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 80),
        },
        new FlockTask()
        {
            name = "Create a custom t-shirt",
            description = "The T-Shirt-O-Matic lets you draw your own shirt designs. Create a shirt using the machine and print it",
            condition = () => Inventory.ContainsItem(new Costume(33)),
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 80),
        },
        new FlockTask()
        {
            name = "Collect 5 trophies in the museum",
            description = "You can build the *museum* using the *upgrade well.* Fill it with *trophies* by completing achievements",
            condition = () => TrophyManager.completeCount >= 5,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 80),
        },
        new FlockTask()
        {
            name = "Recruit 20 ducks",
            description = "A big flock is a happy flock. Recruit *20 ducks* by heading out into the world and beating them in *races!*",
            condition = () => SaveData.profile.recruitedCount >= 20,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 80),
        },
        new FlockTask()
        {
            name = "Grow a Dazeradish",
            description = "Put some *Dazeradish Seeds* into the *Seed Box* and let your ducks do the rest!",
            condition = () => SaveData.profile.grownDazeradish,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 80),
        },
        new FlockTask()
        {
            name = "Train a skill to level 100",
            description = "*Level 100* is the highest that you can train a skill to. Train a skill to the max with *pro training*",
            condition = () => SaveData.profile.flockDucks.Any((Duck f) => f.stats.HighestLevel() >= 100),
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 80),
        },
        new FlockTask()
        {
            name = "Make a Poolside Party Platter",
            description = "*Poolside Party Platters* are truly extravagant. Make one in a fully upgraded *cooking pot* using *1 Whopper*, *2 Welp* and *2 Juicespruce!*",
            condition = () => SaveData.profile.cookedPlatter,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 80),
        },
        new FlockTask()
        {
            name = "Recruit 25 ducks",
            description = "A big flock is a happy flock. Recruit *25 ducks* by heading out into the world and beating them in *races!*",
            condition = () => SaveData.profile.recruitedCount >= 25,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 90),
        },
        new FlockTask()
        {
            name = "Fill 15 pages of your Cookbook",
            description = "You can fill a page of the *cookbook* by cooking that item. Use the *cooking pot* to cook *15 items* in the cookbook",
            condition = () => SaveData.profile.unlockedRecipes.Count >= 15,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 90),
        },
        new FlockTask()
        {
            name = "Win the Cloud Kingdom tournament",
            description = "Defeat the *Cloud Kingdom* champion to win the champion trophy and unlock the next area",
            condition = () => SaveData.GetOverworldArea(WorldMap.Area.CloudRepublic).beatenTournamentChampion,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 90),
        },
        new FlockTask()
        {
            name = "Upgrade a house into a Fancy House",
            description = "Ducks love *fancy houses* and generate more *crystal feathers* when they sleep in them! Upgrade a house using the *upgrade well*",
            condition = () => SaveData.profile.upgradedToFancyHouse,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 90),
        },
        new FlockTask()
        {
            name = "Collect 10 trophies in the museum",
            description = "You can build the *museum* using the *upgrade well.* Fill it with *trophies* by completing achievements",
            condition = () => TrophyManager.completeCount >= 10,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 90),
        },
        new FlockTask()
        {
            name = "Unlock all Pro training games",
            description = "You can unlock more *pro training* types by upgrading the *training centre* from the *upgrade well.* Unlock all 6",
            condition = () => SaveData.profile.theFlock.proSkillsUnlocked.Count >= 6,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 100),
        },
        new FlockTask()
        {
            name = "Completely fill your cookbook",
            description = "You can fill a page of the *cookbook* by cooking that item. Use the *cooking pot* to cook *every item* in the cookbook",
            condition = () => SaveData.profile.unlockedRecipes.Count >= 20,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 100),
        },
        new FlockTask()
        {
            name = "Collect 15 trophies in the museum",
            description = "You can build the *museum* using the *upgrade well.* Fill it with *trophies* by completing achievements",
            condition = () => TrophyManager.completeCount >= 15,
            reward = new CurrencyItem(Currency.Type.FeatherCrystals, 100),
        }
    };

    /// <summary>
    /// Session-only list of ids whose completion has already been notified, plus the rewarded ids
    /// copied in by Awake. Nothing here saves it, and entries are never removed.
    /// </summary>
    public static List<int> completedMallardTaskIds = new List<int>();

    /// <summary>
    /// Holds up to three ids, rebuilt by RefreshActiveTasks. CheckTaskCompletion only considers
    /// tasks listed here, so checks find nothing until the first refresh.
    /// </summary>
    public static List<int> activeTaskIds = new List<int>();
}
