/*
 * HUD variant for the flock scene. It shows the flock panel and ties opening and closing the menu
 * to TheFlockManager's state and background clicker; HUD.Update reads that state to decide when
 * popups hide the HUD.
 */
using UnityEngine;
using Mivoza;
using Recruitment;
using UI;

public class FlockHUD : HUD
{
    public static FlockHUD instance;

    void Awake()
    {
        instance = this;
        
        overworldPanel.Deactivate();
        flockPanel.Activate();
    }

    public void FlockInfoButton()
    {
        RemoveAlertFromButton(ButtonType.FlockInfo);
        PopupManager.AddToQueue(new FlockInfoPopup());

        CloseButton();
    }

    public override void MenuButton()
    {
        if (animating)
        {
            return;
        }
        
        base.MenuButton();
        
        TheFlockManager.instance.SetState(TheFlockManager.State.HudOpen);

        // Clicking the background closes the menu. It first waits out any running open animation,
        // because CloseButton ignores calls while animating.
        TheFlockManager.instance.UseBackgroundClicker(() =>
        {
            Co.WaitUntil(() => !animating)
                .Then(CloseButton);
        });
    }

    public override void CloseButton()
    {
        if (animating)
        {
            return;
        }
        
        base.CloseButton();
        
        TheFlockManager.instance.ResetState();
        TheFlockManager.instance.ClearBackgroundClicker();
    }

    public void RecruitsButton()
    {
        RemoveAlertFromButton(ButtonType.Recruits);
        
        // An empty queue only shows an info popup and keeps the menu open; otherwise the recruit
        // window opens and the menu closes.
        if (SaveData.profile.recruitmentQueue.Count == 0)
        {
            PopupManager.AddToQueue(new SingleButtonNoTitle
            {
                message = "You don't have any new recruits right now!",
                buttonLabel = "Okay",
            });
        }
        else
        {
            PopupManager.AddToQueue(new RecruitWindow());
            CloseButton();
        }
    }

    public override void TravelButton()
    {
        // With no usable main duck (null or id -1), the first flock duck becomes the main duck
        // before travelling, so flockDucks must not be empty.
        if (SaveData.profile.mainDuck == null || SaveData.profile.mainDuck.id == -1)
        {
            SaveData.profile.mainDuck = SaveData.profile.flockDucks[0];
        }
        
        base.TravelButton();
    }
}
