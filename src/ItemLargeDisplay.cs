/*
 * Shows the detail panel for the focused item. Awake registers the panel as the static instance
 * that ItemDisplay checks. UpdateUI cross-fades to a new item: it fades and slides the old content
 * out, swaps the text, description section and icon, then fades back in. Requests that arrive
 * mid-animation only overwrite the target fields, and the final step replays UpdateUI, so the last
 * request wins. RefreshUI sets the action button: a price in the smuggler shop, otherwise a label
 * chosen by item kind plus the equipped-by line. BuyButton charges coins and adds the item.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using TMPro;
using System.Linq;
using Mivoza;
using Sirenix.Utilities;
using Object = UnityEngine.Object;

public class ItemLargeDisplay : MonoBehaviour
{
    public Image image;

    public GameObject iconBackground;
    public TextMeshProUGUI itemName;
    
    public TextMeshProUGUI useButtonBlueText;
    public TextMeshProUGUI useButtonRedText;
    public TextMeshProUGUI equippedByText;
    public TextMeshProUGUI inBagText;
    [System.Serializable]
    public class DescriptionSection
    {
        public GameObject gameObject;
        public CanvasGroup canvasGroup;
        public TextMeshProUGUI description;
    }

    public DescriptionSection normal;
    public DescriptionSection food;
    public DescriptionSection equippable;

    public GameObject[] otherObjectsToHide;

    public Button useButton;
    public Sprite sampleTexture;
    /// <summary>
    /// The item fully shown on the panel. It changes only halfway through the cross-fade and is
    /// null after EmptyUI.
    /// </summary>
    internal InventoryItem currentItem;
    public Sprite useButtonSprite;
    public Sprite cancelButtonSprite;

    public EquippableItemStats equippableItemStats;

    /// <summary>
    /// Assigned in Awake, so the most recently awakened panel is the one other scripts reach.
    /// </summary>
    public static ItemLargeDisplay instance;
    bool animating;
    /// <summary>
    /// Latest requested item, material and sprite. These are read when the fade-out finishes, not
    /// when it starts.
    /// </summary>
    InventoryItem targetItem;
    Material targetMaterial;
    Sprite targetSprite;
    DescriptionSection currentDescriptionSection;

    public TextMeshProUGUI energyText;
    public TextMeshProUGUI hungerText;

    public bool isSmugglerShop;

    public AudioClip sellSound;

    void Awake()
    {
        instance = this;
        currentDescriptionSection = normal;
    }
    
    public void RefreshUI()
    {
        if (isSmugglerShop)
        {
            RefreshBuyButton();
            if (currentItem != null) inBagText.text = Inventory.GetCount(currentItem).ToString() + " in bag";
        }
        else
        {
            RefreshUseButton();
            if (currentItem is EquippableItem e && e.isEquipped)
            {
                // Finds the flock duck whose id matches the item's equippedDuckId to name the
                // wearer.
                var duck = SaveData.profile.flockDucks.Find(d => d.id == e.equippedDuckId);
                equippedByText.text = "Equipped by " + duck.name;
            }
            else
            {
                equippedByText.text = "Not equipped";
            }
        }
    }

    public void UpdateUI(InventoryItem item, Material material = null, Sprite sprite = null)
    {
        RefreshUI();
        // For the same item, only the buttons are refreshed and no animation runs.
        if (currentItem == item) return;
        targetItem = item;
        targetSprite = sprite;
        targetMaterial = material;

        // While a fade is running, the request is only recorded; the closing step of that fade
        // picks it up.
        if (animating) return;
        animating = true;

        print("Changing to " + item.name);
        Co.Animate(0.2f, f =>
        {
            itemName.alpha = 1 - f;
            currentDescriptionSection.canvasGroup.alpha = 1 - f;
            image.SetAlpha(1 - f);
            // Slides right from 0 to 60 while fading out. The fade-in below comes from -60 to 0,
            // so the motion reads as one direction.
            image.transform.SetLocalPosX(f.Lerp(0, 60));
        }, Co.Ease.In).Then(() =>
        {
            currentDescriptionSection.gameObject.Deactivate();
            // Uses targetItem, the latest request, so the layout matches the item that becomes
            // currentItem even if the target changed mid-fade.
            currentDescriptionSection = targetItem is Meal ? food : targetItem is EquippableItem ? equippable : normal;
            currentDescriptionSection.gameObject.Activate();
            // The RefreshUI at the top of this call still saw the old item. The RefreshUI below is
            // the one that matches the new item.
            currentItem = targetItem;
            itemName.text = currentItem.name;
            if (currentItem is Meal meal)
            {
                energyText.text = "+" + meal.xpGained + "xp";
                // hungerRestored is scaled by 100 and rounded, so 0.25 shows as "-25".
                hungerText.text = "-" + (meal.hungerRestored * 100).RoundToInt(); // - for visual flip
            }
            // An empty description string gets the placeholder text.
            currentDescriptionSection.description.text = currentItem.description.Any() ? currentItem.description : "No description found";
            if (currentItem is EquippableItem eItem)
            {
                equippableItemStats.Init(eItem);
            }

            image.material = targetMaterial;
            image.sprite = targetSprite;
            image.gameObject.SetActive(true);
            iconBackground.SetActive(true);
            RefreshUI();
            useButton.gameObject.SetActive(true);
        }).Animate(0.2f, f =>
        {
            itemName.alpha = f;
            currentDescriptionSection.canvasGroup.alpha = f;
            image.SetAlpha(f);
            image.transform.SetLocalPosX(f.Lerp(-60, 0));
        }, Co.Ease.Out).Then(() =>
        {
            animating = false;
            // If a newer request arrived during the fade, the whole cross-fade runs again towards
            // it.
            if (currentItem != targetItem)
            {
                UpdateUI(targetItem, targetMaterial, targetSprite);
            }
        });
    }

    public void Update()
    {
        // Equippable, special and missing items keep their plain name. Other items show " x" plus
        // the count, except in the smuggler shop, and a zero count leaves the last text in place.
        if (currentItem is EquippableItem || currentItem is SpecialItem || currentItem == null) return;
        if (Inventory.GetCount(currentItem) >= 1)
            itemName.text = currentItem.name + (isSmugglerShop ? "" : " x" + Inventory.GetCount(currentItem));
    }

    public void SwitchToCancelButton()
    {
        useButton.image.sprite = cancelButtonSprite;
        // The red text variant is used for cancel.
        SetUseButtonText(false, "<sprite=3>CANCEL");
    }

    public void SetUseButtonText(bool useBlue, string text)
    {
        if(useBlue)
        {
            useButtonBlueText.gameObject.SetActive(true);
            useButtonRedText.gameObject.SetActive(false);
            useButtonBlueText.text = text;
        }
        else
        {
            useButtonBlueText.gameObject.SetActive(false);
            useButtonRedText.gameObject.SetActive(true);
            useButtonRedText.text = text;
        }
    }

    void RefreshBuyButton()
    {
        if (currentItem == null) return;
        // Dims the price to half opacity when coins are below the price, for example 40 coins
        // against a price of 50. BuyButton makes the same check.
        useButtonBlueText.GetComponentInParent<CanvasGroup>().alpha = SaveData.profile.coins >= currentItem.price ? 1 : .5f;
        useButtonBlueText.text = "<size=75><sprite=8></size> " + currentItem.price;       
    }

    public void RefreshUseButton()
    {
        useButton.image.sprite = useButtonSprite;
        // Checked first, so a pending use interaction shows CONFIRM for any equippable, whether or
        // not it is equipped.
        if (currentItem is EquippableItem && InventoryUIManager.instance.waitingOnUseInteraction)
        {
            useButton.interactable = true;
            useButton.GetComponent<CanvasGroup>().alpha = 1;
            SetUseButtonText(true, "<sprite=5>CONFIRM");
        }
        else if (currentItem is EquippableItem eItem)
        {
            useButton.interactable = true;
            useButton.GetComponent<CanvasGroup>().alpha = 1;
            // Unequipped items show blue EQUIP. Equipped items show red UNEQUIP with the cancel
            // sprite.
            SetUseButtonText(!eItem.isEquipped, eItem.isEquipped ? "<sprite=4>UNEQUIP" : "<sprite=2>EQUIP");
            if (eItem.isEquipped) useButton.image.sprite = cancelButtonSprite;
        }
        else if (currentItem is Meal food)
        {
            useButton.interactable = true;
            useButton.GetComponent<CanvasGroup>().alpha = 1;
            SetUseButtonText(true,"<sprite=2>EAT");
        }
        else if (currentItem is SpecialItem sItem && sItem.id == 15)
        {
            // Digging.
            useButton.interactable = TreasureHunt.CanDig();
            // The same CanDig result sets the button's interactable state, its label and its
            // opacity.
            SetUseButtonText(true, TreasureHunt.CanDig() ? "DIG" : "N/A");
            useButton.GetComponent<CanvasGroup>().alpha = TreasureHunt.CanDig() ? 1 : 0.25f;
        }
        else if(currentItem is SpecialItem spItem && new[] {14, 16, 17}.Contains(spItem.id))
        {
            useButton.interactable = true;
            SetUseButtonText(true, "OPEN");
            useButton.GetComponent<CanvasGroup>().alpha = 1;
        }
        else
        {
            // Every other item gets a disabled, quarter-opacity N/A button.
            SetUseButtonText(true, "N/A");
            useButton.GetComponent<CanvasGroup>().alpha = .25f;
            useButton.interactable = false;
        }
    }

    public void EmptyUI()
    {
        itemName.text = "No Items";
        currentDescriptionSection.description.text = "";
        image.gameObject.SetActive(false);
        iconBackground.SetActive(false);
        equippedByText.text = "";
        currentItem = null;
        useButton.gameObject.SetActive(false);
        
        // Clears the panel and also hides the extra objects listed in otherObjectsToHide.
        otherObjectsToHide.ForEach(x => x.SetActive(false));

    }

    public void BuyButton()
    {
        // Does nothing when the player cannot afford the item.
        if (SaveData.profile.coins < currentItem.price) return;
        if (currentItem is StackableItem sItem)
        {
            Debug.Log($"Adding {sItem.stackCount} {sItem.GetName()}...");
            // Stackable items are added with a quantity argument of 1.
            Inventory.AddItem(sItem, 1);
        }
        else
        {
            Inventory.AddItem(currentItem, -1);
        }
        // Coins are deducted after the item is added. RefreshUI then updates the price dimming and
        // the in-bag count.
        SaveData.profile.coins -= currentItem.price;
        SFX.PlayClip(sellSound, false);
        RefreshUI();
    }
}
