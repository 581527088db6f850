/*
 * Popup that pauses the overworld and shows the riddle whose clueId matches the id given to the
 * constructor. Pressing its button unpauses the overworld and closes the popup.
 */
using System.Linq;
using TMPro;
using UI.OnScreenMenu;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

namespace UI
{
    public class TreasureHuntRiddle : PopupManager.Popup
    {
        private int riddleId;
        
        public TreasureHuntRiddle(int riddleId)
        {
            this.riddleId = riddleId;
        }
        
        public override void Show()
        {
            // The overworld is paused before the window is built, and only the OK button unpauses
            // it.
            Overworld.OverworldManager.instance.paused = true;
            prefabName = "TreasureHuntRiddle";
            base.Show();

            // Riddles are parsed from the TreasureHuntRiddles resource on each Show; First throws
            // if no riddle has this id.
            var associatedInfo = JsonUtility
                .FromJson<TreasureHuntRiddles>(ResourcesCache.LoadTextAsset("TreasureHuntRiddles").text)
                .treasureHuntRiddles.First(info => info.clueId == riddleId);
            var riddleText = window.GetComponentInChildren<TextMeshProUGUI>();
            var okButton = window.GetComponentInChildren<Button>();
            
            riddleText.text = associatedInfo.clueText;
            
            okButton.onClick.AddListener(() =>
            {
                Overworld.OverworldManager.instance.paused = false;
                PopupManager.Close();
            });

        }
        
        /// <summary>
        /// These field names must match the JSON keys that JsonUtility reads.
        /// </summary>
        [System.Serializable]
        class TreasureHuntRiddles
        {
            public TreasureHuntRiddleInfo[] treasureHuntRiddles;
        }
        
        [System.Serializable]
        class TreasureHuntRiddleInfo
        {
            public int clueId;
            public string clueText;
        }
    }
}
