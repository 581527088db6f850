/*
 * Manages the slide-in menu shared by the scene HUDs: a menu button opening a panel of buttons, a
 * close button, a blurred background and a coin counter. A hidden state lets cutscenes and popups
 * clear all of it away. Update hides the HUD while a popup shows and restores it afterwards,
 * handles the Menu, Cancel and Escape keys, and pulses alert icons. Alerts live in the save
 * profile as a list of button types, so every HUD shares them. The animating flag blocks opening
 * or closing for 1 second after either.
 */
using System;
using System.Linq;
using UI.Notifications;
using UnityEngine;
using UnityEngine.EventSystems;
using Mivoza;
using Overworld;

public partial class HUD : MonoBehaviour
{
    /// <summary>
    /// Static, so the open state carries across HUD instances; StopHiding reopens the menu if it
    /// was open when hidden.
    /// </summary>
    public static bool isMenuOpen = false;

    public CoinCounter coinCounter;
    public RopeAnimationUI menuPanelAnimation;
    public RopeAnimationUI closePanelAnimation;
    public RopeAnimationUI mainPanelAnimation;
    public GameObject flockPanel;
    public GameObject overworldPanel;
    public GameObject menuAlertIcon;
    public CanvasGroup bgBlur;

    public PanelButton[] panelButtons;

    /// <summary>
    /// Separate from isMenuOpen: hidden means everything is off screen, whether the menu was open
    /// or not.
    /// </summary>
    private bool hidden;
    protected bool animating;
    
    [Serializable]
    public class PanelButton
    {
        public ButtonType buttonType;
        public ButtonMivoza buttonMivoza;
        public GameObject alertIcon;

        public void Update()
        {
            alertIcon.gameObject.SetActive(SaveData.profile.hudButtonsWithAlerts.Contains(buttonType));
            
            // Each icon's scale pulses between 0.9 and 1.1. Subtracting the enum value shifts the
            // phase per button type, so the icons do not pulse together.
            alertIcon.transform.SetScaleXYZ(1 + Mathf.Sin(Time.realtimeSinceStartup * 5 - (int) buttonType) * 0.1f);
        }
    }

    public enum ButtonType
    {
        Travel,
        Bag,
        FlockInfo,
        Recruits,
        Alerts,
        Settings,
        SwapDuck
    }

    /// <summary>
    /// Repeated calls do nothing until StopHiding. Only whichever of the menu button or close
    /// button is currently showing is animated out.
    /// </summary>
    public void Hide()
    {
        if (hidden)
        {
            return;
        }
        
        hidden = true;

        if (isMenuOpen)
        {
            closePanelAnimation.AnimateOut();
        }
        else
        {
            menuPanelAnimation.AnimateOut();
        }
        
        mainPanelAnimation.AnimateOut();

        coinCounter.coinCounterAlwaysVisible = false;
        coinCounter.ToggleCoinPanel(false);

        AnimateBlurryBgOut();
    }

    public void StopHiding()
    {
        if (!hidden)
        {
            return;
        }

        // The flock HUD stays hidden while the tutorial runs.
        if (this is FlockHUD && Tutorial.showTutorial)
        {
            return;
        }
        
        hidden = false;
        
        if (isMenuOpen)
        {
            MenuButton();
            return;
        }
        
        menuPanelAnimation.AnimateIn();
    }

    protected void Start()
    {
        closePanelAnimation.AnimateOut();
        mainPanelAnimation.AnimateOut();

        // A HUD that is hidden before Start, or started during the tutorial, keeps its menu button
        // off screen and skips the rest of the setup.
        if (hidden || Tutorial.showTutorial)
        {
            return;
        }
        
        menuPanelAnimation.AnimateIn();

        bgBlur.gameObject.Deactivate();
        bgBlur.alpha = 0;
        
        isMenuOpen = false;
        
        OutlineHelper.MakeSureBlurIsWorking();
        
        if (SaveData.profile.recruitmentQueue.Count > 0)
        {
            AddAlertToButton(ButtonType.Recruits);
        }
        
        // Pressing right from the close button moves focus to the first panel button.
        closePanelAnimation.mainPanel.GetComponentInChildren<ButtonMivoza>().SetSelectOnRight(panelButtons[0].buttonMivoza);
    }

    protected void Update()
    {
        // Hide sets hidden, so this runs once per popup rather than every frame. In the flock
        // scene it also needs the HudOpen state. The HUD returns once popups clear, unless a scene
        // transition is under way.
        if (PopupManager.popupShowing && !hidden)
        {
            if (TheFlockManager.instance == null || TheFlockManager.instance.state == TheFlockManager.State.HudOpen)
            {
                Hide();

                Co.WaitUntil(() => !PopupManager.popupShowing)
                    .Then(() =>
                    {
                        if (Transition.transitioning)
                        {
                            return;
                        }

                        StopHiding();
                    });
            }
        }
        
        if (!PopupManager.popupShowing && !ContextMenu.isShowing)
        {
            if (!hidden)
            {
                // Cancel on its own closes an open menu but does not open a closed one; Menu or
                // Escape does both.
                if (GameInputManager.GetKeyDown(GameInputManager.Control.Menu) || (GameInputManager.GetKeyDown(GameInputManager.Control.Cancel) || Input.GetKeyDown(KeyCode.Escape)))
                {
                    if (isMenuOpen)
                    {
                        CloseButton();
                    }
                    else if (!GameInputManager.GetKeyDown(GameInputManager.Control.Cancel) || Input.GetKeyDown(KeyCode.Escape))
                    {
                        MenuButton();
                    }
                }
            }

            // The same keys bring back a hidden HUD, still only while no popup or context menu is
            // up.
            if (hidden)
            {
                if (GameInputManager.GetKeyDown(GameInputManager.Control.Menu) || (GameInputManager.GetKeyDown(GameInputManager.Control.Cancel) || Input.GetKeyDown(KeyCode.Escape)))
                {
                    StopHiding();
                }
            }
        }

        foreach (var button in panelButtons)
        {
            button.Update();
        }

        // Counts only alerts whose button exists in this scene, so a flock-only alert does not
        // light the menu icon elsewhere.
        var totalAlerts = SaveData.profile.hudButtonsWithAlerts.Count(ButtonTypeActiveInScene);
        
        menuAlertIcon.gameObject.SetActive(totalAlerts > 0);
            
        menuAlertIcon.transform.SetScaleXYZ(1 + Mathf.Sin(Time.realtimeSinceStartup * 5) * 0.1f);
    }

    void AnimateBlurryBgIn()
    {
        bgBlur.gameObject.Activate();
        bgBlur.alpha = 0;

        // The blur waits 0.2 seconds, then fades linearly from 0 to 1 over 0.3 seconds.
        Co.Wait(0.2f).Animate(0.3f, f => bgBlur.alpha = f, Co.Ease.Linear);
    }

    public static void AddAlertToButton(ButtonType type)
    {
        // Keeps each type at most once; removal still strips every copy.
        if (!SaveData.profile.hudButtonsWithAlerts.Contains(type))
        {
            SaveData.profile.hudButtonsWithAlerts.Add(type);
        }
    }
    
    public static void RemoveAlertFromButton(ButtonType type)
    {
        SaveData.profile.hudButtonsWithAlerts.RemoveAll(b => b == type);
    }

    /// <summary>
    /// A TheFlockManager instance marks the flock scene, through Unity's object-to-bool conversion:
    /// FlockInfo and Recruits exist only there, and SwapDuck only elsewhere.
    /// </summary>
    bool ButtonTypeActiveInScene(ButtonType type)
    {
        switch (type)
        {
            case ButtonType.FlockInfo:
            case ButtonType.Recruits:
                return TheFlockManager.instance;
            
            case ButtonType.SwapDuck:
                return !TheFlockManager.instance;
            
            default:
                return true;
        }
    }

    /// <summary>
    /// Staggers the opening: close button at once, main panel after 0.05 seconds, coin counter
    /// after 0.1, blur fading in after 0.2. It then focuses the first panel button and locks open
    /// and close calls for 1 second.
    /// </summary>
    public virtual void MenuButton()
    {
        if (animating)
        {
            return;
        }
        
        menuPanelAnimation.AnimateOut();
        closePanelAnimation.AnimateIn();
        
        Co.Wait(0.05f).Then(() =>
        {
            mainPanelAnimation.AnimateIn(1f, 5);
        });

        Co.Wait(0.1f).Then(() =>
        {
            coinCounter.coinCounterAlwaysVisible = true;
        });

        AnimateBlurryBgIn();
        
        panelButtons[0].buttonMivoza.Select();
        
        isMenuOpen = true;
        
        SetAnimatingForDuration(1);
        
        TimeManager.instance.clockManager.Stay();
        // Both opening and closing reset the time scale to normal.
        Time.timeScale = 1f;
    }

    private void SetAnimatingForDuration(float duration)
    {
        animating = true;

        Co.Wait(duration)
            .Then(() => animating = false);
    }

    /// <summary>
    /// Mirrors MenuButton, and also clears the UI selection and hides the clock.
    /// </summary>
    public virtual void CloseButton()
    {
        if (animating)
        {
            return;
        }
        
        menuPanelAnimation.AnimateIn();
        closePanelAnimation.AnimateOut();
        
        Co.Wait(0.05f).Then(() =>
        {
            mainPanelAnimation.AnimateOut();
        });
        
        Co.Wait(0.1f).Then(() =>
        {
            coinCounter.coinCounterAlwaysVisible = false;
            coinCounter.ToggleCoinPanel(false);
        });
        
        AnimateBlurryBgOut();
        
        isMenuOpen = false;
        
        SetAnimatingForDuration(1);
        
        EventSystem.current.SetSelectedGameObject(null);

        TimeManager.instance.clockManager.Hide();
        Time.timeScale = 1f;
    }

    public virtual void TravelButton()
    {
        RemoveAlertFromButton(ButtonType.Travel);
        
        AFK.instance.UpdateModel();

        WorldMap.SetOriginScene(Game.sceneName);

        // Only the overworld HUD records the duck's position, scene and facing before the world
        // map; other HUDs overwrite the cached scene name instead.
        if (this is OverworldHUD)
        {
            OverworldMainDuck.CacheLocation(OverworldDuckMovement.instance.rb.position, Game.sceneName, OverworldDuckMovement.instance.duckAnimation.currentDirection);
        }
        else
        {
            OverworldMainDuck.cachedPositionSceneName = "";
        }
        
        Transition.ToScene("World Map");
    }
    
    public void BagButton()
    {
        RemoveAlertFromButton(ButtonType.Bag);
        
        PopupManager.AddToQueue(new InventoryUI());

        // The menu closes only once no popup is showing.
        Co.WaitUntil(() => !PopupManager.popupShowing)
            .Then(CloseButton);
    }
    
    public void AlertsButton()
    {
        RemoveAlertFromButton(ButtonType.Alerts);
        
        PopupManager.AddToQueue(new NotificationsWindow());

        Co.WaitUntil(() => !PopupManager.popupShowing)
            .Then(CloseButton);
    }
    
    public void SettingsButton()
    {
        RemoveAlertFromButton(ButtonType.Settings);

        PopupManager.AddToQueue(new SettingsMenu());
        
        Co.WaitUntil(() => !PopupManager.popupShowing)
            .Then(CloseButton);
    }
}
