/*
 * Runs a shop popup that sells basic or super seeds for coins taken from the saved profile. Init
 * picks the seed kind once and swaps the art and text for the super kind. Update then redraws the
 * count, price and button fading every frame from the profile. Buy and Buy10 spend coins and add
 * seeds directly in the profile.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;
using static Mivoza.Co;

public class SeedDispenserManager : MonoBehaviour
{
    public TextMeshProUGUI countText;
    public TextMeshProUGUI coins;
    public TextMeshProUGUI description;

    /// <summary>
    /// Set by Init. It selects the price and which profile counter Update, Buy and Buy10 read and
    /// change.
    /// </summary>
    bool superSeed;
    public CanvasGroup buyButton;
    public CanvasGroup buy10Button;

    public Image seedIcon;
    public Image display;

    public Sprite superSeedSprite;
    public Sprite superSeedDisplay;

    void Update()
    {
        var seed = superSeed ? SaveData.profile.superSeedCount : SaveData.profile.basicSeedCount;
        countText.text = seed.ToString();
        countText.color = seed == 0 ? Color.red : Color.white;

        coins.text = price.ToString() + "/" + SaveData.profile.coins.ToString();
        coins.color = SaveData.profile.coins < price ? Color.red : Color.black;

        // The buttons are only faded to quarter alpha, not disabled, so Buy and Buy10 repeat the
        // same checks. With 95 seeds, Buy stays bright while Buy10 fades, since 95 is at least 90.
        buyButton.alpha = SaveData.profile.coins < price || seed >= 99 ? 0.25f : 1f;
        buy10Button.alpha = SaveData.profile.coins < (price * 10) || seed >= 90 ? 0.25f : 1f;
    }

    /// <summary>
    /// Coins per seed are 1 for basic and 15 for super, so ten super seeds cost 150.
    /// </summary>
    int price
    {
        get {
            if(!superSeed)
                return 1;
            
            return 15;
        }
    }

    int seedCount
    {
        get {
            if(!superSeed)
                return SaveData.profile.basicSeedCount;
            
            return SaveData.profile.superSeedCount;
        }
    }

    public void Init(bool superSeed)
    {
        this.superSeed = superSeed;

        if(superSeed)
        {
            seedIcon.sprite = superSeedSprite;
            display.sprite = superSeedDisplay;
            description.text = "Super seed is a bit more expensive, but it also gives your ducks energy xp!";
        }
    }

    public void Buy()
    {
        if(SaveData.profile.coins < price)
            return;

        // Caps each count at 99. A count of 98 can still buy one and reach 99.
        if(seedCount >= 99)
            return;

        SaveData.profile.coins -= price;

        if (!superSeed)
            SaveData.profile.basicSeedCount += 1;

        if (superSeed)
            SaveData.profile.superSeedCount += 1;
    }

    public void Buy10()
    {
        if(SaveData.profile.coins < (price * 10))
            return;

        // Blocks the purchase at 90 or more so ten more never pass 99. For example, 89 becomes 99.
        if(seedCount >= 90)
            return;

        SaveData.profile.coins -= (price * 10);

        if (!superSeed)
            SaveData.profile.basicSeedCount += 10;

        if (superSeed)
            SaveData.profile.superSeedCount += 10;
    }

    public void Close()
    {
        PopupManager.Close(false);
    }
}
