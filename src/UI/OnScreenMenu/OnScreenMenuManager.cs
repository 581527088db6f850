/*
 * Drives a toggleable row of menu icons beside a main menu button, opened and closed by clicking
 * or by the Cancel or Menu controls. Awake creates one icon per entry in buttons, lays them out to
 * the right of the main button, and links them with wrap-around explicit navigation. The frozen
 * flag blocks input while a toggle animates, and it is restored from menuFrozen once the button
 * animation timer ends. FreezeMenu and UnfreezeMenu hide and show the main button, and they hold
 * the menu closed in between.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using UI.Notifications;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Mivoza;
using Overworld;
using TMPro;
using Object = UnityEngine.Object;

namespace UI.OnScreenMenu {
    [Obsolete]
    public class OnScreenMenuManager : MonoBehaviour {
        
        public static OnScreenMenuManager instance;
        
        public GameObject onScreenMenuIconPrefab;

        public List<MenuButton> buttons;

        /// <summary>
        /// This list is filled in Awake in the same order as buttons, and navigation and animation
        /// both follow that order.
        /// </summary>
        private List<GameObject> buttonObjects;

        private Button mainMenuButton;
        private bool open;
        private bool frozen;
        /// <summary>
        /// This is the value frozen returns to after each toggle, so the menu stays locked while
        /// FreezeMenu is in effect.
        /// </summary>
        private bool menuFrozen;
        
        /// <summary>
        /// Icons of these types get true as the second argument to ToggleIcon.
        /// </summary>
        private static readonly List<MenuButton> updateNotifiers = new List<MenuButton>() {
            MenuButton.Inventory,
            MenuButton.Travel,
            MenuButton.RecruitQueue,
        };
        
        public enum MenuButton {
            Settings,
            Inventory,
            RecruitQueue,
            Travel,
            FlockStats,
            Notifications,
        }

        private void Awake() {
            instance = this;
            open = false;
            mainMenuButton = GetComponentInChildren<Button>();
            mainMenuButton.onClick.AddListener(() => ToggleMenu(!open, true));
            // custom nav
            buttonObjects = new List<GameObject>();
            // Counting starts at 1, so the icons sit 160, 360, 560 … units right of the main
            // button and 12 units up.
            int i = 1;
            foreach (MenuButton buttonData in buttons) {
                GameObject obj = Instantiate(onScreenMenuIconPrefab, transform);
                obj.GetComponent<OnScreenMenuIcon>().Initialise(buttonData, mainMenuButton.transform.localPosition + Vector3.right  * (200 * i - 40) + Vector3.up * 12);
                buttonObjects.Add(obj);
                i++;
            }
            // control nav now buttons are created
            mainMenuButton.navigation = new Navigation {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = buttonObjects.Last().GetComponentInChildren<Button>(),
                selectOnRight = buttonObjects[0].GetComponentInChildren<Button>(),
            };
            // icon buttons navigation
            for (int i2 = 0; i2 < buttonObjects.Count; i2++) {
                var buttonObject = buttonObjects[i2];
                Button button = buttonObject.GetComponentInChildren<Button>();
                button.navigation = new Navigation {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = i2 == 0 ? mainMenuButton : buttonObjects[i2 - 1].GetComponentInChildren<Button>(),
                    selectOnRight = i2 == buttonObjects.Count - 1 ? mainMenuButton : buttonObjects[i2 + 1].GetComponentInChildren<Button>(),
                };
            }
        }
        
        private void Update() {
            // While frozen, key input is ignored, so a toggle cannot restart mid-animation.
            if (frozen) return;

            if (GameInputManager.GetKeyDown(GameInputManager.Control.Cancel) || GameInputManager.GetKeyDown(GameInputManager.Control.Menu)) {
                ToggleMenu(!open, false);
            }
        }

        public void ToggleMenu(bool active, bool fromClick) {
            // Setting frozen here blocks both input paths until AnimateMenuButton's timer resets
            // it.
            if (frozen) return;
            
            frozen = true;
            if (DuckControl.instance)
                DuckControl.instance.keyboardControl = !active;
            TheFlockManager.instance?.MenuOpened(active);
            DeactivateEventSystem();
            AnimateMenuButton(active, fromClick);
            RunButtonObjectsAnimation(active);
            open = active;
        }

        private void DeactivateEventSystem() {
            EventSystem.current.SetSelectedGameObject(null);
            mainMenuButton.interactable = false;
        }

        private void AnimateMenuButton(bool active, bool fromClick) {
            mainMenuButton.GetComponent<Animator>().Play(active ? "MenuToClose" : "CloseToMenu");
            TextMeshProUGUI[] texts = mainMenuButton.GetComponentsInChildren<TextMeshProUGUI>();
            // The first two text children swap instantly. When opening, text 0 hides and moves to
            // x 20 while text 1 shows at x 0. When closing, text 0 returns to x 0 and text 1 moves
            // to x -20.
            texts[0].SetAlpha(active ? 0 : 1);
            texts[1].SetAlpha(active ? 1 : 0);
            texts[0].transform.SetLocalPosX((active ? 1f : 0f).Lerp(0, 20));
            texts[1].transform.SetLocalPosX((active ? 0f : 1f).Lerp(-20, 0));
            Co.Animate(0.1f, f => mainMenuButton.transform.SetScaleXYZ(f.Lerp(1, 1.2f)), Co.Ease.Squash);
            // The empty 0.17 s animation serves only as a timer before frozen and interactable are
            // restored.
            Co.Animate(0.17f, f => { }, Co.Ease.InOut)
                .Then(() => {
                    frozen = menuFrozen;
                    mainMenuButton.interactable = true;
                })
            // requires timeScale != 0 to work
                .Wait(0.5f).Then(() => {
                    // Only a keyboard opening selects the main button so navigation can start
                    // there. Clicks and closings leave nothing selected.
                    if (active && !fromClick) {
                        mainMenuButton.Select();
                    } else {
                        EventSystem.current.SetSelectedGameObject(null);
                    }
                });
        }

        private List<Co.Routine> animations = new List<Co.Routine>();
        private void RunButtonObjectsAnimation(bool active) {
            // Earlier routines are stopped first, so a quick re-toggle cannot let stale delayed
            // toggles run after the new ones.
            animations.ForEach(animation => animation?.Stop());
            animations = new List<Co.Routine>();
            
            float delay = 0;
            buttonObjects.ForEach(obj => {
                animations.Add(
                    Co.Wait(delay).Then(() => {
                        OnScreenMenuIcon icon = obj.GetComponent<OnScreenMenuIcon>();
                        icon.ToggleIcon(active, updateNotifiers.Contains(icon.type));
                    }));
                // Opening staggers the icons by cumulative random gaps, while closing toggles them
                // all with zero delay. For example, three icons opening with draws of 0.06 and
                // 0.08 start at 0, 0.06 and 0.14 s.
                delay += active ? UnityEngine.Random.Range(0.05f, 0.1f) : 0;
            });
        }

        public void FreezeMenu() {
            // Closes first so the icons are hidden, then sets frozen after ToggleMenu, which
            // itself sets frozen and later clears it only while the menu is not frozen.
            menuFrozen = true;
            if (open) ToggleMenu(false, false);
            frozen = true;

            // The fade is unscaled, so it also runs while time is paused. Skip(1) leaves the first
            // Image found under the button at full alpha.
            Co.Animate(0.3f, f => {
                mainMenuButton.GetComponentsInChildren<Image>().Skip(1).ForEach(image => image.color = Color.white.WithAlpha(1-f));
                mainMenuButton.GetComponentInChildren<TextMeshProUGUI>().color = Color.white.WithAlpha(1-f);
            }, Co.Ease.Out).Then(() => mainMenuButton.gameObject.SetActive(false)).Unscaled();
        }

        public void UnfreezeMenu() {
            menuFrozen = false;
            // Input works again at once, even though the button only fades back in after a 1 s
            // wait.
            frozen = false;
            mainMenuButton.gameObject.SetActive(true);
            
            Co.Wait(1).Animate(0.3f, f => {
                mainMenuButton.GetComponentsInChildren<Image>().Skip(1).ForEach(image => image.color = Color.white.WithAlpha(f));
                mainMenuButton.GetComponentInChildren<TextMeshProUGUI>().color = Color.white.WithAlpha(f);
            }, Co.Ease.Out).Unscaled();
        }
    }
}
