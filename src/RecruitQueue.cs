/*
 * Wraps the profile's saved recruitment queue. Push resets the duck's needs and raises the
 * recruits alert and a notification. Push and Remove can both set a flag that stays set until
 * ResetUpdatedStatus clears it.
 */
using System.Collections.Generic;
using UI.Notifications;
using UnityEngine;
using Mivoza;
using Random = System.Random;

public static class RecruitQueue
{
    /// <summary>
    /// If a new recruit has been added / removed since the player's last visit to the flock
    /// </summary>
    public static bool updatedSinceLastFlockVisit = false;
    
    [System.Serializable]
    public struct RecruitQueueDuck
    {
        public Duck duck;
        public int areaRaceId;
    }
        
    
    
    public static List<RecruitQueueDuck> Get() => SaveData.profile.recruitmentQueue;

    public static void Push(RecruitQueueDuck duck, bool outsideOfFlock = true)
    {
        // Every need starts at 1 on entry, replacing whatever values the duck carried.
        duck.duck.attributes = new() { happiness = 1f, hunger = 1f, sleepiness = 1f, toilet = 1f };
        SaveData.profile.recruitmentQueue.Add(duck);
        // OR-assignment means a push from inside the flock never clears a flag set earlier.
        updatedSinceLastFlockVisit |= outsideOfFlock;
        HUD.AddAlertToButton(HUD.ButtonType.Recruits);
        
        // Only a non-negative race id sets the overworld main duck's flag.
        if (duck.areaRaceId >= 0)
        {
            Overworld.OverworldMainDuck.justRecruitedNewDuck = true;
        }
        
        NotificationsManager.instance.PushNotificationImmediately(NotificationData.NotificationType.DuckNoPlaceToSleep);
    }

    public static void Remove(RecruitQueueDuck duck, bool outsideOfFlock = true)
    {
        // The struct's default equality compares its fields, so only an entry whose duck and race
        // id both match is removed; a missing entry changes nothing except possibly the flag.
        SaveData.profile.recruitmentQueue.Remove(duck);
        updatedSinceLastFlockVisit |= outsideOfFlock;
    }

    public static void Clear()
    {
        SaveData.profile.recruitmentQueue.Clear();
    }

    public static void ResetUpdatedStatus()
    {
        updatedSinceLastFlockVisit = false;
    }
}
