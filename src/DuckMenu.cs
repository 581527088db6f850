/*
 * Drives the popup menu for one duck: OpenMenu fills it, animates it in and pauses that duck's
 * decision making, and CloseClicked animates it out and hides it. Three tabs share the Tab base;
 * only the tab matching currentState is active, and ButtonClicked keeps a repeated click on the
 * current tab from rebuilding it. Each frame Update also switches tabs when a tab button becomes
 * selected, and sets each tab icon's border and scale. A single instance is reachable through the
 * static instance field set in Awake.
 */
using System;
using Shapes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Mivoza;

public class DuckMenu : MonoBehaviour {
    
    [Serializable]
    public enum MenuState { Stats, Health, Thoughts, Direct, Close }
    public Tab statsTab;
    public Tab healthTab;
    public Tab thoughtsTab;
    public TextMeshProUGUI duckNameText;
    private MenuState _currentState;
    internal MenuState currentState { get => _currentState; set => _currentState = value; }
    [HideInInspector] public DuckAI currentDuckObject;
    private Duck currentDuck;
    private Co.Routine closeRoutine;
    public ButtonMivoza directButton;
    private float originalXPosition;
    public ButtonMivoza startButton;
    public ButtonMivoza statsButton;
    public ButtonMivoza thoughtsButton;
    public ButtonMivoza healthButton;
    public Image statsImage;
    public Image thoughtsImage;
    public Image healthImage;
    public static DuckMenu instance;
    /// <summary>
    /// SmoothDamp velocities for the health, stats and thoughts icons, in that order.
    /// </summary>
    float[] velocities = new float[3];
    void Awake() {
        instance = this;
        gameObject.SetActive(false);
        currentState = MenuState.Close;
        var rectTransform = GetComponent<RectTransform>();
        originalXPosition = rectTransform.anchoredPosition.x;
        // Each icon gets its own material copy, so setting _ShowBorder on one leaves the others
        // unchanged.
        healthImage.material = new Material(healthImage.material);
        statsImage.material = new Material(statsImage.material);
        thoughtsImage.material = new Material(thoughtsImage.material);
    }

    /// <summary>
    /// Reads instance, so a DuckMenu must have run Awake first.
    /// </summary>
    public static bool showing => instance.currentState != MenuState.Close;

    /// <summary>
    /// Cancel closes the menu; while the close animation runs, tab switching and icon updates are
    /// skipped.
    /// </summary>
    void Update() {
        if(GameInputManager.GetKeyDown(GameInputManager.Control.Cancel)) CloseClicked();
        if(closeRoutine != null && closeRoutine.running) return;
        var currentGameObject = EventSystem.current.currentSelectedGameObject;
        CheckButtonAndState(healthButton, MenuState.Health, HealthClicked);
        CheckButtonAndState(statsButton, MenuState.Stats, StatsClicked);
        CheckButtonAndState(thoughtsButton, MenuState.Thoughts, ThoughtsClicked);
        SetShowBorder(currentGameObject, healthButton, healthImage);
        SetShowBorder(currentGameObject, statsButton, statsImage);
        SetShowBorder(currentGameObject, thoughtsButton, thoughtsImage);
        SetScale(healthImage, MenuState.Health, ref velocities[0]);
        SetScale(statsImage, MenuState.Stats, ref velocities[1]);
        SetScale(thoughtsImage, MenuState.Thoughts, ref velocities[2]);
    }

    public void BackgroundClicked() {
        CloseClicked();
    }

    void CheckButtonAndState(ButtonMivoza button, MenuState state, Action clickedAction) {
        if(EventSystem.current.currentSelectedGameObject == button.gameObject && currentState != state) clickedAction();
    }

    void SetShowBorder(GameObject selected, ButtonMivoza button, Image image) {
        image.material.SetInt("_ShowBorder", selected == button.gameObject ? 1 : 0);
    }
    
    void SetScale(Image image, MenuState state, ref float velocity) {
        // Eases the icon scale toward 0.7 for the active tab and 0.6 for the others, over about
        // 0.1 seconds.
        image.transform.SetScaleXYZ(Mathf.SmoothDamp(image.transform.localScale.x, currentState == state ? 0.7f : 0.6f, ref velocity, 0.1f));
    }

    /// <summary>
    /// Stops a running close animation first, so its final SetActive(false) cannot hide the
    /// reopened menu.
    /// </summary>
    public void OpenMenu(Duck duck, DuckAI duckObject) {
        currentDuck = duck;
        currentDuckObject = duckObject;
        if(closeRoutine != null && closeRoutine.running) closeRoutine.Stop();
        duckNameText.text = duck.name;
        gameObject.transform.SetScaleXYZ(0);
        gameObject.SetActive(true);
        // Scales from 0 to 0.75 over 0.5 seconds; the unclamped lerp lets the elastic ease
        // overshoot 0.75.
        Co.Animate(0.5f, f => gameObject.transform.SetScaleXYZ(f.LerpUnclamped(0, 0.75f)), Co.Ease.OutElastic);
        ResetUI();
        statsTab.gameObject.SetActive(true);
        statsTab.UpdateMenu(currentDuck, this);
        currentState = MenuState.Stats;
        CoinCounter.instance.coinCounterAlwaysVisible = false;
        CoinCounter.instance.ToggleCoinPanel(false);
        // The duck's AI stays stopped while its menu is open.
        currentDuckObject.decisionMaking.state = DecisionMaking.AIState.Stopped;
        startButton.Select();
        // Direct is dimmed with the interior camera, where DirectionClicked does nothing.
        directButton.GetComponent<CanvasGroup>().alpha = FlockCamera.instance.state == FlockCamera.State.Interior ? 0.5f : 1;
    }

    /// <summary>
    /// Returns whether the state changed, and sets it either way.
    /// </summary>
    bool ButtonClicked(MenuState menuState) {
        var triggered = currentState != menuState;
        currentState = menuState;
        return triggered;
    }
    
    void ResetUI() {
        thoughtsTab.gameObject.SetActive(false);
        statsTab.gameObject.SetActive(false);
        healthTab.gameObject.SetActive(false);
    }

    public void StatsClicked() {
        if(!ButtonClicked(MenuState.Stats)) return;
        ResetUI();
        statsTab.gameObject.SetActive(true);
        statsTab.UpdateMenu(currentDuck, this);
    }
    
    public void HealthClicked() {
        if(!ButtonClicked(MenuState.Health)) return;
        ResetUI();
        healthTab.gameObject.SetActive(true);
        healthTab.UpdateMenu(currentDuck, this);
    }
    
    public void ThoughtsClicked() {
        if(!ButtonClicked(MenuState.Thoughts)) return;
        ResetUI();
        thoughtsTab.gameObject.SetActive(true);
        thoughtsTab.UpdateMenu(currentDuck, this);
    }
    
    /// <summary>
    /// Closes the menu with directionClicked set, then one frame later enters DirectMode and sets
    /// the state back to Direct, which CloseClicked had set to Close.
    /// </summary>
    public void DirectionClicked() {
        if(FlockCamera.instance.state == FlockCamera.State.Interior) return;
        if(currentDuckObject.duck.isTrainingInSchool) {
            PopupManager.AddToQueue(new SingleButtonNoTitle {
                message = "Cannot direct a duck that is currently training in school.",
                buttonLabel = "OK",
                buttonAction = () => directButton.SelectWithoutSound()
            });
            return;
        }
        if(!ButtonClicked(MenuState.Direct)) return;
        CloseClicked(true);
        currentDuckObject.movement.StopMoving(true);
        
        Co.WaitOneFrame().Then(() =>
        {
            TheFlockManager.instance.SetState(TheFlockManager.State.DirectMode);
            currentState = MenuState.Direct;
        });
    }

    /// <summary>
    /// One frame later returns the flock manager to Idle and clears the state and the selected
    /// duck.
    /// </summary>
    public void ResetDuckMenuState() {
        Co.WaitOneFrame().Then(() =>
        {
            TheFlockManager.instance.SetState(TheFlockManager.State.Idle);
            currentState = MenuState.Close;
            currentDuckObject = null;
        });
    }

    /// <summary>
    /// Scales from 0.75 to 0 over 0.3 seconds, then deactivates, and sets the coin counter to stay
    /// visible again.
    /// </summary>
    public void CloseClicked(bool directionClicked = false) {
        if(closeRoutine != null && closeRoutine.running) closeRoutine.Stop();
        closeRoutine = Co.Animate(0.3f, f => gameObject.transform.SetScaleXYZ(f.Lerp(0.75f, 0)), Co.Ease.InOut).Then(() => gameObject.SetActive(false));
        TheFlockManager.instance.SetDuckMenuActive(false, null, directionClicked);
        currentState = MenuState.Close;
        CoinCounter.instance.coinCounterAlwaysVisible = true;
    }
}
