/*
 * Runs a food shop with a fixed stock of five meals: the player picks a meal icon, chooses a
 * quantity capped by their coins, buys it, and then must hand out every bought unit, either by
 * feeding it to a flock duck through the duck chooser or by putting it in the bag. Every UI widget
 * exists twice, once for a big and once for a small layout, and private properties pick the active
 * copy from isSmallScreen. PopulateShop must run first, because it gathers the icons, wires the
 * buttons and builds the controller navigation that the other methods rely on. selectedItem,
 * selectedQuantity, hasPurchasedItem, isFeeding and the inherited busy flag are shared by the
 * selection, purchase and feeding code. Purchase starts a coroutine chain that holds the shop
 * locked until the remaining quantity reaches zero, then restores the controls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

namespace Shops
{
    public class FoodShopManager : ShopManager<Meal>
    {
        /// <summary>
        /// Widgets of the big-layout details window and its duck panel; the Small fields below
        /// mirror these one for one.
        /// </summary>
        public GameObject itemDetailsWindowBig;
        public Image itemDetailsBlurBackgroundBig;
        public Image itemDetailsItemIconBig;
        public TextMeshProUGUI itemDetailsTitleBig;
        public TextMeshProUGUI itemDetailsDescriptionBig;
        public TextMeshProUGUI itemDetailsCostPerItemBig;
        public TextMeshProUGUI itemDetailsQuantityTextBig;
        public Button itemDetailsIncrementButtonBig;
        public Button itemDetailsDecrementButtonBig;
        public Button itemDetailsBuyButtonBig;
        public DuckChooser duckChooserBig;
        public GameObject duckPanelWhiteBackgroundBig;
        public TextMeshProUGUI duckFeedingTitleBig;
        public TextMeshProUGUI duckFeedingDescriptionBig;
        public Button addToBagButtonBig;

        public GameObject itemDetailsWindowSmall;
        public Image itemDetailsBlurBackgroundSmall;
        public Image itemDetailsItemIconSmall;
        public TextMeshProUGUI itemDetailsTitleSmall;
        public TextMeshProUGUI itemDetailsDescriptionSmall;
        public TextMeshProUGUI itemDetailsCostPerItemSmall;
        public TextMeshProUGUI itemDetailsQuantityTextSmall;
        public Button itemDetailsIncrementButtonSmall;
        public Button itemDetailsDecrementButtonSmall;
        public Button itemDetailsBuyButtonSmall;
        public DuckChooser duckChooserSmall;
        public GameObject duckPanelWhiteBackgroundSmall;
        public TextMeshProUGUI duckFeedingTitleSmall;
        public TextMeshProUGUI duckFeedingDescriptionSmall;
        public Button addToBagButtonSmall;

        /// <summary>
        /// Each property returns the Small or Big counterpart according to isSmallScreen, read on
        /// every access, so the rest of the class names one widget whatever the layout.
        /// </summary>
        GameObject itemDetailsWindow => isSmallScreen ? itemDetailsWindowSmall : itemDetailsWindowBig;
        Image itemDetailsBlurBackground => isSmallScreen ? itemDetailsBlurBackgroundSmall : itemDetailsBlurBackgroundBig;
        Image itemDetailsItemIcon => isSmallScreen ? itemDetailsItemIconSmall : itemDetailsItemIconBig;
        TextMeshProUGUI itemDetailsTitle => isSmallScreen ? itemDetailsTitleSmall : itemDetailsTitleBig;
        TextMeshProUGUI itemDetailsDescription => isSmallScreen ? itemDetailsDescriptionSmall : itemDetailsDescriptionBig;
        TextMeshProUGUI itemDetailsCostPerItem => isSmallScreen ? itemDetailsCostPerItemSmall : itemDetailsCostPerItemBig;
        TextMeshProUGUI itemDetailsQuantityText => isSmallScreen ? itemDetailsQuantityTextSmall : itemDetailsQuantityTextBig;
        Button itemDetailsIncrementButton => isSmallScreen ? itemDetailsIncrementButtonSmall : itemDetailsIncrementButtonBig;
        Button itemDetailsDecrementButton => isSmallScreen ? itemDetailsDecrementButtonSmall : itemDetailsDecrementButtonBig;
        Button itemDetailsBuyButton => isSmallScreen ? itemDetailsBuyButtonSmall : itemDetailsBuyButtonBig;

        DuckChooser duckChooser => isSmallScreen ? duckChooserSmall : duckChooserBig;
        GameObject duckPanelWhiteBackground => isSmallScreen ? duckPanelWhiteBackgroundSmall : duckPanelWhiteBackgroundBig;
        TextMeshProUGUI duckFeedingTitle => isSmallScreen ? duckFeedingTitleSmall : duckFeedingTitleBig;
        TextMeshProUGUI duckFeedingDescription => isSmallScreen ? duckFeedingDescriptionSmall : duckFeedingDescriptionBig;
        Button addToBagButton => isSmallScreen ? addToBagButtonSmall : addToBagButtonBig;

        /// <summary>
        /// Icons found under this object when the shop is populated; list position N shows
        /// tierOneItems[N], and positions 0 to 4 are the cells of the hand-wired navigation grid.
        /// </summary>
        List<EquippableShopItemIcon> itemIconImages;
        /// <summary>
        /// Meal shown in the details window; set to the first meal on populate and replaced only
        /// after SelectItem's 0.3 s delay.
        /// </summary>
        ShopData<Meal>.ShopDataItem<Meal> selectedItem;

        /// <summary>
        /// Units chosen before buying; after a purchase it counts the units still to be fed or
        /// bagged, and the purchase chain waits for it to reach 0.
        /// </summary>
        int selectedQuantity;
        /// <summary>
        /// Gate for feeding and bagging, true from a successful Purchase until the purchase chain
        /// has seen the quantity run out.
        /// </summary>
        bool hasPurchasedItem;
        /// <summary>
        /// True while a duck's chomp is playing; blocks a second feed and holds the purchase chain
        /// open.
        /// </summary>
        bool isFeeding;

        /// <summary>
        /// Builds a new fixed list each call, filling tier one only.
        /// </summary>
        protected override ShopData<Meal> GetShopData()
        {
            return new ShopData<Meal>()
            {
                tierOneItems = new List<ShopData<Meal>.ShopDataItem<Meal>>() {
                    ShopData<Meal>.ShopDataItem<Meal>.FromItem(new Meal(34)),
                    ShopData<Meal>.ShopDataItem<Meal>.FromItem(new Meal(20)),
                    ShopData<Meal>.ShopDataItem<Meal>.FromItem(new Meal(21)),
                    ShopData<Meal>.ShopDataItem<Meal>.FromItem(new Meal(25)),
                    ShopData<Meal>.ShopDataItem<Meal>.FromItem(new Meal(27)),
                }
            };
        }

        /// <summary>
        /// Nothing is stored, so the stock comes from GetShopData every time.
        /// </summary>
        protected override void SetShopData(ShopData<Meal> newShopData)
        {
            return;
        }

        /// <summary>
        /// Every step after the base call reads shopData and the layout flag, so the base call has
        /// to come first.
        /// </summary>
        protected override void PopulateShop()
        {
            base.PopulateShop();

            if (isSmallScreen)
            {
                // Hides the window of the layout not in use.
                itemDetailsWindowBig.SetActive(false);

                // Make the panel occupy the full screen
                controlsCanvasGroup.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 510);
            }
            else
            {
                itemDetailsWindowSmall.SetActive(false);
            }

            counter.transform.SetScaleXYZ(1f);

            // Navigation code indexes this list from 0 to 4, and each icon indexes tierOneItems by
            // its position, so the meals must be at least as many as the icons.
            itemIconImages = GetComponentsInChildren<EquippableShopItemIcon>().ToList();
            tiersByIndex = new List<ShopData<Meal>.ShopDataItem<Meal>>[] { shopData.tierOneItems, shopData.tierTwoItems, shopData.tierThreeItems, shopData.tierFourItems };
            // Gives the quantity buttons a meal to price even before any icon is clicked.
            selectedItem = shopData.tierOneItems[0];

            // Stays hidden until an icon is selected.
            itemDetailsWindow.SetActive(false);

            itemDetailsIncrementButton.onClick.AddListener(IncrementItemQuantity);
            itemDetailsDecrementButton.onClick.AddListener(DecrementItemQuantity);
            itemDetailsBuyButton.onClick.AddListener(Purchase);

            itemIconImages.ForEach(icon =>
            {
                // Position in the list picks the meal, for example the third icon (index 2) gets
                // tierOneItems[2].
                var index = itemIconImages.IndexOf(icon);

                icon.SetItem(shopData.tierOneItems[index].item);
                shopData.tierOneItems[index].item.GetIcon(icon.SetIconSprite);
                // Each lambda captures its own index, so each icon selects its own meal.
                icon.onClick = () => { SelectItem(shopData.tierOneItems[index]); };
            });

            // Passes FeedMealToDuck as the callback for a chosen duck.
            duckChooser.InitCooking(SaveData.profile.flockDucks.ToArray(), FeedMealToDuck, true);
            duckChooser.closeButton.gameObject.SetActive(false);
            duckChooser.sortingDropdown.gameObject.SetActive(false);

            addToBagButton.onClick.AddListener(AddMealToBag);
            // Enabled only after a purchase, so nothing can be bagged before paying.
            addToBagButton.interactable = false;

            // Runs after InitCooking because it links buttons to the duck previews the chooser
            // created.
            InitialiseNavigationTargets();

            exitButton.enabled = true;
            hasPurchasedItem = false;

            // Wait for canvas groups to finish fading in before selecting first item in shop
            Co.Wait(0.5f).Then(() => itemIconImages[0].selectable.Select());
        }

        /// <summary>
        /// Copies the selected meal's icon, name, description and unit price into the window; the
        /// quantity and total go back to 0 to match the reset quantity. The icon arrives through a
        /// callback, so it may appear after the texts.
        /// </summary>
        void PopulateItemDetailsWindow()
        {
            selectedItem.item.GetIcon(sprite => itemDetailsItemIcon.sprite = sprite);
            itemDetailsTitle.text = selectedItem.item.GetName();
            itemDetailsDescription.text = selectedItem.item.description;
            itemDetailsCostPerItem.text = $"{selectedItem.item.GetPrice()}<sprite=8>";
            itemDetailsQuantityText.text = "0";
            itemDetailsBuyButton.GetComponentInChildren<TextMeshProUGUI>().text = "0<sprite=8>";
        }

        /// <summary>
        /// Ignored while busy. Shrinks an open window over 0.3 s and clears the blur, then swaps
        /// the item, grows the window back over 0.3 s, and at the end refreshes navigation and
        /// clears busy.
        /// </summary>
        protected override void SelectItem(ShopData<Meal>.ShopDataItem<Meal> item)
        {
            if (busy) return;

            base.SelectItem(item);

            // Scale original highlight window down
            if (itemDetailsWindow.activeSelf)
                Co.Animate(0.3f, f => itemDetailsWindow.transform.SetScaleXYZ(1f - f), Co.Ease.In);

            // Fade out blur background
            itemDetailsBlurBackground.color = itemDetailsBlurBackground.color.WithAlpha(0f);

            // Populate new highlight window
            selectedQuantity = 0;
            // The item is swapped only once the old window has shrunk, so the old contents are
            // never seen growing back.
            Co.Wait(0.3f)
            .Then(() =>
            {
                selectedItem = item;
                itemDetailsWindow.transform.SetScaleXYZ(0f);
                // Shown first, so the texts inside the window are found while it is filled.
                itemDetailsWindow.SetActive(true);
                PopulateItemDetailsWindow();

            })
            .Animate(0.3f, f => itemDetailsWindow.transform.SetScaleXYZ(f), Co.Ease.In)
            .Then(() =>
            {
                // Runs after the window is visible, because UpdateNavigationTargets checks
                // activeSelf to decide whether icons link into the window.
                UpdateNavigationTargets();
                busy = false;
            });
        }

        /// <summary>
        /// Fixed level; this shop does not read building data.
        /// </summary>
        protected override int GetBuildingUpgradeLevel()
        {
            return 1;
        }

        protected override List<Meal> GenerateShopItemsFromIds(List<int> ids)
        {
            return ids.Select(id => new Meal(id)).ToList();
        }

        /// <summary>
        /// The cap is how many units the coins cover: with 25 coins and a price of 10, floor(2.5) =
        /// 2, so a third click is ignored.
        /// </summary>
        void IncrementItemQuantity()
        {
            if (selectedQuantity >= Mathf.Floor((float)SaveData.profile.coins / (float)selectedItem.item.GetPrice()))
                return;

            selectedQuantity++;
            // Texts update only while the window is shown.
            if (itemDetailsWindow.activeSelf)
            {
                itemDetailsQuantityText.text = selectedQuantity.ToString();
                itemDetailsBuyButton.GetComponentInChildren<TextMeshProUGUI>().text = $"{selectedQuantity * selectedItem.item.GetPrice()}<sprite=8>";
            }
        }

        /// <summary>
        /// Stops at 0. Besides the button, feeding and bagging call this to count down the units
        /// still to hand out.
        /// </summary>
        void DecrementItemQuantity()
        {
            if (selectedQuantity == 0)
                return;

            selectedQuantity--;
            if (itemDetailsWindow.activeSelf)
            {
                itemDetailsQuantityText.text = selectedQuantity.ToString();
                itemDetailsBuyButton.GetComponentInChildren<TextMeshProUGUI>().text = $"{selectedQuantity * selectedItem.item.GetPrice()}<sprite=8>";
            }
        }

        /// <summary>
        /// Ignored while busy or with nothing chosen; for example 3 units at 10 coins take 30
        /// coins.
        /// </summary>
        protected override void Purchase()
        {
            if (busy || selectedQuantity == 0)
                return;

            SaveData.AddCoins(-selectedQuantity * selectedItem.item.GetPrice());
            coinCount.text = $"<sprite=8>{SaveData.profile.coins}";

            hasPurchasedItem = true;

            // Toggle buttons
            itemDetailsBuyButton.interactable = false;
            // Locks quantity, buying and exit while the bought units are handed out; only the bag
            // button and the ducks stay usable.
            itemDetailsIncrementButton.interactable = false;
            itemDetailsDecrementButton.interactable = false;
            exitButton.interactable = false;
            addToBagButton.interactable = true;

            // Open duck chooser
            duckChooser.UpdateDuckPreviews(selectedItem.item);

            // Automatically force controller input into duck menu
            var firstDuckChooserButton = duckChooser.content.GetComponentsInChildren<DuckPreviewCooking>()[0].GetComponent<ButtonMivoza>();
            // Moves controller focus into the duck list and links it with the bag button in both
            // directions.
            firstDuckChooserButton.Select();
            addToBagButton.SetSelectOnDown(firstDuckChooserButton);
            firstDuckChooserButton.SetSelectOnUp(addToBagButton);

            // Blocks SelectItem and another Purchase until the chain below ends; the chain waits
            // until every unit is fed or bagged and no chomp is running, then closes the window,
            // waits for the purchase dialogue to start and finish plus 2.5 s, and restores the
            // controls.
            busy = true;

            // Fade in blur background
            Co.Animate(0.3f, f => itemDetailsBlurBackground.color = itemDetailsBlurBackground.color.WithAlpha(f), Co.Ease.In)
            // Wait until feeding is done or player cancels
            .WaitUntil(() => selectedQuantity == 0 && isFeeding == false)
            // Reset purchase flag
            .Then(() => hasPurchasedItem = false)
            // Fade out blur background
            .Animate(0.3f, f => itemDetailsBlurBackground.color = itemDetailsBlurBackground.color.WithAlpha(1f - f), Co.Ease.Out)
            // Hide item details window, clear duck previews
            .Wait(0.2f)
            .Then(() =>
            {
                // Clears the duck previews by passing no meal.
                this.duckChooser.UpdateDuckPreviews((Meal)null);
                itemDetailsWindow.SetActive(false);

                ShowDialogue(shopDialogues.purchase, ShopManager<Meal>.ShopVoiceClipType.Purchase);
            })
            .WaitUntil(() => talking).WaitUntil(() => !talking)
            .Wait(2.5f)
            .Then(() =>
            {
                // Undoes the locks set before the chain and returns focus to the first icon.
                ShowDialogue(shopDialogues.keepLooking, ShopManager<Meal>.ShopVoiceClipType.KeepLooking);
                exitButton.interactable = true;
                itemDetailsBuyButton.interactable = true;
                itemDetailsIncrementButton.interactable = true;
                itemDetailsDecrementButton.interactable = true;

                busy = false;
                addToBagButton.interactable = false;

                UpdateNavigationTargets();
                itemIconImages.Select(image => image.selectable).ToArray()[0].Select();
            });
        }

        /// <summary>
        /// Called by the duck chooser with the chosen duck; ignored unless a bought unit is pending
        /// and no chomp is running. The quantity drops before the animation; Chomp's first callback
        /// applies the meal's effects, and its second refreshes the previews and clears isFeeding.
        /// </summary>
        void FeedMealToDuck(Duck duck)
        {
            if (selectedItem == null || !hasPurchasedItem || isFeeding)
                return;

            DecrementItemQuantity();

            isFeeding = true;

            var previewCooking = ((DuckPreviewCooking)duckChooser.GetDuckPreview(duck));
            previewCooking.Chomp(() => {

                // Gains are capped at what is left to the limits: with GetXp(100) = 1000, energy
                // xp 950 and xpGained 100, only 50 is added; with hunger 0.8 and hungerRestored
                // 0.5, only 0.2 is added.
                var totalAddedEnergyXp = Mathf.Min(duck.stats.GetXp(100) - duck.stats.energy.xp, selectedItem.item.xpGained);
                var totalAddedHunger = Mathf.Min(1 - duck.attributes.hunger, selectedItem.item.hungerRestored);

                duck.attributes.AddSleepiness(totalAddedHunger);
                duck.attributes.AddHunger(totalAddedHunger);
                duck.stats.energy.xp += totalAddedEnergyXp;

                // Ultra seeds also add the full xpGained to each of six skills, with no cap.
                if (selectedItem.item.isUltraSeed)
                {
                    var xp = selectedItem.item.xpGained;
                    duck.stats.running.xp += xp;
                    duck.stats.swimming.xp += xp;
                    duck.stats.flying.xp += xp;
                    duck.stats.climbing.xp += xp;
                    duck.stats.jumping.xp += xp;
                    duck.stats.balancing.xp += xp;
                }
            }, () => {
                this.duckChooser.UpdateDuckPreviews(selectedItem.item);
                isFeeding = false;
            });
        }

        /// <summary>
        /// Puts one unit of the meal in the inventory and counts it off like a feed.
        /// </summary>
        void AddMealToBag()
        {
            if (selectedItem == null || !hasPurchasedItem)
                return;

            Inventory.AddItem(new Meal(selectedItem.item.id, 1), -1);

            DecrementItemQuantity();
        }

        /// <summary>
        /// Locks input and sets busy so nothing else can start during the scene change.
        /// </summary>
        protected override void ExitShop()
        {
            controlsCanvasGroup.interactable = false;
            busy = true;
            Transition.ToScene("The Flock");
        }

        /// <summary>
        /// Sets explicit links for the five icons as a grid: 0 on top, 1 and 2 below it, 3 and 4
        /// below those, and exit under 3 and 4. For example, down from 1 goes to 3, and right from
        /// 3 goes to 4.
        /// </summary>
        void InitialiseNavigationTargets()
        {
            // Set itemSlot control targets
            var itemSlotButtons = itemIconImages.Select(image => image.selectable).ToArray();

            var icon0Nav = new Navigation();
            icon0Nav.mode = Navigation.Mode.Explicit;
            icon0Nav.selectOnDown = itemSlotButtons[1];

            var icon1Nav = new Navigation();
            icon1Nav.mode = Navigation.Mode.Explicit;
            icon1Nav.selectOnDown = itemSlotButtons[3];
            icon1Nav.selectOnUp = itemSlotButtons[0];
            icon1Nav.selectOnRight = itemSlotButtons[2];

            var icon2Nav = new Navigation();
            icon2Nav.mode = Navigation.Mode.Explicit;
            icon2Nav.selectOnDown = itemSlotButtons[4];
            icon2Nav.selectOnUp = itemSlotButtons[0];
            icon2Nav.selectOnLeft = itemSlotButtons[1];

            var icon3Nav = new Navigation();
            icon3Nav.mode = Navigation.Mode.Explicit;
            icon3Nav.selectOnUp = itemSlotButtons[1];
            icon3Nav.selectOnDown = exitButton;
            icon3Nav.selectOnRight = itemSlotButtons[4];

            var icon4Nav = new Navigation();
            icon4Nav.mode = Navigation.Mode.Explicit;
            icon4Nav.selectOnDown = exitButton;
            icon4Nav.selectOnUp = itemSlotButtons[2];
            icon4Nav.selectOnLeft = itemSlotButtons[3];

            itemSlotButtons[0].navigation = icon0Nav;
            itemSlotButtons[1].navigation = icon1Nav;
            itemSlotButtons[2].navigation = icon2Nav;
            itemSlotButtons[3].navigation = icon3Nav;
            itemSlotButtons[4].navigation = icon4Nav;
            exitButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = itemSlotButtons[4]
            };

            // Left from the decrement and buy buttons goes to the first duck preview, and right
            // from increment jumps back to icon 3.
            itemDetailsDecrementButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnDown = itemDetailsBuyButton,
                selectOnLeft = duckChooser.GetComponentInChildren<DuckPreview>().GetComponent<Button>(),
                selectOnRight = itemDetailsIncrementButton
            };
            itemDetailsIncrementButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = itemDetailsDecrementButton,
                selectOnRight = itemSlotButtons[3],
                selectOnDown = itemDetailsBuyButton
            };
            itemDetailsBuyButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = itemDetailsIncrementButton,
                selectOnLeft = duckChooser.GetComponentInChildren<DuckPreview>().GetComponent<Button>(),
                selectOnRight = exitButton
            };

            // Right from any duck preview returns to the buy button.
            duckChooser.GetComponentsInChildren<DuckPreview>().ForEach(preview => preview.GetComponent<ButtonMivoza>().SetSelectOnRight(itemDetailsBuyButton));

            addToBagButton.SetSelectOnDown(duckChooser.GetComponentsInChildren<DuckPreview>()[0].GetComponent<ButtonMivoza>());
            addToBagButton.SetSelectOnRight(itemDetailsDecrementButton);
        }

        /// <summary>
        /// Rebuilds the links of icons 0, 1 and 3 and the exit button, adding left links into the
        /// details window only while it is shown and setting them to null otherwise; icons 2 and 4
        /// keep the links from initialisation.
        /// </summary>
        void UpdateNavigationTargets()
        {
            var itemSlotButtons = itemIconImages.Select(image => image.selectable).ToArray();
            var highlightWindowActive = itemDetailsWindow.activeSelf;

            var icon0Nav = new Navigation();
            icon0Nav.mode = Navigation.Mode.Explicit;
            icon0Nav.selectOnDown = itemSlotButtons[1];
            icon0Nav.selectOnLeft = highlightWindowActive ? itemDetailsIncrementButton : null;

            var icon1Nav = new Navigation();
            icon1Nav.mode = Navigation.Mode.Explicit;
            icon1Nav.selectOnDown = itemSlotButtons[3];
            icon1Nav.selectOnUp = itemSlotButtons[0];
            icon1Nav.selectOnRight = itemSlotButtons[2];
            icon1Nav.selectOnLeft = highlightWindowActive ? itemDetailsIncrementButton : null;

            var icon3Nav = new Navigation();
            icon3Nav.mode = Navigation.Mode.Explicit;
            icon3Nav.selectOnUp = itemSlotButtons[1];
            icon3Nav.selectOnDown = exitButton;
            icon3Nav.selectOnRight = itemSlotButtons[4];
            icon3Nav.selectOnLeft = highlightWindowActive ? itemDetailsIncrementButton : null;

            itemSlotButtons[0].navigation = icon0Nav;
            itemSlotButtons[1].navigation = icon1Nav;
            itemSlotButtons[3].navigation = icon3Nav;
            exitButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = itemSlotButtons[4],
                selectOnLeft = highlightWindowActive ? itemDetailsBuyButton : null,
            };
        }
    }
}
