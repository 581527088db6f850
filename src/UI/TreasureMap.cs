/*
 * Controls a full-screen treasure map that opens and closes behind a curtains transition. While
 * the hunt is unfinished, it leaves a reopen button on the overworld HUD. Init must run first: it
 * wires both buttons, moves the reopen button under the HUD, and hides both the button and the
 * map.
 */
using System.Linq;
using TMPro;
using UI.OnScreenMenu;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

namespace UI
{
    public class TreasureMap : MonoBehaviour
    {
        public Button exitButton;
        public Button reopenButton;
        
        public void Init()
        {
            reopenButton.onClick.AddListener(() =>
            {
                Transition.ToAction(() =>
                {
                    reopenButton.gameObject.SetActive(false);
                    this.gameObject.SetActive(true);
                }, Transition.Type.curtains);
            });
            // Reparenting makes the reopen button's visibility independent of this map object,
            // which Init and the exit button both deactivate.
            reopenButton.transform.SetParent(OverworldHUD.instance.transform);
            reopenButton.gameObject.SetActive(false);
            
            exitButton.onClick.AddListener(() =>
            {
                Transition.ToAction(() =>
                {
                    Overworld.OverworldManager.instance.paused = false;
                    OnScreenMenuManager.instance.UnfreezeMenu();

                    // The reopen button comes back only while hunt progress is below 6 and a HUD
                    // instance exists.
                    if (SaveData.profile.quackbeardsCoveTreasureHuntProgress < 6 && OverworldHUD.instance)
                    {
                        reopenButton.gameObject.SetActive(true);
                    }
                    
                    this.gameObject.SetActive(false);
                }, Transition.Type.curtains);
            });
            
            this.gameObject.SetActive(false);
        }

        /// <summary>
        /// Focus lands on the exit button every time the map is shown.
        /// </summary>
        private void OnEnable()
        {
            exitButton.Select();
        }

        public void Open()
        {
            Transition.ToAction(() =>
            {
                reopenButton.gameObject.SetActive(false);
                this.gameObject.SetActive(true);
            }, Transition.Type.curtains);
        }

        /// <summary>
        /// Hides the reopen button without touching the map.
        /// </summary>
        public void OnChestUnearthed()
        {
            reopenButton.gameObject.SetActive(false);
        }
    }
}
