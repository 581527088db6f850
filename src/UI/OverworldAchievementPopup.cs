/*
 * Shows a one-off popup for an overworld achievement, with a title from a JSON resource and an
 * icon taken from a texture grid. ShowForAchievement stores the achievement in a static field and
 * queues a new popup one frame later. When the popup is shown, Show reads that field, fills the
 * window, and stops overworld movement and hides the HUD. The continue button closes the popup and
 * restores movement and the HUD.
 */
using System.Linq;
using TMPro;
using UI.OnScreenMenu;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;
using Overworld;

namespace UI
{
    public class OverworldAchievementPopup : PopupManager.Popup
    {
        [System.Serializable]
        public struct OverworldAchievementSprite
        {
            public OverworldAchievement achievement;
            public Sprite sprite;
        }

        /// <summary>
        /// Shape of the OverworldAchievementInfos JSON read by JsonUtility; each entry's
        /// achievement field holds an enum name as text.
        /// </summary>
        [System.Serializable]
        public class OverworldAchievementInfos
        {
            [System.Serializable]
            public struct OverworldAchievementInfo
            {
                public string achievement;
                public string popupText;
            }
            public OverworldAchievementInfo[] overworldAchievementPopupText;

            public string GetTextForAchievement(OverworldAchievement achievement)
            {
                // Matches on the enum name, since format g yields the name, e.g.
                // CrystalDesertTicket; First throws if the JSON has no entry for it.
                return overworldAchievementPopupText.First(kvp => kvp.achievement == achievement.ToString("g"))
                    .popupText;
            }
        }

        public enum OverworldAchievement
        {
            SpringMeadowsTicket,
            QuackbeardsCoveTicket,
            ToadstoolTowersTicket,
            CrystalDesertTicket,
            SunflowerRavineTicket,
            CloudRepublicTicket,
            VolcanoTownTicket,
            SunflowerRavineLeafUnfurled,
            TreasureHuntFirstRiddleFound,
            TreasureHuntSecondRiddleFound,
            TreasureHuntMapFound,
            VolcanoTownLavaSolidified,
        }

        /// <summary>
        /// Show reads this when it runs, so a popup displays whichever achievement was set last
        /// before that moment.
        /// </summary>
        public static OverworldAchievement achievement;

        public override void Show()
        {
            prefabName = "OverworldAchievementPopup";
            base.Show();

            // Takes the first text, raw image and button found under the window, so the prefab's
            // hierarchy decides which elements get filled.
            var achievementTitle = window.GetComponentInChildren<TextMeshProUGUI>();
            var mainBoxIcon = window.GetComponentInChildren<RawImage>();
            var continueButton = window.GetComponentInChildren<Button>();
            
            // The JSON is loaded and parsed again on every Show.
            var overworldAchievementInfos =
                JsonUtility.FromJson<OverworldAchievementInfos>(ResourcesCache.LoadTextAsset("OverworldAchievementInfos").text);
            achievementTitle.text = overworldAchievementInfos.GetTextForAchievement(achievement);
            // The icon arrives through the GetTextureLazy callback and is assigned whenever that
            // completes.
            GetIconSpriteFromAchievement(achievement, texture =>
            {
                mainBoxIcon.texture = texture;
            });
            
            // Continue closes the popup and gives back the movement and HUD that are taken away
            // below.
            continueButton.onClick.AddListener(() =>
            {
                PopupManager.Close();
                
                OverworldDuckMovement.instance.ToggleMovement(true, true);
                OverworldHUD.instance.StopHiding();
            });

            // Movement stays off and the HUD stays hidden while the popup is up; continue takes
            // focus for controller input.
            OverworldDuckMovement.instance.ToggleMovement(false, true);
            OverworldHUD.instance.Hide();
            continueButton.Select();
        }

        /// <summary>
        /// The static field is set at once, but queueing waits one frame.
        /// </summary>
        public static void ShowForAchievement(OverworldAchievement overworldAchievement)
        {
            achievement = overworldAchievement;
            Co.WaitOneFrame().Then(() =>
            {
                PopupManager.AddToQueue(new OverworldAchievementPopup());
            });
        }

        /// <summary>
        /// Picks an asset name and grid position for GetTextureLazy. The default, IconSpecial at y
        /// 7 and x 19, serves SpringMeadowsTicket and TreasureHuntFirstRiddleFound. The other
        /// tickets step y from 8 to 13 in enum order, so CrystalDesertTicket gives y 10.
        /// </summary>
        private void GetIconSpriteFromAchievement(OverworldAchievement overworldAchievement, System.Action<Texture2D> onComplete)
        {
            string assetName = "IconSpecial";
            int yGridPos = 7;
            int xGridPos = 19;
            switch (overworldAchievement)
            {
                case OverworldAchievement.QuackbeardsCoveTicket:
                    yGridPos = 8;
                    break;
                case OverworldAchievement.ToadstoolTowersTicket:
                    yGridPos = 9;
                    break;
                case OverworldAchievement.CrystalDesertTicket:
                    yGridPos = 10;
                    break;
                case OverworldAchievement.SunflowerRavineTicket:
                    yGridPos = 11;
                    break;
                case OverworldAchievement.CloudRepublicTicket:
                    yGridPos = 12;
                    break;
                case OverworldAchievement.VolcanoTownTicket:
                    yGridPos = 13;
                    break;
                // The leaf comes from IconMaterial rather than IconSpecial, at y 4, x 6.
                case OverworldAchievement.SunflowerRavineLeafUnfurled:
                    assetName = "IconMaterial";
                    yGridPos = 4;
                    xGridPos = 6;
                    break;
                // The second riddle and the map share the same cell, y 14, x 19.
                case OverworldAchievement.TreasureHuntSecondRiddleFound:
                    yGridPos = 14;
                    xGridPos = 19;
                    break;
                case OverworldAchievement.TreasureHuntMapFound:
                    yGridPos = 14;
                    xGridPos = 19;
                    break;
                case OverworldAchievement.VolcanoTownLavaSolidified:
                    assetName = "IconSpecial";
                    yGridPos = 4;
                    xGridPos = 19;
                    break;
            }
            GraphicsCache.GetTextureLazy(assetName, yGridPos, xGridPos, onComplete);
        }
    }
}
