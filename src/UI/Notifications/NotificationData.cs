/*
 * Builds notification records from a type and string arguments, using templates in a JSON text
 * resource. FromType looks up the entry whose type string matches the enum name, fills numbered
 * placeholders in order, and turns asterisk-marked spans into rich-text colour tags.
 * GetActionForNotificationType maps some types to scene-travel actions and returns null for the
 * rest. NotificationInfos and NotificationInfo match the JSON layout that JsonUtility parses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Mivoza;
using Object = UnityEngine.Object;

namespace UI.Notifications
{
    [Serializable]
    public class NotificationData {
        
        public enum NotificationType {
            DuckPassesOut,
            DuckBefriendsDuck,
            DuckNoPlaceToSleep,
            FlockHungry,
            FlockToilet,
            FlockSad,
            ToiletBrokenNoJanitor,
            FarmingPatchNoToolShed,
            CrystalFeatherVeryHappy,
            CrystalFeatherHappy,
            CrystalFeatherMostlyHappy,
            CrystalFeatherUnhappy,
            BuildingReady,
            CharacterAdded,
            OwlTaskComplete,
            TrophyComplete,
            MallardTaskComplete,
        }
        
        public NotificationType type;
        public string text;
        public string detailText;
        public float pushTime; // world time
        public bool pushed; // true if notification was popped to screen
        public bool viewed; // true if notification was viewed in the queue
        
        /// <summary>
        /// Each access builds a new list, so callers can change it without affecting later reads.
        /// </summary>
        public static List<NotificationType> regularPushTypes =>
            new List<NotificationType> {
                NotificationType.FlockHungry,
                NotificationType.FlockToilet,
                NotificationType.FlockSad,
                NotificationType.DuckPassesOut,
                NotificationType.ToiletBrokenNoJanitor,
                NotificationType.FarmingPatchNoToolShed,
            };

        /// <summary>
        /// Returns the same instance, so it can be chained after FromType.
        /// </summary>
        public NotificationData WithPushTime(float time) {
            pushTime = time;
            return this;
        }

        public static NotificationData FromType(NotificationType type, params string[] args) {
            NotificationData data = new NotificationData {
                type = type,
                pushed = false,
            };
            
            // load from notification JSON
            NotificationInfo info = JsonUtility.FromJson<NotificationInfos>(ResourcesCache.LoadTextAsset("NotificationInfos").text).notificationInfos.First(notificationInfo => notificationInfo.type == type.ToString("g"));

            // with data hydration
            string hydratedText = info.text;
            // Placeholders are replaced from {0} upward and the loop stops at the first index that
            // is absent. For example, "{0} befriends {1}" with args ["A","B"] becomes "A befriends
            // B", while a template holding only "{1}" is left untouched because "{0}" is never
            // found.
            for (int i = 0; hydratedText.Contains("{" + i + "}"); hydratedText = hydratedText.Replace("{" + i + "}", args[i]), i++) {
                if (args == null || args.Length < i + 1) Debug.LogError($"NotificationData.FromType error: not enough args provided to generate notification of type {type:G}");
            }
            
            data.text = ParseHighlights(hydratedText);
            // Detail text gets highlight parsing but no placeholder filling.
            data.detailText = ParseHighlights(info.detailText);

            return data;
        }

        /// <summary>
        /// The returned action does nothing to the scene when build index 1 is already active.
        /// Types not listed here get null, so callers must check for it.
        /// </summary>
        public static Action GetActionForNotificationType(NotificationType type) {
            if (type is NotificationType.DuckPassesOut) {
                return () => {if(SceneManager.GetActiveScene().buildIndex != 1) Transition.ToScene("The Flock", Transition.Type.wipeLeft);};
            }
            
            if (type is NotificationType.BuildingReady) {
                return () => {if(SceneManager.GetActiveScene().buildIndex != 1) Transition.ToScene("The Flock", Transition.Type.wipeLeft);};
            }

            if (type is NotificationType.DuckNoPlaceToSleep) {
                return () => {if(SceneManager.GetActiveScene().buildIndex != 1) Transition.ToScene("The Flock", Transition.Type.wipeLeft);};
            }

            if (type is NotificationType.FlockHungry or NotificationType.FlockToilet) {
                return () => {
                    if(SceneManager.GetActiveScene().buildIndex != 1) Transition.ToScene("The Flock", Transition.Type.wipeLeft);
                    // The wait runs whether or not a transition started, so the upgrade menu opens
                    // 0.5 s after scene 1 is loaded and active, including when it already was.
                    Co.WaitUntil(() => SceneManager.GetActiveScene().buildIndex == 1 && SceneManager.GetActiveScene().isLoaded)
                        .Wait(0.5f)
                        .Then(() => TheFlockManager.instance.OpenUpgradeMenu());
                };
            }

            return null;
        }

        /// <summary>
        /// Each '*' toggles between an opening colour tag and "&lt;/color&gt;". For example, "a *b*
        /// c" wraps "b" in the manager's highlight colour, and an odd number of asterisks leaves
        /// the last tag open. The highlight colour is read from the manager instance, so that
        /// instance must exist.
        /// </summary>
        private static string ParseHighlights(string input) {
            bool highlightOpen = false;
            string output = "";
            for (int i = 0; i < input.Length; i++) {
                if (input[i] == '*') {
                    output += highlightOpen ? "</color>" : $"<color=#{NotificationsManager.instance.notificationsHighlightColour.ColorToHex()}>";
                    highlightOpen = !highlightOpen;
                } else {
                    output += input[i];
                }
            }
            return output;
        }
    }

    [Serializable]
    public class NotificationInfos {
        public NotificationInfo[] notificationInfos;
    }

    [Serializable]
    public class NotificationInfo {
        public string type;
        public string text;
        public string detailText;
    }
}
