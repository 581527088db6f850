/*
 * Awards trophies by polling the save profile for each trophy's unlock condition. A single
 * persistent instance survives scene loads, and a duplicate is discarded, as is any instance once
 * every trophy is owned. Awake sets the collection targets and seeds completedTrophyIds from
 * inventory. Update runs two throttled passes. One re-adds trophies recorded as completed but
 * missing from inventory; the other evaluates pending conditions, records the id, adds the trophy,
 * stamps its time and pushes a notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UnityEngine;
using Mivoza;

/// <summary>
/// Later copies destroy themselves in Awake, so instance points to the first surviving manager.
/// </summary>
public class TrophyManager : MonoBehaviour
{
  private static TrophyManager instance;
  public class TrophyTask
  {
    public TrophyItem trophy;
    public Func<bool> condition;
  }
  /// <summary>
  /// True once inventory holds at least as many TrophyItems as there are tasks; with the 25 tasks
  /// below, that takes 25.
  /// </summary>
  public static bool allComplete => completeCount >= trophyTasks.Length;
  public static int completeCount => Inventory.GetCount<TrophyItem>();
  /// <summary>
  /// Each entry pairs a trophy item with a predicate over saved progress; conditions are polled and
  /// compared against completedTrophyIds by item id.
  /// </summary>
  public static TrophyTask[] trophyTasks = new TrophyTask[]
  {
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.BalancingBeginner),
      condition = () =>
      {
        return SaveData.profile.balancingBestScore >= 5f;
      }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.BalancingPro),
      condition = () =>
      {
        return SaveData.profile.balancingProBestScore >= 500f;
      }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.ClimbingBeginner),
      condition = () =>
      {
        return SaveData.profile.climbingBeginnerBestScore >= 250f;
      }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.FlyingBeginner),
      condition = () =>
      {
        return SaveData.profile.flyingBeginnerBestScore >= 5f;
      }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.FlyingPro),
      condition = () =>
      {
        return SaveData.profile.flyingProBestScore >= 1000f;
      }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.ClimbingPro),
      condition = () =>
      {
        return SaveData.profile.climbingProBestScore >= 200f;
      }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.JumpingBeginner),
      condition = () => { return SaveData.profile.jumpingBeginnerBestScore >= 45f; }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.JumpingPro),
      condition = () => { return SaveData.profile.jumpingProBestScore >= 1300f; }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.RunningBeginner),
      condition = () => { return SaveData.profile.runningBeginnerBestScore >= 300f; }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.RunningPro),
      condition = () => { return SaveData.profile.runningProBestScore >= 3000f; }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.SwimmingBeginner),
      condition = () => { return SaveData.profile.swimmingBeginnerBestScore >= 250f; }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.SwimmingPro),
      condition = () => { return SaveData.profile.swimmingProBestScore >= 1000f; }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.CloudRepublic),
      condition = () => { return SaveData.GetOverworldArea(WorldMap.Area.CloudRepublic).beatenTournamentChampion; }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.CrystalDesert),
      condition = () => { return SaveData.GetOverworldArea(WorldMap.Area.CrystalDesert).beatenTournamentChampion; }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.QuackBeardCove),
      condition = () => { return SaveData.GetOverworldArea(WorldMap.Area.QuackbeardsCove).beatenTournamentChampion; }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.SpringMeadows),
      condition = () => { return SaveData.GetOverworldArea(WorldMap.Area.SpringMeadows).beatenTournamentChampion; }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.SunflowerRavine),
      condition = () => { return SaveData.GetOverworldArea(WorldMap.Area.SunflowerRavine).beatenTournamentChampion; }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.ToadstoolTowers),
      condition = () => { return SaveData.GetOverworldArea(WorldMap.Area.ToadstoolTowers).beatenTournamentChampion; }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.VolcanoSummit),
      condition = () => { return SaveData.GetOverworldArea(WorldMap.Area.VolcanoInterior).beatenTournamentChampion; }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.VolcanoTown),
      condition = () => { return false; }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.BoatLife),
      condition = () => { return SaveData.profile.coins >= 10000; }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.Completionist),
      condition = () => { return SaveData.profile.GetCompletion().Ceil(1f) >= 100f; }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.Cooking),
      condition = () => { return SaveData.profile.cookingIds.Count >= cookingCount; }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.Farming),
      condition = () => { return SaveData.profile.farmingIds.Count >= farmingCount; }
    },
    new TrophyTask()
    {
      trophy = TrophyItem.CreateTrophy(TrophyItem.Trophy.Fishing),
      condition = () => { return SaveData.profile.fishingIds.Count >= fishingCount; }
    },
  };
  /// <summary>
  /// Targets for the collection trophies, filled in Awake before Update can evaluate any condition.
  /// </summary>
  private static int cookingCount;
  private static int farmingCount;
  private static int fishingCount;
  private void Awake()
  {
    // A second manager, or one created when all trophies are owned, removes itself before touching
    // shared state.
    if (instance || allComplete)
    {
      Destroy(gameObject);
      Debug.Log("Destroy");
      return;
    }
    cookingCount = 20;
    // The catalogue size comes from the item types themselves, so adding seeds or fish raises the
    // farming and fishing targets.
    farmingCount = new Seed(0, 0).GetCount();
    fishingCount = new Fish(0).GetCount();
    instance = this;
    // Ids already in inventory are treated as completed, so their conditions are never re-run or
    // their notifications repeated.
    completedTrophyIds.AddRange(Inventory.GetItems<TrophyItem>().Select(x => x.id));
    DontDestroyOnLoad(gameObject);
  }
  private void Update()
  {
    // The first pass, throttled with an interval of 250, restores trophies whose id is recorded as
    // completed but which inventory no longer contains.
    Mivoza.Limiter.DoEveryXFrames(250, () =>
    {
      for (int i = 0; i < trophyTasks.Length; i++)
      {
        // Each id is checked until inventory is seen to contain it; after that
        // missedTrophiesChecked skips it on every later pass.
        if (completedTrophyIds.Contains(trophyTasks[i].trophy.id) && !missedTrophiesChecked.Contains(trophyTasks[i].trophy.id))
        {
          if (Inventory.ContainsItem(trophyTasks[i].trophy))
          {
            missedTrophiesChecked.Add(trophyTasks[i].trophy.id);
          }
          else
          {
            Debug.Log($"Adding missed trophy {trophyTasks[i].trophy.GetName()}");
            // The id stays out of missedTrophiesChecked here, so the next pass confirms the
            // re-added item and marks it checked.
            Inventory.AddItem(trophyTasks[i].trophy, -1);
            trophyTasks[i].trophy.UpdateTimeAchieved();
            UI.Notifications.NotificationsManager.instance.PushNotificationImmediately(UI.Notifications.NotificationData.NotificationType.TrophyComplete);
          }
        }
      }
    });

    // The second pass awards new trophies; each task is tested only while its id is absent from
    // completedTrophyIds.
    Mivoza.Limiter.DoEveryHundredFrames(() =>
    {
      for (int i = 0; i < trophyTasks.Length; i++)
      {
        if (!completedTrophyIds.Contains(trophyTasks[i].trophy.id))
        {
          if (trophyTasks[i].condition())
          {
            Debug.Log($"Adding trophy {trophyTasks[i].trophy.GetName()}");
            // The id is recorded before the item is added, so the next pass will not evaluate this
            // task again.
            completedTrophyIds.Add(trophyTasks[i].trophy.id);
            Inventory.AddItem(trophyTasks[i].trophy, -1);
            trophyTasks[i].trophy.UpdateTimeAchieved();
            UI.Notifications.NotificationsManager.instance.PushNotificationImmediately(UI.Notifications.NotificationData.NotificationType.TrophyComplete);
          }
        }
      }
    });
  }
  /// <summary>
  /// Static, so completed and verified ids persist across scene loads alongside the object kept by
  /// DontDestroyOnLoad.
  /// </summary>
  public static HashSet<int> completedTrophyIds = new HashSet<int>();
  public static HashSet<int> missedTrophiesChecked = new HashSet<int>();
}
