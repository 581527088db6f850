/*
 * Shows the save's coin total on a rope-animated panel. When SaveData.profile.coins differs from
 * the displayed count, the panel is shown and the number updates with a brief scale pulse. After 3
 * seconds without change the panel is hidden again, unless coinCounterAlwaysVisible is set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class CoinCounter : MonoBehaviour
{
    public GameObject coinPanel;
    public TextMeshProUGUI coinCountText;
    public bool coinCounterAlwaysVisible;
    
    /// <summary>
    /// Lags behind the save's total until the panel has been shown.
    /// </summary>
    private int displayedCoinCount;
    private Vector3 coinCountTextDefaultScale;
    private bool coinPanelShowing;
    /// <summary>
    /// True while the panel moves in or out; a change that arrives then is applied on a later
    /// frame.
    /// </summary>
    private bool coinPanelAnimating;
    private const float timeToHoldCoinPanel = 3;
    private float timeSinceLastCoin;
    
    public static CoinCounter instance;
    
    private void Awake()
    {
        instance = this;
    }
    
    void Start()
    {
        coinCountTextDefaultScale = coinCountText.rectTransform.localScale;
        displayedCoinCount = SaveData.profile.coins;
        timeSinceLastCoin = 0;
        coinPanelShowing = false;
        coinPanelAnimating = false;
    }

    public void Update()
    {
        UpdateCoins();
    }
    
    void UpdateCoins()
    {
        if (coinCounterAlwaysVisible && !coinPanelShowing)
            ToggleCoinPanel(true);
        
        if (displayedCoinCount != SaveData.profile.coins)
        {
            if (!coinPanelShowing)
            {
                ToggleCoinPanel(true);
                
                // From hidden, the new count appears only after one second; coinPanelShowing and
                // coinPanelAnimating stay true meanwhile, so neither branch repeats.
                Co.Wait(1).Then(() =>
                {
                    timeSinceLastCoin = 0;
                    displayedCoinCount = SaveData.profile.coins;
                }).Animate(0.2f, f =>
                {
                    coinCountText.rectTransform.localScale = f.Lerp(coinCountTextDefaultScale,coinCountTextDefaultScale*1.2f);
                }, Co.Ease.Hump);
            }
            else if (!coinPanelAnimating)
            {
                timeSinceLastCoin = 0;
                displayedCoinCount = SaveData.profile.coins;
                Co.Animate(0.2f, f =>
                {
                    coinCountText.rectTransform.localScale = f.Lerp(coinCountTextDefaultScale,coinCountTextDefaultScale*1.2f);
                }, Co.Ease.Hump);
            }
        }
        
        // Pads to two digits, so 5 shows as 05 and 12 as 12; the TextMeshPro sprite tag puts an
        // icon in front.
        var countText = displayedCoinCount < 10 ? $"0{displayedCoinCount}" : displayedCoinCount.ToString();
        coinCountText.text = "<sprite=8>" + countText;

        if (!coinPanelShowing || coinCounterAlwaysVisible) return;
        // Each count change resets this timer, so the panel hides 3 seconds after the last one.
        timeSinceLastCoin += Time.deltaTime;
        if (!(timeSinceLastCoin >= timeToHoldCoinPanel)) return;
        
        ToggleCoinPanel(false);
        timeSinceLastCoin = 0;
    }

    public void ToggleCoinPanel(bool visible)
    {
        coinPanelShowing = visible;
        
        var ropeAnimation = coinPanel.GetComponent<RopeAnimationUI>();
        if (visible)
            ropeAnimation.AnimateIn(1, 5);
        else
            ropeAnimation.AnimateOut();

        // coinPanelAnimating stays true for 1 s after showing and 0.5 s after hiding.
        var waitTime = visible ? 1 : 0.5f;
        coinPanelAnimating = true;
        Co.Wait(waitTime).Then(() => coinPanelAnimating = false);
    }
}
