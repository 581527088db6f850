/*
 * Drives the build and upgrade popup. On opening it filters the flock object definitions by the
 * chosen category and creates one list row for each visible definition. The first row, or the row
 * that had focus before, is shown in a large detail panel with its price. Every frame
 * CalculateUpgradeItemState re-evaluates each row, rows that turned Hidden are removed, and
 * gamepad navigation, prices and the build button are refreshed. The build button spends inventory
 * and then places a new object, upgrades a spawned one, raises an abstract upgrade or opens a duck
 * picker for houses. Static focus fields outlive the popup, so reopening within 60 seconds
 * restores the last category and row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Sirenix.Utilities;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Mivoza;
using Button = UnityEngine.UI.Button;
using Object = UnityEngine.Object;
using Selectable = UnityEngine.UI.Selectable;

public class UpgradeManager : MonoBehaviour
{
    /// <summary>
    /// The serialized value stored under the old field name still loads into this field. Its click
    /// listener is replaced on each row selection in ScrollRectItemClicked.
    /// </summary>
    [FormerlySerializedAs("upgradeButton")] public ButtonMivoza upgradeBuildButton;
    public ButtonMivoza exitButton;
    public GameObject upgradeItemPrefab;
    public GameObject verticalScrollBar;
    public ButtonMivoza firstButton;

    /// <summary>
    /// Found in Awake. SnapTo, the fade images and CategoryButtonPressed all depend on it.
    /// </summary>
    internal ScrollRect scrollRect;
    private GameObject contents;
    /// <summary>
    /// Rows currently in the list. ReOrderUI re-sorts it, and the index order matches the sibling
    /// order in the layout, so selectedItem and the row offsets refer to it.
    /// </summary>
    private List<UpgradeUIItem> contentItems;
    /// <summary>
    /// Active category tab. Row navigation and the tutorial checks compare against it.
    /// </summary>
    public UpgradeUICategory currentState;
    internal UpgradeLargeDisplay upgradeLargeDisplay;
    private UpgradeSelection[] upgradeMenus;

    /// <summary>
    /// Index into contentItems of the selected row. ScrollRectItemClicked sets it with FindIndex,
    /// and UpdateItemList uses it for the highlight and the row offsets.
    /// </summary>
    internal int selectedItem;

    #region STATICS

    /// <summary>
    /// Set at the end of Awake, so it refers to the most recently awakened manager.
    /// </summary>
    public static UpgradeManager instance;

    #endregion

    private GameObject internalSelectedObject;

    public Image fadeBottom;
    public Image fadeTop;
    public GameObject noUpgradesBox;
    public TextMeshProUGUI noUpgradesText;
    public TMP_SpriteAsset upgrade;
    public TMP_SpriteAsset build;
    /// <summary>
    /// Static, so it survives closing the popup: the category to restore when the popup reopens.
    /// </summary>
    private static UpgradeUICategory oldUiCategory;
    /// <summary>
    /// Id of the definition last clicked, used by GetMenuPosition to find the row to refocus.
    /// </summary>
    private static int oldMenuID;
    /// <summary>
    /// Seconds timestamp that Update refreshes every frame while the popup is open, so it ends up
    /// holding roughly when the popup was last visible.
    /// </summary>
    private static float time;
    /// <summary>
    /// Decided in Start from the 60 second window. GetMenuPosition clears it after the first list
    /// build, so later tab switches start at the top row.
    /// </summary>
    private static bool useOldPosition;

    /// <summary>
    /// Read on every state check, so it reflects the construction manager's current well level
    /// rather than a cached value.
    /// </summary>
    private static int wellLevel => TheFlockManager.instance.constructionManager.GetWellLevel();

    /// <summary>
    /// Makes sure the exit button has an event before a listener is added, collects the category
    /// tabs, the detail panel and the scroll view, and publishes the instance. This runs before
    /// Start, which needs these references.
    /// </summary>
    private void Awake()
    {
        // IsUnityNull treats a destroyed Unity object as null as well as a real null, so a missing
        // event gets a fresh one instead of throwing on AddListener.
        if (exitButton.onClick.IsUnityNull())
        {
            exitButton.onClick = new Button.ButtonClickedEvent();
        }

        exitButton.onClick.AddListener(() => { TheFlockManager.instance.ClosePopUp(); });

        upgradeMenus = GetComponentsInChildren<UpgradeSelection>();
        upgradeLargeDisplay = GetComponentInChildren<UpgradeLargeDisplay>();
        scrollRect = GetComponentInChildren<ScrollRect>();

        contents = scrollRect.content.gameObject;


        contentItems = new List<UpgradeUIItem>();

        // Gives the UI an initial selection; Start then selects the tab of the category it
        // restores.
        firstButton.Select();

        instance = this;
    }


    /// <summary>
    /// Per-row state. CalculateUpgradeItemState produces it, ReOrderUI ranks by it and
    /// RefreshUpgradeButton styles the build button from it. Locked is an alias with the same value
    /// as UpgradeLocked.
    /// </summary>
    public enum UpgradeItemState
    {
        AvailableToBuy,
        UpgradeAvailable,
        NotEnoughMaterials,
        UpgradeLocked,
        Hidden,
        Locked = UpgradeLocked
    }

    /// <summary>
    /// Menu categories. CreateUpgradeItem maps each value to an UpgradeItem subclass. Decorations
    /// is an alias that equals Decoration.
    /// </summary>
    public enum UpgradeUICategory
    {
        ShopsTrainingCenter,
        Housing,
        Farming,
        Resources,
        Decoration,
        Tools,
        Misc,
        Diamond,
        Paths,
        Decorations = Decoration
    }

    /// <summary>
    /// Records which category and definition id to refocus, plus the current time, so a popup
    /// opened within 60 seconds starts there.
    /// </summary>
    public static void SetFocus(UpgradeUICategory upgradeUICategory, int id)
    {
        time = Epoch.secondsSince2020;
        oldUiCategory = upgradeUICategory;
        oldMenuID = id;
    }

    private bool movedLeft = false;
    private bool movedRight = false;

    /// <summary>
    /// Chooses the category to open on and builds its rows. The tutorial check takes priority over
    /// restoring, so the tutorial starts on ShopsTrainingCenter. Example: time stored at 1000 and
    /// popup opened at 1050 gives 50, which is within 60, so the old category is restored.
    /// </summary>
    private void Start()
    {
        useOldPosition = Epoch.secondsSince2020 - time <= 60 && !Tutorial.showTutorial;

        currentState = useOldPosition ? oldUiCategory : UpgradeUICategory.ShopsTrainingCenter;

        // First throws if no tab matches the category, so every category that can be restored
        // needs a tab among the children.
        upgradeMenus.First(x => x.uiCategory == currentState).buttonMivoza.SelectWithoutSound();
        // Tab alerts are computed one frame later instead of now.
        Co.WaitOneFrame().Then(UpdateCategoryButtonAlerts);

        // The price list is cleared before CreateGridItems selects a row, so prices from a
        // previous selection do not carry over.
        upgradeLargeDisplay.priceBuilder.ResetPriceList();

        CreateGridItems(currentState, TheFlockManager.instance.allFlockObjectsScriptables.flockObjectScriptables);

        // During the tutorial the exit button cannot be used, and moving down from it goes to the
        // last tab, so focus stays inside the tabs.
        if (Tutorial.showTutorial)
        {
            exitButton.interactable = false;
            exitButton.SetSelectOnDown(upgradeMenus.Last().GetComponent<ButtonMivoza>());
        }
    }
    
    /// <summary>
    /// Row shown in the detail panel. UpdateLargeDisplay sets it, and Update refreshes its prices
    /// and button every frame.
    /// </summary>
    private UpgradeUIItem selectedUpgradeUIItem;
    /// <summary>
    /// Per-frame loop: keeps the restore timestamp current, scales the panel for the aspect ratio,
    /// re-evaluates rows and tabs, refreshes the selected row's prices and button, handles cancel
    /// and bumper tab switching, and updates the scroll fades.
    /// </summary>
    private void Update()
    {
        time = Epoch.secondsSince2020;
        transform.SetScaleXYZ(Aspect.LerpLandscapeTablet(0.75f, 1));

        UpdateItemList();
        UpdateCategoryButtons();


        // The panel is skipped while it is itself updating, so per-frame price writes do not
        // interfere with UpdateUI.
        if (!upgradeLargeDisplay.updating && selectedUpgradeUIItem)
        {
            RefreshLargeDisplayPriceList(selectedUpgradeUIItem);
            RefreshUpgradeButton(selectedUpgradeUIItem,
                selectedUpgradeUIItem.flockObject ? selectedUpgradeUIItem.flockObject.GetLevel(true) : 0);
        }

        // Cancel does nothing during the tutorial, which matches the disabled exit button.
        if (GameInputManager.GetKeyDown(GameInputManager.Control.Cancel) && !Tutorial.showTutorial)
        {
            TheFlockManager.instance.ClosePopUp();
        }

        // ZoomIn and ZoomOut move to the neighbouring tab along the tab button's own navigation
        // links. Selecting that tab is expected to trigger CategoryButtonPressed through the
        // button.
        if (!movedRight && GameInputManager.GetKeyDown(GameInputManager.Control.ZoomIn))
        {
            movedRight = true;

            var currentButtonMivoza = upgradeMenus.ToList()
                .Find(x => x.uiCategory == currentState).GetComponent<ButtonMivoza>();

            if (currentButtonMivoza)
            {
                if (currentButtonMivoza.navigation.selectOnRight)
                {
                    currentButtonMivoza.navigation.selectOnRight.Select();
                }
            }
        }

        if (!movedLeft && GameInputManager.GetKeyDown(GameInputManager.Control.ZoomOut))
        {
            var currentButtonMivoza = upgradeMenus.ToList().Find(x => x.uiCategory == currentState).GetComponent<ButtonMivoza>();

            if (currentButtonMivoza)
            {
                if (currentButtonMivoza.navigation.selectOnLeft)
                {
                    currentButtonMivoza.navigation.selectOnLeft.Select();
                }
            }
        }

        // The guards take this frame's key-down result, so a key reported down on two consecutive
        // frames moves the tab only once.
        movedLeft = GameInputManager.GetKeyDown(GameInputManager.Control.ZoomOut);
        movedRight = GameInputManager.GetKeyDown(GameInputManager.Control.ZoomIn);

        // Each fade follows how close the scroll is to its end. Example: at normalized position
        // 0.05 the bottom fade gets (0.05 - 0) / (0.1 - 0) = 0.5, and at 0.9 the top fade gets 1.
        fadeBottom.SetAlpha(scrollRect.verticalNormalizedPosition.InverseLerp(0, 0.1f));
        fadeTop.SetAlpha(scrollRect.verticalNormalizedPosition.InverseLerp(1, 0.9f));

        // With fewer than five rows the list does not scroll (SnapTo also bails out), so both
        // fades are hidden.
        if (contentItems.Count < 5)
        {
            fadeTop.SetAlpha(0);
            fadeBottom.SetAlpha(0);
        }
    }

    /// <summary>
    /// True when a row should not raise a tab alert: a multi-buy definition that already has a
    /// spawned object, or any definition in Paths, Decoration, Housing or Diamond. The single &amp;
    /// evaluates both operands, which are plain bools.
    /// </summary>
    public static bool HideAlert(FlockObjectScriptable flockObjectScriptable, bool foundFlockObject)
    {
        return flockObjectScriptable.canPurchaseMany & foundFlockObject
               || flockObjectScriptable.menuCategory
                   is UpgradeManager.UpgradeUICategory.Paths
                   or UpgradeManager.UpgradeUICategory.Decoration
                   or UpgradeManager.UpgradeUICategory.Housing
                   or UpgradeManager.UpgradeUICategory.Diamond;
    }

    /// <summary>
    /// Marks the active tab as pressed and links navigation between tabs and the top row. During
    /// the tutorial, if the active tab is not the default one, the early return also skips the
    /// throttled alert refresh at the end.
    /// </summary>
    private void UpdateCategoryButtons()
    {
        if (contentItems.Count != 0)
        {
            // Default tutorial tab: Housing until the house is built, then ShopsTrainingCenter.
            var defaultCategory = Tutorial.houseBuilt
                ? UpgradeUICategory.ShopsTrainingCenter
                : UpgradeUICategory.Housing;
            if (Tutorial.showTutorial)
            {
                if (currentState != defaultCategory)
                {
                    return;
                }
            }

            // Down from any tab goes to the first row, and up from the first row returns only to
            // the pressed tab.
            var topListItem = contentItems[0].buttonMivoza;

            upgradeMenus.ForEach(upgradeSelection =>
            {
                var button = upgradeSelection.GetComponentInChildren<ButtonMivoza>();
                upgradeSelection.isPressed = upgradeSelection.uiCategory == currentState;
                button.SetSelectOnDown(topListItem);
                if (upgradeSelection.isPressed)
                {
                    topListItem.SetSelectOnUp(button);
                }
            });
        }

        // The full alert scan walks every definition, so it is throttled to once every fifty
        // frames.
        Limiter.DoEveryFiftyFrames(UpdateCategoryButtonAlerts);
    }

    /// <summary>
    /// Rebuilds the set of categories that have at least one buyable or upgradable definition whose
    /// alert is not hidden, then turns on exactly those tab alert icons. It throws via
    /// CreateUpgradeItem if a definition has a category that has no mapping.
    /// </summary>
    private void UpdateCategoryButtonAlerts()
    {
        var flockObjectScriptables = TheFlockManager.instance.allFlockObjectsScriptables.flockObjectScriptables;

        var alerts = new HashSet<UpgradeUICategory>();

        foreach (var flockObjectScriptable in flockObjectScriptables)
        {
            var upgradeItem = CreateUpgradeItem(flockObjectScriptable);

            // Uses the first spawned object that is linked to this definition, or null. Multi-buy
            // definitions are judged against that single instance.
            var foundFlockObject = TryFindSpawnedBuilding(flockObjectScriptable, out var flockObject);
            var hideAlert = HideAlert(flockObjectScriptable, foundFlockObject);

            var upgradeItemState = CalculateUpgradeItemState(upgradeItem, flockObjectScriptable, flockObject);

            if (upgradeItemState == UpgradeItemState.UpgradeAvailable ||
                upgradeItemState == UpgradeItemState.AvailableToBuy)
            {
                if (!hideAlert)
                {
                    alerts.Add(flockObjectScriptable.menuCategory);
                }
            }
        }


        upgradeMenus.ForEach(x => { x.alertIcon.SetActive(alerts.Contains(x.uiCategory)); });
    }

    /// <summary>
    /// Switches the list to the pressed tab. Pressing the active tab again does nothing. The tab is
    /// also stored as the category to restore.
    /// </summary>
    public void CategoryButtonPressed(UpgradeSelection upgradeSelection)
    {
        if (currentState == upgradeSelection.uiCategory)
        {
            return;
        }

        currentState = upgradeSelection.uiCategory;
        // Reset first, but building the rows selects a row through ScrollRectItemClicked, which
        // overwrites it with that row's index.
        selectedItem = 0;
        oldUiCategory = upgradeSelection.uiCategory;


        CreateGridItems(upgradeSelection.uiCategory, TheFlockManager.instance.allFlockObjectsScriptables.flockObjectScriptables);


        upgradeSelection.isPressed = true;

        UpdateCategoryButtonAlerts();

        // After 0.2 s the rows are re-sorted by their updated states and the scroll snaps to the
        // selected index. The bounds check covers rows removed during the wait.
        Co.Wait(0.2f).Then(ReOrderUI).Then(() =>
        {
            if (selectedItem >= 0 && selectedItem < contentItems.Count)
            {
                SnapTo(contentItems[selectedItem].GetComponent<RectTransform>());
            }
        });
    }


    #region GENERATING CONTENT

    /// <summary>
    /// Sets the active category before building the rows, so every definition passed on below
    /// belongs to currentState.
    /// </summary>
    private void CreateGridItems(UpgradeUICategory category, FlockObjectScriptable[] categoryObjects)
    {
        currentState = category;
        InternalCreateGridItems(categoryObjects.Where(x => x.menuCategory == category).ToArray());
    }

    /// <summary>
    /// Destroys the previous rows, instantiates one prefab per definition, and keeps only those
    /// CreateItem accepts. It then sorts them, sizes the scroll content, and either selects a row
    /// or fades in the empty-list box.
    /// </summary>
    private void InternalCreateGridItems(FlockObjectScriptable[] objectsToShow)
    {
        if (contentItems != null && contentItems.Any())
        {
            contentItems.ForEach(x =>
            {
                // Rows may already be destroyed, so each one is checked before its GameObject is
                // destroyed.
                if (!x.IsUnityNull())
                {
                    Destroy(x.gameObject);
                }
            });
            contentItems = new List<UpgradeUIItem>();
        }

        foreach (var flockObjectScriptable in objectsToShow)
        {
            var itemObject = Instantiate(upgradeItemPrefab, contents.transform);

            var upgradeUIItem = itemObject.GetComponent<UpgradeUIItem>();
            var upgradeItem = CreateUpgradeItem(flockObjectScriptable);

            // The definitions come pre-filtered by CreateGridItems, so this is false for every
            // definition that reaches here.
            var itemIsOffScreen = flockObjectScriptable.menuCategory != currentState;

            if (CreateItem(upgradeUIItem, flockObjectScriptable, upgradeItem, itemIsOffScreen))
            {
                contentItems.Add(upgradeUIItem);

                var button = itemObject.GetComponent<UpgradeUIItem>().buttonMivoza;

                if (button.onClick.IsUnityNull())
                {
                    button.onClick = new Button.ButtonClickedEvent();
                }

                // The closure captures this row, so a click selects it without needing an index
                // that ReOrderUI could change.
                button.onClick.AddListener(() => ScrollRectItemClicked(upgradeUIItem));
                
                // Tutorial lock: before the house is built only housing rows stay clickable, and
                // afterwards only shop and training centre rows do. Tab navigation is cut sideways
                // or vertically depending on the stage.
                if (Tutorial.showTutorial)
                {
                    var unlockedItem = upgradeUIItem.upgradeItem is HousingUpgrade;
                    if (Tutorial.houseBuilt)
                    {
                        unlockedItem = upgradeUIItem.upgradeItem is ShopsTrainingCentreUpgrade;
                    }

                    //Disable all block
                    if (Tutorial.houseBuilt || currentState == UpgradeUICategory.Housing)
                    {
                        upgradeMenus.ForEach(x =>
                        {
                            x.GetComponent<ButtonMivoza>().SetSelectOnLeft(null);
                            x.GetComponent<ButtonMivoza>().SetSelectOnRight(null);
                        });
                    }
                    else
                    {
                        upgradeMenus.ForEach(x =>
                        {
                            x.GetComponent<ButtonMivoza>().SetSelectOnDown(null);
                            x.GetComponent<ButtonMivoza>().SetSelectOnUp(null);
                        });
                    }

                    if (!unlockedItem)
                    {
                        button.interactable = false;
                    }
                }
            }
            else
            {
                // Definitions rejected by CreateItem (Hidden state) are destroyed right away, so
                // contentItems holds only rows that are shown.
                Destroy(itemObject);
            }
        }

        // The scrollbar images appear only above four rows, which matches the five-row threshold
        // used for fades and snapping.
        verticalScrollBar.GetComponentsInChildren<Image>()
            .ForEach(x => x.enabled = contentItems.Count > 4);

        // Sorting happens before the selection index is taken, so the restored row index refers to
        // the sorted order.
        ReOrderUI();

        // The content height grows linearly with the row count. Example: 3 rows give 3 × 172 + 12
        // = 528.
        contents.GetComponent<RectTransform>().sizeDelta =
            new Vector2(contents.GetComponent<RectTransform>().sizeDelta.x,
                (contentItems.Count * 172) + 12);


        if (contentItems.Count > 0)
        {
            var itemPosition = GetMenuPosition();
            ScrollRectItemClicked(contentItems[itemPosition], true);
            noUpgradesText.gameObject.SetActive(false);
            noUpgradesBox.SetActive(false);

            // Velocity is zeroed immediately and then every frame for 0.25 s, so leftover inertia
            // from the old list does not fight the snap that follows.
            scrollRect.velocity = default;
            Co.DoForDuration(0.25f, () => scrollRect.velocity = default).Then(() => SnapTo(contentItems[itemPosition].GetComponent<RectTransform>()));
        }
        else
        {
            // The box fades in only when it is not already showing, so repeated empty rebuilds do
            // not restart the animation.
            if (!noUpgradesBox.activeSelf)
            {
                noUpgradesText.GetComponent<CanvasGroup>().alpha = 0;
                noUpgradesText.gameObject.SetActive(true);
                noUpgradesBox.SetActive(true);
                Co.Animate(.2f, (f) => { noUpgradesText.GetComponent<CanvasGroup>().alpha = f; });
            }
        }
    }

    /// <summary>
    /// Returns the index of the row whose definition id equals oldMenuID when restoring, and 0
    /// otherwise. Only ids are compared, which is enough because all rows share one category. If
    /// the id is not found or no restore is pending, restoring is switched off for the rest of this
    /// popup.
    /// </summary>
    private int GetMenuPosition()
    {
        //Set scroll menu to lastOpenState
        var menuID = 0;
        if (useOldPosition)
        {
            foreach (var uiItem in contentItems)
            {
                if (uiItem.flockObjectScriptable.id == oldMenuID)
                {
                    return menuID;
                }

                menuID++;
            }
        }

        useOldPosition = false;
        return 0;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Maps a definition to the UpgradeItem subclass for its category. Misc id 0 gets
    /// CookingPotUpgrade and other Misc ids get MiscUpgrade. A category value without a case, such
    /// as a cast integer, throws.
    /// </summary>
    public static UpgradeItem CreateUpgradeItem(FlockObjectScriptable flockObjectScriptable)
    {
        switch (flockObjectScriptable.menuCategory)
        {
            case UpgradeUICategory.ShopsTrainingCenter:
                return new ShopsTrainingCentreUpgrade(flockObjectScriptable.id, flockObjectScriptable.canPurchaseMany);
            case UpgradeUICategory.Housing:
                return new HousingUpgrade(flockObjectScriptable.id, flockObjectScriptable.canPurchaseMany);
            case UpgradeUICategory.Farming:
                return new FarmingUpgrade(flockObjectScriptable.id, flockObjectScriptable.canPurchaseMany);
            case UpgradeUICategory.Resources:
                return new ResourcesUpgrade(flockObjectScriptable.id, flockObjectScriptable.canPurchaseMany);
            case UpgradeUICategory.Decoration:
                return new DecorationUpgrade(flockObjectScriptable.id, flockObjectScriptable.canPurchaseMany);
            case UpgradeUICategory.Tools:
                return new ToolsUpgrade(flockObjectScriptable.id, flockObjectScriptable.canPurchaseMany);
            case UpgradeUICategory.Misc:
                if (flockObjectScriptable.id == 0)
                {
                    return new CookingPotUpgrade(flockObjectScriptable.id, flockObjectScriptable.canPurchaseMany);
                }
                else
                {
                    return new MiscUpgrade(flockObjectScriptable.id, flockObjectScriptable.canPurchaseMany);
                }
            case UpgradeUICategory.Diamond:
                return new DiamondUpgrade(flockObjectScriptable.id, flockObjectScriptable.canPurchaseMany);
            case UpgradeUICategory.Paths:
                return new PathUpgrade(flockObjectScriptable.id, flockObjectScriptable.canPurchaseMany);
        }

        throw new ArgumentOutOfRangeException();
    }

    #endregion

    #region Updating

    /// <summary>
    /// Per-frame pass over the rows. It refreshes each row's state, collects Hidden rows for
    /// removal, and chains up and down navigation between consecutive visible rows, with right
    /// going to the build button. It also sets the highlight and vertical offsets. Rows are removed
    /// after the loop so the list is not modified while it is being enumerated.
    /// </summary>
    public void UpdateItemList()
    {
        if (contentItems.Count == 0) return;

        List<UpgradeUIItem> itemsToRemove = new List<UpgradeUIItem>();

        int itemIndex = 0;
        // Starts null, so the first visible row keeps the up link to the tab that
        // UpdateCategoryButtons gave it.
        ButtonMivoza previousButtonMivoza = null;
        foreach (UpgradeUIItem upgradeUIItem in contentItems)
        {
            bool showInList = RefreshItem(upgradeUIItem, upgradeUIItem.flockObjectScriptable,
                upgradeUIItem.upgradeItem, false);
            if (!showInList)
            {
                itemsToRemove.Add(upgradeUIItem);
            }
            else
            {
                var thisButtonMivoza = upgradeUIItem.buttonMivoza;

                if (previousButtonMivoza != null)
                {
                    previousButtonMivoza.SetSelectOnDown(thisButtonMivoza);
                    thisButtonMivoza.SetSelectOnUp(previousButtonMivoza);
                }

                thisButtonMivoza.SetSelectOnRight(upgradeBuildButton);

                previousButtonMivoza = thisButtonMivoza;

                upgradeUIItem.isSelected = selectedItem == itemIndex;
                // Rows above the selection move up by 6, rows below move down by 6, and the
                // selected row stays at 0. Example: selectedItem 1 over rows A, B, C gives 6, 0,
                // -6. itemIndex also counts rows being removed, so it matches contentItems before
                // removal.
                upgradeUIItem.SetVerticalOffset(itemIndex < selectedItem ? 6 : itemIndex > selectedItem ? -6 : 0);
            }

            itemIndex++;
        }

        if (itemsToRemove.Any())
        {
            itemsToRemove.ForEach(x =>
            {
                Destroy(x.gameObject);
                contentItems.Remove(x);
            });
        }
    }

    /// <summary>
    /// Repaints the detail panel only when the selection changes, since UpdateUI is a full redraw.
    /// Per-frame price updates happen in Update.
    /// </summary>
    private void UpdateLargeDisplay(UpgradeUIItem upgradeUIItem)
    {
        if (selectedUpgradeUIItem == upgradeUIItem)
        {
            return;
        }

        selectedUpgradeUIItem = upgradeUIItem;

        var (objectLevel, maxLevel) = CalculateObjectLevel(upgradeUIItem, false);

        upgradeLargeDisplay.UpdateUI(upgradeUIItem, objectLevel, maxLevel);
    }

    /// <summary>
    /// Returns the level to display and the 1-based level whose prices apply next. A null row gives
    /// (0, 1). Example for a single building: level 2 of 3 gives (2, 3), and level 3 of 3 gives (3,
    /// 3). Multi-buy gives (1, 1). For abstract upgrades the saved level is capped at 1 by Min and
    /// the next level is one above it, so a saved level of 3 gives (1, 2).
    /// </summary>
    private (int objectLevel, int maxLevel) CalculateObjectLevel(UpgradeUIItem upgradeUIItem, bool useTrueLevel)
    {
        if (!upgradeUIItem)
        {
            return (0, 1);
        }

        var objectLevel = upgradeUIItem.flockObject ? upgradeUIItem.flockObject.GetLevel(useTrueLevel) : 0;
        var maxLevel = upgradeUIItem.flockObjectScriptable.canPurchaseMany
            ? 1
            : (objectLevel + 1).Min(upgradeUIItem.upgradeItem.GetMaxLevel());

        //If we can buy many atm we dont have a level
        if (upgradeUIItem.flockObjectScriptable.canPurchaseMany)
        {
            objectLevel = 1;
        }

        //Show abstract upgrade level instead
        if (upgradeUIItem.flockObjectScriptable.abstractUpgrade.useAbstractClass)
        {
            objectLevel = SaveData.profile.theFlock
                .GetAbstractUpgrade(upgradeUIItem.flockObjectScriptable.abstractUpgrade
                    .upgradeType).GetLevel();
            objectLevel = objectLevel.Min(1);
            maxLevel = objectLevel + 1;
        }

        return (objectLevel, maxLevel);
    }

    /// <summary>
    /// Recomputes the (required, owned) pairs for the next level's item prices, with quantities
    /// scaled by the ownership multiplier. When the level also costs an existing object, a (1,
    /// owned count) pair is added, and the panel's price rows are updated in place.
    /// </summary>
    public void RefreshLargeDisplayPriceList(UpgradeUIItem upgradeUIItem)
    {
        var (_, maxLevel) = CalculateObjectLevel(upgradeUIItem, true);

        List<(int quantity, int owned)> pricesList = new List<(int quantity, int owned)>();

        var objectMultiplier = GetObjectMultiplier(upgradeUIItem, false);

        // maxLevel is 1-based, so the price data comes from itemLevels[maxLevel - 1].
        pricesList.AddRange(upgradeUIItem.flockObjectScriptable.itemLevels[maxLevel - 1].itemPrices.Select(x =>
            (x.GetQuantity(objectMultiplier), Inventory.GetCount(x.item))));

        if (upgradeUIItem.flockObjectScriptable.itemLevels[maxLevel - 1].objectPrice.InUse())
        {
            pricesList.Add((1, TheFlockManager.instance.GetFlockObjectCount(
                upgradeUIItem.flockObjectScriptable.itemLevels[maxLevel - 1].objectPrice)));
        }

        upgradeLargeDisplay.priceBuilder.UpdatePrices(pricesList);
    }

    /// <summary>
    /// Convenience overloads that unpack a row or a spawned object into the full multiplier
    /// calculation.
    /// </summary>
    public static int GetObjectMultiplier(UpgradeUIItem upgradeUIItem, bool isRefunding)
    {
        return GetObjectMultiplier(upgradeUIItem.flockObjectScriptable.canPurchaseMany, upgradeUIItem.flockObject,
            isRefunding, upgradeUIItem.flockObjectScriptable);
    }

    public static int GetObjectMultiplier(FlockObject flockObject, bool isRefunding = false)
    {
        return (GetObjectMultiplier(flockObject.flockObjectScriptable.canPurchaseMany, flockObject, isRefunding,
            flockObject.flockObjectScriptable));
    }

    /// <summary>
    /// Price scaling for repeat purchases. Paths and single-purchase objects use 1, and Decoration
    /// instances are excluded from scaling. Farming patches scale by the owned count, so 0 owned
    /// gives 0. Other multi-buy objects use round((n + 1)^(1 + n/70)) for n owned. Examples: n = 0
    /// gives 1, n = 1 gives 2^1.014 ≈ 2, and n = 10 gives 11^1.143 ≈ 15.5, which rounds to 15. The
    /// type checks run on the passed instance, so a null instance skips them.
    /// </summary>
    public static int GetObjectMultiplier(bool canPurchaseMany, FlockObject flockObject, bool isRefunding,
        FlockObjectScriptable flockObjectScriptable)
    {
        if (flockObject is FlockPath)
        {
            return 1;
        }

        int multiplier = 1;

        if (canPurchaseMany && flockObject is not Decoration)
        {
            var amountOfFlockObject =
                ConstructionManager.instance.GetObjectCount(flockObject, isRefunding, flockObjectScriptable);

            if (flockObject is FarmingPatchFlockObject)
            {
                return amountOfFlockObject;
            }

            var objectMultiplier = Mathf.Pow(amountOfFlockObject + 1,
                1f + (amountOfFlockObject / 70f)).RoundToInt();

            multiplier = objectMultiplier;
        }

        return multiplier;
    }

    /// <summary>
    /// Rebuilds the price rows from scratch for a newly selected row, with item references, scaled
    /// quantities and owned counts. It adds an object price as an UpgradeItem built from the
    /// required object's definition. Refreshing these values later is done in place by
    /// RefreshLargeDisplayPriceList.
    /// </summary>
    public void CreateLargeDisplayPriceList(UpgradeUIItem upgradeUIItem)
    {
        var (_, maxLevel) = CalculateObjectLevel(upgradeUIItem, true);

        upgradeLargeDisplay.priceBuilder.ResetPriceList();

        var objectMultiplier = GetObjectMultiplier(upgradeUIItem, false);

        upgradeLargeDisplay.priceBuilder.AddPrice(upgradeUIItem.flockObjectScriptable.itemLevels[maxLevel - 1]
            .itemPrices.Select(x => (x.item, x.GetQuantity(objectMultiplier), Inventory.GetCount(x.item)))
            .ToList());

        if (upgradeUIItem.flockObjectScriptable.itemLevels[maxLevel - 1].objectPrice.InUse())
        {
            var objectPrice = (upgradeUIItem.flockObjectScriptable.itemLevels[maxLevel - 1].objectPrice);
            var upgradeItem = CreateUpgradeItem(objectPrice.scriptableObject);
            upgradeLargeDisplay.priceBuilder.AddPrice(upgradeItem, 1,
                TheFlockManager.instance.GetFlockObjectCount(objectPrice));
        }
    }


    /// <summary>
    /// Per-frame refresh of one row. It computes the state, redraws the row with the right level
    /// label, switches on the category alert if the row is buyable and not suppressed, and returns
    /// whether the row stays in the list. This only turns alerts on; the throttled scan turns them
    /// off.
    /// </summary>
    private bool RefreshItem(UpgradeUIItem upgradeUIItem, FlockObjectScriptable flockObjectScriptable,
        UpgradeItem upgradeItem, bool itemIsOffScreen)
    {
        var foundFlockObject = TryFindSpawnedBuilding(flockObjectScriptable, out var flockObject);
        var hideAlert = HideAlert(flockObjectScriptable, foundFlockObject);

        UpgradeItemState upgradeState;
        if (!itemIsOffScreen)
        {
            if (flockObjectScriptable.abstractUpgrade.useAbstractClass)
            {
                upgradeState = CalculateUpgradeItemState(upgradeItem, flockObjectScriptable, flockObject);

                // The displayed level is the saved abstract level + 1. A change in that number
                // also refreshes the icon of tool and cooking pot rows, which is fetched through a
                // callback.
                int upgradeNumber = SaveData.profile.theFlock
                    .GetAbstractUpgrade(flockObjectScriptable.abstractUpgrade.upgradeType).GetLevel();

                if (upgradeItem is ToolsUpgrade toolsUpgrade && upgradeNumber != toolsUpgrade.upgradeNumber)
                {
                    toolsUpgrade.upgradeNumber = upgradeNumber;
                    upgradeItem.GetIcon(sprite => upgradeUIItem.icon.sprite = sprite);
                }
                else if (upgradeItem is CookingPotUpgrade cookingPotUpgrade &&
                         upgradeNumber != cookingPotUpgrade.upgradeNumber)
                {
                    cookingPotUpgrade.upgradeNumber = upgradeNumber;
                    upgradeItem.GetIcon(sprite => upgradeUIItem.icon.sprite = sprite);
                }

                upgradeUIItem.RefreshUI(upgradeNumber + 1, hideAlert, upgradeState, flockObject);
            }
            else if (!flockObjectScriptable.canPurchaseMany & foundFlockObject)
            {
                upgradeState = CalculateUpgradeItemState(upgradeItem, flockObjectScriptable, flockObject);

                upgradeUIItem.RefreshUI(flockObject.GetLevel(), hideAlert, upgradeState, flockObject);
            }
            else
            {
                upgradeState = CalculateUpgradeItemState(upgradeItem, flockObjectScriptable, flockObject);

                // Definitions that are not placed show level 0 when single-purchase and 1 when
                // multi-buy.
                int level = flockObjectScriptable.canPurchaseMany ? 1 : 0;

                upgradeUIItem.RefreshUI(level, hideAlert, upgradeState, flockObject);
            }
        }
        else
        {
            upgradeState = CalculateUpgradeItemState(upgradeItem, flockObjectScriptable, flockObject);
        }


        // Single throws unless exactly one tab exists for the definition's category.
        var upgradeSelection = upgradeMenus.Single(x => x.uiCategory == flockObjectScriptable.menuCategory);

        if ((upgradeState == UpgradeItemState.UpgradeAvailable || upgradeState == UpgradeItemState.AvailableToBuy) &&
            !hideAlert)
        {
            upgradeSelection.alertIcon.SetActive(true);
        }


        return !(upgradeState == UpgradeItemState.Hidden) && !itemIsOffScreen;
    }

    /// <summary>
    /// First-time setup of a row, mirroring RefreshItem but calling CreateUI. It returns false for
    /// Hidden definitions so the caller destroys the row.
    /// </summary>
    private bool CreateItem(UpgradeUIItem upgradeUIItem, FlockObjectScriptable flockObjectScriptable,
        UpgradeItem upgradeItem, bool itemIsOffScreen)
    {
        UpgradeItemState state;

        var foundFlockObject = TryFindSpawnedBuilding(flockObjectScriptable, out var flockObject);

        // True unless the definition is multi-buy and already has a spawned instance. The alert
        // below fires only in that case, when the row is also buyable.
        var showMaxLevel =
            !foundFlockObject || flockObjectScriptable.canPurchaseMany == false;

        if (foundFlockObject)
        {
            state = CalculateUpgradeItemState(upgradeItem, flockObjectScriptable, flockObject);

            if (!itemIsOffScreen)
            {
                upgradeUIItem.CreateUI(upgradeItem.GetName(), flockObject.GetLevel(), upgradeItem, showMaxLevel,
                    flockObjectScriptable, state, flockObject);
            }
        }
        else
        {
            state = CalculateUpgradeItemState(upgradeItem, flockObjectScriptable, flockObject);

            int level = 0;
            if (flockObjectScriptable.abstractUpgrade.useAbstractClass)
            {
                level = SaveData.profile.theFlock.GetAbstractUpgrade(flockObjectScriptable.abstractUpgrade
                    .upgradeType).GetLevel();
            }
            else if (flockObjectScriptable.canPurchaseMany)
            {
                level = 1;
            }

            if (!itemIsOffScreen)
            {
                upgradeUIItem.CreateUI(upgradeItem.GetName(), level, upgradeItem, showMaxLevel, flockObjectScriptable,
                    state);
            }
        }

        var upgradeSelection = upgradeMenus.Single(x => x.uiCategory == flockObjectScriptable.menuCategory);

        if (state == UpgradeItemState.UpgradeAvailable ||
            state == UpgradeItemState.AvailableToBuy)
        {
            if (!showMaxLevel)
            {
                upgradeSelection.alertIcon.SetActive(true);
            }
        }

        return !(state == UpgradeItemState.Hidden) && !itemIsOffScreen;
    }

    /// <summary>
    /// Overload for a spawned object: builds its UpgradeItem and evaluates it against its own
    /// definition.
    /// </summary>
    public static UpgradeItemState CalculateUpgradeItemState(FlockObject flockObject)
    {
        return CalculateUpgradeItemState(CreateUpgradeItem(flockObject.flockObjectScriptable),
            flockObject.flockObjectScriptable, flockObject);
    }

    /// <summary>
    /// Ordered checks: specific definitions and levels are hidden first, then an active building
    /// site locks, then affordability decides between buy, upgrade and not enough materials. Hidden
    /// checks come before the lock, so a locked object at max level still reads Hidden.
    /// Affordability is computed first but used only at the end.
    /// </summary>
    public static UpgradeItemState CalculateUpgradeItemState(UpgradeItem upgradeItem,
        FlockObjectScriptable flockObjectScriptable, FlockObject flockObject)
    {
        if (flockObjectScriptable.menuCategory == UpgradeUICategory.ShopsTrainingCenter &&
            flockObjectScriptable.id == 1)
        {
            return UpgradeItemState.Hidden;
        }

        var canAffordPrice = CanAffordPrice(flockObjectScriptable, flockObject);

        // Multi-buy or unplaced definitions are evaluated at level 0. A placed single object is
        // evaluated at its true level, and a level past the last definition entry means nothing is
        // left to offer.
        var level = flockObject != null && !flockObjectScriptable.canPurchaseMany ? flockObject.GetLevel(true) : 0;

        if (level > flockObjectScriptable.itemLevels.Length - 1)
        {
            return UpgradeItemState.Hidden;
        }

        var wellRequirement = flockObjectScriptable.itemLevels[level].wellLevelUnlock;

        // A requirement of 0 counts as met only while the well's true level is at most 1.
        // Examples: requirement 0 with well level 1 is met, requirement 0 with well level 2 is
        // hidden, and requirement 2 with well level 3 is met.
        var wellLevelMet = (wellRequirement != 0 || Well.instance.GetLevel(true) <= 1) && wellLevel >= wellRequirement;
        var upgradeMet = flockObject != null && flockObject.GetLevel(true) == upgradeItem.GetMaxLevel() &&
                         !flockObjectScriptable.canPurchaseMany;

        var stillHidden = !wellLevelMet || upgradeMet;


        // Items whose next prefab has a CookingPot stay hidden until the cooking tutorial is
        // complete.
        if (flockObjectScriptable.itemLevels[level].flockObjectPrefab &&
            flockObjectScriptable.itemLevels[level].flockObjectPrefab.TryGetComponent(out CookingPot cookingPot) &&
            !SaveData.profile.cookingTutorialComplete)
        {
            return UpgradeItemState.Hidden;
        }

        // Resource objects tied to an overworld resource stay hidden while that resource's status
        // is None.
        if (flockObjectScriptable.itemLevels[level].flockObjectPrefab &&
            flockObjectScriptable.itemLevels[level].flockObjectPrefab.TryGetComponent<ResourceFlockObject>(out var resourceFlockObject) &&
            resourceFlockObject.overworldResource != SaveData.OverworldResource.None &&
            SaveData.GetOverworldResourceStatus(resourceFlockObject.overworldResource) == SaveData.OverworldResourceStatus.None)
        {
            return UpgradeItemState.Hidden;
        }

        if (stillHidden)
        {
            return UpgradeItemState.Hidden;
        }

        if (flockObject != null && flockObject.isBuildingSiteActive && !flockObjectScriptable.canPurchaseMany)
        {
            return UpgradeItemState.UpgradeLocked;
        }

        if (flockObject == null && flockObjectScriptable.abstractUpgrade.useAbstractClass)
        {
            if (SaveData.profile.theFlock.GetAbstractUpgrade(flockObjectScriptable.abstractUpgrade
                        .upgradeType).GetLevel() == upgradeItem.GetMaxLevel())
            {
                return UpgradeItemState.Hidden;
            }
        }

        // This housing definition is hidden once 15 or more house objects are spawned.
        if (flockObjectScriptable.menuCategory == UpgradeUICategory.Housing && flockObjectScriptable.id == 1)
        {
            if (ConstructionManager.instance.spawnedFlockObjects.Count(x => x is HouseFlockObject) >= 15)
            {
                return UpgradeItemState.Hidden;
            }
        }
        
        // This shop definition is hidden while the flock has at most one duck.
        if (flockObjectScriptable.menuCategory == UpgradeUICategory.ShopsTrainingCenter &&
            flockObjectScriptable.id == 6 && SaveData.profile.flockDucks.Count <= 1)
        {
            return UpgradeItemState.Hidden;
        }

        if (canAffordPrice)
        {
            // Multi-buy purchases and first builds are offered as buying, while higher levels of a
            // placed object are offered as upgrades.
            return flockObjectScriptable.canPurchaseMany || level == 0
                ? UpgradeItemState.AvailableToBuy
                : UpgradeItemState.UpgradeAvailable;
        }

        return UpgradeItemState.NotEnoughMaterials;
    }

    /// <summary>
    /// True when the inventory covers every item price of the relevant level after scaling, and, if
    /// the level costs an object, at least one such object exists. An abstract upgrade reads its
    /// level from the save instead of the object.
    /// </summary>
    private static bool CanAffordPrice(FlockObjectScriptable flockObjectScriptable,
        [CanBeNull] FlockObject flockObject)
    {
        var level = !flockObject || flockObjectScriptable.canPurchaseMany ? 0 : flockObject.GetLevel(true);

        //Show abstract upgrade level instead
        if (flockObjectScriptable.abstractUpgrade.useAbstractClass)
        {
            level = SaveData.profile.theFlock
                .GetAbstractUpgrade(flockObjectScriptable.abstractUpgrade
                    .upgradeType).GetLevel();
        }

        // A level beyond the defined entries cannot be bought.
        if (level > flockObjectScriptable.itemLevels.Length - 1)
        {
            return false;
        }

        var objectMultiplier = GetObjectMultiplier(flockObjectScriptable.canPurchaseMany, flockObject, false,
            flockObjectScriptable);

        foreach (var itemPrice in flockObjectScriptable.itemLevels[level].itemPrices)
        {
            if (Inventory.GetCount(itemPrice.item) < itemPrice.GetQuantity(objectMultiplier))
            {
                return false;
            }
        }

        if (flockObjectScriptable.itemLevels[level].objectPrice.InUse() &&
            TheFlockManager.instance.GetFlockObjectCount(flockObjectScriptable.itemLevels[level].objectPrice) < 1)
        {
            return false;
        }

        return true;
    }

    #endregion

    /// <summary>
    /// Stable sort by state, best first, with rank 6 for Well upgrades, 5 for buy, 4 for upgrade, 3
    /// for not enough materials, 2 for locked and 1 for hidden. Sibling indices are then reset so
    /// the layout group draws rows in list order. Rows with equal rank keep their previous relative
    /// order.
    /// </summary>
    private void ReOrderUI()
    {
        //Reorder here
        if (!contentItems.Any()) return;

        contentItems = contentItems.OrderByDescending(x =>
        {
            if (x.flockObject is Well && x.itemState == UpgradeItemState.UpgradeAvailable)
            {
                return 6;
            }

            switch (x.itemState)
            {
                case UpgradeItemState.AvailableToBuy:
                    return 5;
                case UpgradeItemState.UpgradeAvailable:
                    return 4;
                case UpgradeItemState.NotEnoughMaterials:
                    return 3;
                case UpgradeItemState.UpgradeLocked:
                    return 2;
                case UpgradeItemState.Hidden:
                    return 1;
                default:
                    return 0;
            }
        }).ToList();

        for (int i = 0; i < contentItems.Count; i++)
        {
            contentItems[i].gameObject.transform.SetSiblingIndex(i);
        }
    }

    /// <summary>
    /// Makes a row the selection. It stores it for restoring, records its sorted index, points the
    /// build button's left link at the row and its up link at the pressed tab (or the first tab),
    /// and updates the panel. During the tutorial only internal calls with the override get
    /// through.
    /// </summary>
    internal void ScrollRectItemClicked(UpgradeUIItem upgradeUIItem, bool overrideTutorialBlock = false)
    {
        if (Tutorial.showTutorial && !overrideTutorialBlock)
        {
            return;
        }
        oldMenuID = upgradeUIItem.flockObjectScriptable.id;

        selectedItem = contentItems.FindIndex(x => x == upgradeUIItem);
        upgradeBuildButton.SetSelectOnLeft(upgradeUIItem.buttonMivoza);

        if (upgradeMenus.All(us => !us.isPressed))
        {
            upgradeBuildButton.SetSelectOnUp(upgradeMenus[0].GetComponent<ButtonMivoza>());
        }
        else
        {
            upgradeBuildButton.SetSelectOnUp(upgradeMenus.First(us => us.isPressed).GetComponent<ButtonMivoza>());
        }

        UpdateLargeDisplay(upgradeUIItem);

        // A new event object drops every listener from earlier selections, so the build button
        // acts only on this row.
        upgradeBuildButton.onClick = new Button.ButtonClickedEvent();
        upgradeBuildButton.onClick.AddListener(() =>
        {
            UpgradeBuildButtonClicked(upgradeUIItem);
        });
    }

    /// <summary>
    /// Chooses the build button label and enables the button only for buyable or upgradable rows,
    /// dimming it to 0.3 otherwise. Multi-buy forces BUILD, but multi-buy with a first-level object
    /// price and abstract upgrades force UPGRADE. Example: level 0, single purchase, AvailableToBuy
    /// gives BUILD. The UpgradeAvailable state returns UPGRADE directly.
    /// </summary>
    public string RefreshUpgradeButton(UpgradeUIItem upgradeUIItem, int level)
    {
        var buildMode = level == 0 ? "BUILD" : "UPGRADE";

        if (upgradeUIItem.flockObjectScriptable.canPurchaseMany)
        {
            buildMode = "BUILD";
        }

        if (upgradeUIItem.flockObjectScriptable.canPurchaseMany &&
            upgradeUIItem.flockObjectScriptable.itemLevels[0].objectPrice.InUse())
        {
            buildMode = "UPGRADE";
        }

        if (upgradeUIItem.flockObjectScriptable.abstractUpgrade.useAbstractClass)
        {
            buildMode = "UPGRADE";
        }

        var canvasGroup = upgradeBuildButton.GetComponent<CanvasGroup>();

        switch (upgradeUIItem.itemState)
        {
            case UpgradeItemState.AvailableToBuy:
                upgradeBuildButton.interactable = true;
                canvasGroup.alpha = 1;
                break;
            case UpgradeItemState.UpgradeAvailable:
                upgradeBuildButton.interactable = true;
                canvasGroup.alpha = 1;
                return "UPGRADE";
            case UpgradeItemState.NotEnoughMaterials:
                upgradeBuildButton.interactable = false;
                canvasGroup.alpha = 0.3f;
                break;
            case UpgradeItemState.UpgradeLocked:
                upgradeBuildButton.interactable = false;
                canvasGroup.alpha = 0.3f;
                break;
            case UpgradeItemState.Hidden:
                upgradeBuildButton.interactable = false;
                canvasGroup.alpha = 0.3f;
                break;
        }

        return buildMode;
    }

    /// <summary>
    /// Cleared on the first click and not set again in this class, so each popup instance processes
    /// one build.
    /// </summary>
    private bool canBuild = true;

    /// <summary>
    /// Spends the price of the selected row and applies the purchase. Depending on the row it
    /// raises an abstract upgrade, upgrades a spawned object (houses go through the duck picker),
    /// or starts placing a new object or path. It then closes the popup.
    /// </summary>
    private void UpgradeBuildButtonClicked(UpgradeUIItem upgradeUIItem)
    {
        if (!canBuild)
        {
            return;
        }

        canBuild = false;
        
        var clickedUpgradeItem = upgradeUIItem.upgradeItem;
        // In the demo, choosing the well closes the menu on the next frame and queues the
        // end-of-demo popup. The early return happens after canBuild was cleared, so nothing is
        // spent.
        if (clickedUpgradeItem.GetName() == "Well" && Demo.isDemo)
        {
            //Close menu and only then show the popup
            Co.WaitOneFrame().Then(() =>
            {
                TheFlockManager.instance.ClosePopUp();
            });
            PopupManager.AddToQueue(new EndOfDemo { mode = EndOfDemo.EndOfDemoPopupMode.UpgradingWell });
            return;
        }


        //Dont show 'Ducks upgraded' even if we buy lots of the same object
        if (!clickedUpgradeItem.isMultiBuy)
        {
            SaveData.profile.theFlock.upgradesBought++;
        }


        //Set level from UI element
        ItemPrice[] itemPrices =
            upgradeUIItem.flockObjectScriptable.itemLevels[upgradeUIItem.GetLevel()].itemPrices;
        

        //Show abstract upgrade level instead
        if (upgradeUIItem.flockObjectScriptable.abstractUpgrade.useAbstractClass)
        {
            int level = SaveData.profile.theFlock
                .GetAbstractUpgrade(upgradeUIItem.flockObjectScriptable.abstractUpgrade
                    .upgradeType).GetLevel();
            itemPrices = upgradeUIItem.flockObjectScriptable.itemLevels[level].itemPrices;
        }

        //Remove path items are removed in constructionmanager.
        if (upgradeUIItem.flockObjectScriptable.menuCategory != UpgradeUICategory.Paths)
        {
            foreach (var itemPrice in itemPrices)
            {
                // animals items are removed when they are placed
                if (itemPrice.item is not AnimalItem)
                {
                    // The multiplier uses the current owned count, so the price matches what the
                    // panel showed before this purchase adds an object.
                    var objectMultiplier = UpgradeManager.GetObjectMultiplier(upgradeUIItem, false);
                    Inventory.RemoveItems(itemPrice.item, itemPrice.GetQuantity(objectMultiplier));
                }
            }
        }

        var objectPrice = upgradeUIItem.flockObjectScriptable.itemLevels[upgradeUIItem.GetLevel()].objectPrice;
        bool isBuilding = false;
        {
            if (upgradeUIItem.flockObjectScriptable.abstractUpgrade.useAbstractClass)
            {
                var abstractUpgradeItem = upgradeUIItem.flockObjectScriptable.abstractUpgrade;

                SaveData.profile.theFlock.GetAbstractUpgrade(abstractUpgradeItem.upgradeType).Upgrade();
                TheFlockManager.instance.duckAIs.ForEach(x => x.RefreshCropToolSprite());
            }
            else if (upgradeUIItem.flockObject &&
                     !upgradeUIItem.flockObjectScriptable.canPurchaseMany || objectPrice.InUse())
            {
                FlockObject foundFlockObject;

                var flockObject = upgradeUIItem.flockObject;

                // Without a spawned object the level starts at 1 and is not incremented. The
                // prefab index below is level - 1, so it reads the first entry.
                int level = flockObject ? flockObject.GetLevel(true) : 1;
                var maxLevel = clickedUpgradeItem.GetMaxLevel();

                // Example: level 2 of max 3 increments to 3, and the prefab then comes from
                // itemLevels[2]. At max level it stays, and the current prefab is reused.
                if (level < maxLevel)
                {
                    if (flockObject)
                    {
                        flockObject.IncrementLevel();
                        level++;

                        //Reload ui
                        upgradeUIItem.CreateUI(clickedUpgradeItem.GetName(), flockObject.GetLevel(), clickedUpgradeItem,
                            true, null, UpgradeItemState.UpgradeAvailable, flockObject);
                    }
                }

                var buildingPrefab = upgradeUIItem.flockObjectScriptable.itemLevels[level - 1].flockObjectPrefab;

                //If the object price isnt this object
                if (objectPrice.InUse())
                {
                    // When the price is another object, that spawned object is the one replaced by
                    // the new prefab.
                    TryFindSpawnedBuilding(objectPrice.scriptableObject, out foundFlockObject);
                }
                else
                {
                    //Find spawned upgradeable building
                    TryFindSpawnedBuilding(
                        upgradeUIItem.flockObjectScriptable, out foundFlockObject);
                }

                //Upgrading a house creates new ducks.
                if (foundFlockObject && foundFlockObject.TryGetComponent(out HouseFlockObject houseFlockObject))
                {
                    HandleHousePickerUpgrade(houseFlockObject, buildingPrefab);
                }
                else
                {
                    // The last argument is true only when this level has a positive build time.
                    Action upgrade = () =>
                    {
                        //Smaller buildTime for small upgrades
                        TheFlockManager.instance.constructionManager.BuildingUpgrade(foundFlockObject.gameObject,
                            buildingPrefab,
                            level,
                            upgradeUIItem.flockObjectScriptable.itemLevels[level - 1].GetBuildTime() > 0f);
                    };

                    // Well upgrades go through the well, which receives the upgrade action to run,
                    // and count as building for the popup close below.
                    if (foundFlockObject && foundFlockObject is Well)
                    {
                        isBuilding = true;
                        Well.instance.Upgrade(upgrade);
                    }
                    else
                    {
                        upgrade();
                    }
                }

                FlockObject.SaveFlockObjects();
            }
            else
            {
                // New placement: ConstructionManager handles the placement, and during the
                // tutorial placing is blocked for 1.5 s.
                isBuilding = true;
                if (Tutorial.showTutorial)
                {
                    ConstructionManager.instance.canPlace = false;
                    Co.Wait(1.5f).Then(() => { ConstructionManager.instance.canPlace = true; });
                }


                GameObject newBuilding = upgradeUIItem.flockObjectScriptable.itemLevels[0].flockObjectPrefab;

                if (upgradeUIItem.flockObjectScriptable.menuCategory == UpgradeUICategory.Paths)
                {
                    TheFlockManager.instance.constructionManager.AttemptToBuildPath(newBuilding, itemPrices);
                }
                else
                {
                    TheFlockManager.instance.constructionManager.AttemptToBuildBuilding(
                        newBuilding);
                }
            }

            // ClosePopUp receives !isBuilding. It is called once PopupManager reports closing, or
            // otherwise on the next frame.
            if (PopupManager.instance.IsClosing())
            {
                Co.WaitUntil(() => PopupManager.instance.IsClosing()).Then(() => TheFlockManager.instance.ClosePopUp(!isBuilding));
            }
            else
            {
                Co.WaitOneFrame().Then(() => TheFlockManager.instance.ClosePopUp(!isBuilding));
            }
        }
    }
    
    /// <summary>
    /// Upgrading a house whose definition has occupied houses asks the player which duck's house to
    /// upgrade. With no occupants the given house is swapped at once. The prefab and the choice
    /// flag are kept in fields because the picker's callbacks run later.
    /// </summary>
    private void HandleHousePickerUpgrade(HouseFlockObject houseType, GameObject newBuildingPrefab)
    {
        //If an object doesnt have a linked duck, just build the next house and return from this function :D
        List<int> inHouseDucks = new List<int>();

        TryFindSpawnedBuildings<HouseFlockObject>(out var HouseFlockObjects);

        foreach (HouseFlockObject listHouseFlockObject in HouseFlockObjects)
        {
            // Collects the ids of ducks living in houses that share the clicked house's
            // definition.
            if (listHouseFlockObject.assignedDuck && listHouseFlockObject.linkedFlockData == houseType.linkedFlockData)
            {
                inHouseDucks.Add(listHouseFlockObject.assignedDuck.GetDuck().id);
            }
        }


        if (inHouseDucks.Count == 0)
        {
            houseType.ChangeHouse(newBuildingPrefab);
            return;
        }


        selectedDuckChooserOption = false;
        // Once no popup is showing, the game enters the Animating state. HousePicked or
        // DuckChooserClosed resets it.
        Co.WaitUntil(() => !PopupManager.popupShowing).Then(() => TheFlockManager.instance.SetState(TheFlockManager.State.Animating));
        buildingPrefab = newBuildingPrefab;

        var duckChooser = DuckChooser.Open(new Vector3(), DuckChooser.AnimationType.FadeSlide, 940);
        duckChooser.onClose = DuckChooserClosed;
        duckChooser.InitAttributes(
            SaveData.profile.flockDucks.Where(x => inHouseDucks.Contains(x.id)).ToArray(),
            HousePicked);
    }

    /// <summary>
    /// Prefab chosen in HandleHousePickerUpgrade. HousePicked applies it and DuckChooserClosed
    /// refunds its FlockObject.
    /// </summary>
    private GameObject buildingPrefab;
    /// <summary>
    /// Set by HousePicked, so DuckChooserClosed skips the refund after a duck was chosen.
    /// </summary>
    private bool selectedDuckChooserOption = false;

    /// <summary>
    /// Closing the picker without a choice refunds the building whose price was already spent, and
    /// restores the game state on the next frame.
    /// </summary>
    private void DuckChooserClosed()
    {
        if (selectedDuckChooserOption) return;

        selectedDuckChooserOption = false;
        Co.WaitOneFrame()
            .Then(() => TheFlockManager.instance.ResetState());

        TheFlockManager.instance.constructionManager.RefundBuilding(buildingPrefab.GetComponent<FlockObject>());
    }

    /// <summary>
    /// Swaps the house of the chosen duck to the stored prefab and marks a choice as made. Find
    /// expects exactly the house assigned to that duck id.
    /// </summary>
    private void HousePicked(Duck duck)
    {
        Co.WaitOneFrame()
            .Then(() => TheFlockManager.instance.ResetState());

        TryFindSpawnedBuildings<HouseFlockObject>(out var houseFlockObjects);
        houseFlockObjects
            .Find(x => x.assignedDuck && x.assignedDuck.GetDuck().id == duck.id).ChangeHouse(buildingPrefab);
        selectedDuckChooserOption = true;
    }

    /// <summary>
    /// Static upgrade for a single-purchase object, used outside the menu. The level cap here is
    /// the number of defined levels. Example: with 3 levels, level 2 becomes 3 and itemLevels[2] is
    /// built, while level 3 stays and rebuilds itemLevels[2]. Multi-buy objects are refused with an
    /// error log.
    /// </summary>
    public static void UpgradeFlockObject(FlockObject flockObject, bool focusCamera = true)
    {
        if (flockObject.linkedFlockData.canPurchaseMany == false)
        {
            var level = flockObject.GetLevel(true);
            var maxLevel = flockObject.linkedFlockData.itemLevels.Length;

            if (level < maxLevel)
            {
                flockObject.IncrementLevel();
                level++;
            }

            GameObject upgradedBuilding = flockObject.linkedFlockData.itemLevels[level - 1].flockObjectPrefab;

            TheFlockManager.instance.constructionManager.BuildingUpgrade(flockObject.gameObject, upgradedBuilding,
                level, false, focusCamera);

            FlockObject.SaveFlockObjects();
        }
        else
        {
            Debug.LogError("Cant upgrade a many building this way");
        }
    }

    /// <summary>
    /// Returns the first spawned object linked to the definition. The out value is null when none
    /// matches.
    /// </summary>
    public static bool TryFindSpawnedBuilding(FlockObjectScriptable flockObjectScriptable,
        [CanBeNull] out FlockObject foundFlockObject)
    {
        foundFlockObject = null;
        foreach (FlockObject flockObject in TheFlockManager.instance.constructionManager.spawnedFlockObjects)
        {
            if (flockObject.linkedFlockData == flockObjectScriptable)
            {
                foundFlockObject = flockObject;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Collects spawned objects whose runtime type is exactly T, so subclasses of T are not
    /// included. With ignoreConstruction, objects with an active building site are skipped. Returns
    /// whether any were found.
    /// </summary>
    public static bool TryFindSpawnedBuildings<T>(out List<T> foundFlockObject, bool ignoreConstruction = false)
    {
        foundFlockObject = new List<T>();
        foreach (object flockObject in TheFlockManager.instance.constructionManager.spawnedFlockObjects)
        {
            if (flockObject.GetType() == typeof(T))
            {
                if (!ignoreConstruction || !((FlockObject)flockObject).isBuildingSiteActive)
                {
                    foundFlockObject.Add((T)flockObject);
                }
            }
        }

        return foundFlockObject.Count > 0;
    }

    /// <summary>
    /// Running scroll animation, kept so a new snap can stop it first.
    /// </summary>
    private Co.Routine scrollAnimation;

    /// <summary>
    /// Scroll the list to target
    /// </summary>
    public void SnapTo(RectTransform target)
    {
        // Fewer than five rows do not scroll, so there is nothing to snap.
        if (contentItems.Count < 5)
        {
            return;
        }

        // Forces layout so the row positions read below reflect the latest sorting and sizing.
        Canvas.ForceUpdateCanvases();

        var content = contents.GetComponent<RectTransform>();
        // Vertical distance from the content origin down to the target row in scroll view space,
        // minus 300 so the row lands below the top edge. It is then clamped to the scrollable
        // range. Example: distance 1000, content height 1732 and viewport 600 give 700, which lies
        // within 0 to 1132.
        float targetY = (scrollRect.transform.InverseTransformPoint(content.position).y -
                         scrollRect.transform.InverseTransformPoint(target.position).y);
        targetY -= 300;

        float maxScroll = content.sizeDelta.y - scrollRect.viewport.rect.height;
        targetY = targetY.Clamp(0, maxScroll);

        // Animates from the current offset over 0.2 s with easing. The x component is set to 0,
        // and velocity is zeroed at the end so inertia does not move the list afterwards.
        var startY = content.anchoredPosition.y;
        scrollAnimation?.Stop();
        scrollAnimation = Co.Animate(.2f,
                f => { content.anchoredPosition = Vector2.up * Mathf.Lerp(startY, targetY, f); },
                Co.Ease.InOut)
            .Then(() => scrollRect.velocity = default);
    }
}
