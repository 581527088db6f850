/*
 * Shows the detail panel for a selected upgrade: icon, name, level, description, upgrade text,
 * button label and cost list. UpdateUI fades the panel out over 0.2 seconds with the icon sliding
 * right, fills in the new content, waits for any icon that loads through a callback, then fades
 * back in with the icon sliding in from the left. Calls made while a transition runs keep only the
 * latest request in the next* fields, which is replayed when the transition ends, so rapid
 * selections collapse into one final update.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;


public class UpgradeLargeDisplay : MonoBehaviour
{
    public Image icon;
    public TextMeshProUGUI itemName;
    public TextMeshProUGUI level;
    public TextMeshProUGUI description;
    public TextMeshProUGUI upgradeLevel;
    public TextMeshProUGUI upgradeText;
    public TextMeshProUGUI upgradeButtonText;
    public TextMeshProUGUI lvLabel;

    public PriceBuilder priceBuilder;

    UpgradeUIItem selectedItem;
    public GameObject[] multiBuyHider;

    /// <summary>
    /// Builds a new array on each read; upgradeButtonText is not in it, so the button label is
    /// never faded.
    /// </summary>
    TextMeshProUGUI[] allText => new TextMeshProUGUI[] { itemName, level, description, upgradeLevel, upgradeText, lvLabel };

    internal bool updating;
    UpgradeUIItem nextSelectedItem;

    int nextItemLevel;
    int nextItemUpgradeLevel;

    public void UpdateUI(UpgradeUIItem inSelectedItem, int itemLevel, int itemUpgradeLevel)
    {
        // A request arriving mid-transition overwrites any earlier pending one, so only the newest
        // selection is shown next.
        if (updating)
        {
            nextSelectedItem = inSelectedItem;
            nextItemLevel = itemLevel;
            nextItemUpgradeLevel = itemUpgradeLevel;
            return;
        }

        // When the end-of-transition replay calls back in, this consumes the pending request and
        // clears it so it is not replayed twice; a pending request also wins over fresh arguments.
        if (nextSelectedItem)
        {
            inSelectedItem = nextSelectedItem;
            itemLevel = nextItemLevel;
            itemUpgradeLevel = nextItemUpgradeLevel;
            nextSelectedItem = null;
        }

        selectedItem = inSelectedItem;

        icon.transform.SetRotation(selectedItem.upgradeItem is ToolsUpgrade ? -45 : 0);
        int iconStartX = -70;
        updating = true;
        bool waitingOnIcon = false;

        var isTool = inSelectedItem.upgradeItem is ToolsUpgrade || inSelectedItem.upgradeItem is CookingPotUpgrade;
        CanvasGroup priceCanvasGroup = UpgradeManager.instance.upgradeLargeDisplay.priceBuilder.GetComponent<CanvasGroup>();
        Co.Animate(0.2f, (float f) =>
        {
            // With iconStartX at -70, the icon moves from -70 to 30 while fading out; the fade-in
            // later moves it from -170 back to -70.
            icon.transform.SetLocalPosX(iconStartX + f.Lerp(0, 100));
            icon.SetAlpha(f.Lerp(1, 0));
            foreach (var t in allText)
            {
                t.SetAlpha(f.Lerp(1, 0));
            }
            priceCanvasGroup.alpha = f.Lerp(1, 0);
        }, EaseType: Co.Ease.In).Then(() =>
        {
            itemName.text = inSelectedItem.upgradeItem.name;

            // Housing entries show their scriptable id in place of both passed levels.
            if (inSelectedItem.flockObjectScriptable.menuCategory == UpgradeManager.UpgradeUICategory.Housing)
            {
                itemLevel = inSelectedItem.flockObjectScriptable.id;
                itemUpgradeLevel = inSelectedItem.flockObjectScriptable.id;
            }
            // Tools and cooking pots show the level plus one, so a stored 0 reads "Level 1"; other
            // items at level 0 read "Not Owned".
            level.text = "Level " + (isTool ? itemLevel+1 : itemLevel);

            if (itemLevel == 0 && !isTool)
            {
                level.text = "Not Owned";
                level.color = "5495C3".HexToColor();
            }
            else
            {
                level.color = "63C354".HexToColor();
            }
            if (inSelectedItem.upgradeItem.isMultiBuy && inSelectedItem.flockObjectScriptable.menuCategory != UpgradeManager.UpgradeUICategory.Housing)
            {
                upgradeLevel.enabled = false;
                level.enabled = false;
                lvLabel.enabled = false;
            }
            else
            {
                upgradeLevel.enabled = true;
                level.enabled = true;
                lvLabel.enabled = true;
            }
            description.text = inSelectedItem.upgradeItem.description;
            upgradeLevel.text = isTool ? (itemUpgradeLevel + 1).ToString("00") : itemUpgradeLevel.ToString("00");
            // Multi-buy items always use the first description; others index by itemLevel, which
            // must be within the list.
            upgradeText.text = inSelectedItem.upgradeItem.GetUpgradeDescriptions()[inSelectedItem.upgradeItem.isMultiBuy ? 0 : itemLevel];
            string buttonText = UpgradeManager.instance.RefreshUpgradeButton(inSelectedItem, itemLevel);
            // The returned button text picks the sprite asset: "UPGRADE" uses the upgrade asset
            // with sprite 7, any other text the build asset with sprite 0.
            if (buttonText == "UPGRADE")
            {
                upgradeButtonText.GetComponent<TextMeshProUGUI>().spriteAsset = UpgradeManager.instance.upgrade;
                upgradeButtonText.text = "<sprite=7>" + buttonText;
            }
            else
            {
                upgradeButtonText.GetComponent<TextMeshProUGUI>().spriteAsset = UpgradeManager.instance.build;
                upgradeButtonText.text = "<sprite=0> " + buttonText + "  ";
            }

            ToolsUpgrade t = inSelectedItem.upgradeItem as ToolsUpgrade;
            if(null != t)
            {
                // upgradeNumber is set before GetIcon so the fetched icon matches the level shown;
                // waitingOnIcon holds the chain at WaitUntil until the callback assigns the
                // sprite.
                t.upgradeNumber = itemUpgradeLevel;
                waitingOnIcon = true;
                inSelectedItem.upgradeItem.GetIcon((Sprite sprite) =>
                {
                    icon.sprite = sprite;
                    waitingOnIcon = false;
                });
            }
            else
            {
                var cookingPot = inSelectedItem.upgradeItem as CookingPotUpgrade;
                if(cookingPot != null)
                {
                    cookingPot.upgradeNumber = itemUpgradeLevel;

                    waitingOnIcon = true;
                    inSelectedItem.upgradeItem.GetIcon((Sprite sprite) =>
                    {
                        icon.sprite = sprite;
                        waitingOnIcon = false;
                    });
                }
                else
                {
                    // Other upgrades reuse the sprite already on the list entry, with no wait.
                    icon.sprite = selectedItem.icon.sprite;
                }

                
            }

            // The cost list is rebuilt for this item and its counts refreshed before the fade-in
            // reveals it.
            UpgradeManager.instance.CreateLargeDisplayPriceList(inSelectedItem);
            UpgradeManager.instance.RefreshLargeDisplayPriceList(inSelectedItem); 

        }).WaitUntil(()=>!waitingOnIcon).Animate(0.2f, (float f) =>
        {
            icon.transform.SetLocalPosX(iconStartX - f.Lerp(100, 0));
            icon.SetAlpha(f.Lerp(0, 1));
            foreach(var t in allText)
            {
                t.SetAlpha(f.Lerp(0, 1));
            }
            priceCanvasGroup.alpha = f.Lerp(0, 1);
        }, EaseType: Co.Ease.Out).Then(()=> { 
        
            // Clearing updating first lets the replayed call run instead of being queued again.
            updating = false;
            if(nextSelectedItem)
            {
                UpdateUI(nextSelectedItem, nextItemLevel, nextItemUpgradeLevel);
            }
        });
    }

    public UpgradeUIItem GetSelectedItem()
    {
        return selectedItem;
    }
}
