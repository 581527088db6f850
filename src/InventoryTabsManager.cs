/*
 * Shows the player's inventory as a grid of item displays split into tabs, and drives controller
 * navigation through it. InsideNavigation lets a Select press on one selectable move focus to an
 * inner one, and a Cancel press return it, while optionally nudging a scrollbar until the focused
 * element fits the scroll area. In InventoryTabsManager, each tab maps to a set of item types.
 * Opening a tab destroys the current displays, builds one display per matching inventory item,
 * sorts them and fades them in. Every frame, Update reconciles the displays with current inventory
 * counts. The shared scrollContents list holds display order, sibling order and the source of the
 * four-column navigation links that SortChanged rebuilds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Mivoza;
using static Mivoza.Co;

public class InsideNavigation : MonoBehaviour {
    /// <summary>
    /// When true, AdjustScroll runs on every frame in which focus is inside.
    /// </summary>
    public bool useAutoScroll;
    public ScrollRect scrollRect;

    /// <summary>
    /// Update does nothing until both this and innerNavigationTarget are assigned.
    /// </summary>
    [HideInInspector]
    public Selectable defaultNavigationTarget;
    
    [HideInInspector]
    public Selectable innerNavigationTarget;

    /// <summary>
    /// Set when Select is pressed while the default target is focused, and cleared by Cancel.
    /// </summary>
    bool navigatingInside;
    private void Start() {
        navigatingInside = false;
    }

    void Update() {
        if (!defaultNavigationTarget || !innerNavigationTarget)
            return;

        // The Cancel and Select checks both run in the same frame, so a frame with both presses
        // can leave focus inside again.
        if (navigatingInside && GameInputManager.GetKeyDown(GameInputManager.Control.Cancel)) {
            navigatingInside = false;
            defaultNavigationTarget.Select();
        }

        if (EventSystem.current.currentSelectedGameObject == defaultNavigationTarget.gameObject && GameInputManager.GetKeyDown(GameInputManager.Control.Select)) {
            navigatingInside = true;
            innerNavigationTarget.Select();
        }

        if (navigatingInside && useAutoScroll)
            AdjustScroll();
    }

    Routine scrollMovement;
    /// <summary>
    /// Sorting the four world corners by descending y puts a top corner at index 0 and a bottom
    /// corner at ^1, so the checks compare top edges and bottom edges. A routine starts only when
    /// the selection pokes out above or below the scroll rect and no earlier one is still running.
    /// </summary>
    void AdjustScroll() {
        Vector3[] selectionCorners = new Vector3[4];
        Vector3[] scrollBounds = new Vector3[4];
        EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>().GetWorldCorners(selectionCorners);
        scrollRect.GetComponent<RectTransform>().GetWorldCorners(scrollBounds);
        selectionCorners = selectionCorners.OrderByDescending(corner => corner.y).ToArray();
        scrollBounds = scrollBounds.OrderByDescending(corner => corner.y).ToArray();
        // The scrollbar comes from the AdditionalScroll child, not from scrollRect itself.
        var scrollbar = GetComponentInChildren<AdditionalScroll>().GetComponent<Scrollbar>();
        if (selectionCorners[0].y > scrollBounds[0].y || selectionCorners[^1].y < scrollBounds[^1].y)
            if (scrollMovement == null || !scrollMovement.running) {
                // The first delegate measures the corners again on each call and reports true once
                // the selection lies fully inside the bounds. The second delegate steps the
                // scrollbar by 0.05. Its sign uses the outer selectionCorners taken before the
                // routine started, so the direction stays fixed while the routine runs.
                scrollMovement = DoUntil(
                    () => {
                        Vector3[] selectionCorners = new Vector3[4];
                        Vector3[] scrollBounds = new Vector3[4];
                        EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>().GetWorldCorners(selectionCorners);
                        scrollRect.GetComponent<RectTransform>().GetWorldCorners(scrollBounds);
                        selectionCorners = selectionCorners.OrderByDescending(corner => corner.y).ToArray();
                        scrollBounds = scrollBounds.OrderByDescending(corner => corner.y).ToArray();
                        return selectionCorners[0].y <= scrollBounds[0].y && selectionCorners[^1].y >= scrollBounds[^1].y;
                    },
                    () => scrollbar.value += .05f * Mathf.Sign(scrollRect.transform.position.y - selectionCorners[0].y)
                );
            }
    }
}

public class InventoryTabsManager : MonoBehaviour
{
    public InventoryUIManager inventoryUIManager;
    public enum InventoryUITab {
        All,
        Materials,
        Special,
        Costumes,
        Hats,
        Shoes,
        Meals
    }

    [Serializable]
    public class Tab
    {
        /// <summary>
        /// Chooses which type set the types property returns.
        /// </summary>
        public InventoryUITab tabType;
        public Transform transform;
        public Color colour;
        /// <summary>
        /// Builds a new array on every read, and matching uses exact runtime types. All gives the
        /// eleven listed types, but in the dye shop, read through the static
        /// InventoryUIManager.instance, it gives only Costume, Hat and Shoe. Any tab value without
        /// a branch returns null, which CreateInventoryList treats as no type filter.
        /// </summary>
        public Type[] types {
            get {
                Type[] _allTypes = {
                    typeof(Costume), typeof(Hat), typeof(Shoe), typeof(MaterialItem),
                    typeof(Fish), typeof(Crop), typeof(Seed), typeof(SpecialItem),
                    typeof(CurrencyItem), typeof(AbilityItem), typeof(Meal)
                };
                if(tabType == InventoryUITab.All) {
                    if (InventoryUIManager.instance.isDyeShop)
                    {
                        Type[] _hatsCostumeShoes = { typeof(Costume), typeof(Hat), typeof(Shoe) };
                        return _hatsCostumeShoes;
                    }
                    else
                        return _allTypes;
                }
                
                else if (tabType == InventoryUITab.Materials){
                    Type[] _tabTypes = {
                        typeof(MaterialItem), typeof(Crop), typeof(Fish), typeof(Seed)
                    };
                    return _tabTypes;
                }
                    
                else if (tabType == InventoryUITab.Special){
                    Type[] _tabTypes = {
                        typeof(SpecialItem), typeof(CurrencyItem), typeof(AbilityItem)
                    };
                    return _tabTypes;
                }
                    
                else if (tabType == InventoryUITab.Costumes){
                    Type[] _tabTypes = {
                        typeof(Costume)
                    };
                    return _tabTypes;
                }
                    
                else if (tabType == InventoryUITab.Hats){
                    Type[] _tabTypes = {
                        typeof(Hat)
                    };
                    return _tabTypes;
                }
                    
                else if (tabType == InventoryUITab.Shoes){
                    Type[] _tabTypes = {
                        typeof(Shoe)
                    };
                    return _tabTypes;
                }
                    
                else if (tabType == InventoryUITab.Meals){
                    Type[] _tabTypes = {
                        typeof(Meal)
                    };
                    return _tabTypes;
                }
                else
                    return null;
            }
        }    
    }
    public Tab[] tabs;

    public Tab GetTab(InventoryUITab tabType) {
        // First throws InvalidOperationException when no entry in tabs has the requested type.
        return tabs.First(t => t.tabType == tabType);
	}

    [Space(10)]
    public GameObject scrollObject;
    public GameObject inventoryItemPrefab;
    public DropdownMivoza sortingDropdown;
    /// <summary>
    /// Used only for the row count in RefreshContentSize. Navigation in SortChanged uses a fixed
    /// four columns.
    /// </summary>
    public int inventoryItemWidth;
    public Sprite sampleSprite;

    public ButtonMivoza useButton;
    public ButtonMivoza firstMenu;

    public List<ButtonMivoza> menuButtons;

    /// <summary>
    /// Displays currently shown. After SortChanged, each one's index equals its sibling index in
    /// the grid.
    /// </summary>
    [HideInInspector] public List<ItemDisplay> scrollContents;

    public GameObject scrollBarVertical;
    /// <summary>
    /// FormerlySerializedAs keeps values that were saved under the old field name.
    /// </summary>
    [FormerlySerializedAs("diabledScrollbBar")] public GameObject disabledScrollbBar;
  
    /// <summary>
    /// Starts at All, the enum's first value, and CreateTab skips a tab equal to it. Outside the
    /// dye shop, Start opens Materials first, so the later CreateTab(All) is not skipped.
    /// </summary>
    InventoryUITab currentTab;
    ButtonMivoza currentMenuTab;
    AdditionalScroll additionalScroll;
    Toggle[] dropDownToggles;

    /// <summary>
    /// Normal becomes ItemUse through UseButtonPressed, or DuckEdit through EnteredDuckEdit. A
    /// Cancel press in Update leaves either of these before it would close the inventory.
    /// </summary>
    public enum State {
        Normal,
        ItemUse,
        DuckEdit
    }

    public State state;

    GameObject internalSelectedObject;

    /// <summary>
    /// Collects the list and child components that Start and the tab methods use.
    /// </summary>
    private void Awake() {
        scrollContents = new List<ItemDisplay>();
		additionalScroll = GetComponentInChildren<AdditionalScroll>();
        state = State.Normal;
        scrollRect = GetComponentInChildren<ScrollRect>();
    }
    private void Start()
    {
        currentMenuTab = firstMenu;

        // The option indices 0, 1 and 2 match the quantity, type and name branches in SortChanged.
        sortingDropdown.Init(new[]{("Quantity", new Action(() => {SortChanged(0);})), ("Type", new Action(() => {SortChanged(1);})),
            ("Name", new Action(() => { SortChanged(2); }))},
            0);

        foreach (var tab in tabs) {
            // A foreach variable is fresh on each iteration, so each listener opens its own tab.
            tab.transform.GetComponentInChildren<ButtonMivoza>().onClick.AddListener(() => CreateTab(tab.tabType));
        }

        if(!inventoryUIManager.isDyeShop)
            CreateTab(InventoryUITab.Materials);
        
        // After one frame the All tab is built and linked to the menu tab, so that moving right
        // from the tab button enters the grid.
        WaitOneFrame().Then(() => {
            CreateTab(InventoryUITab.All);
            
            if (scrollContents.Count > 0) {
                scrollContents[0].GetComponent<ButtonMivoza>().SetSelectOnLeft(currentMenuTab);
                currentMenuTab.SetSelectOnRight(scrollContents[0].GetComponent<ButtonMivoza>());
            }

            // Ten frames later, the first display is selected, or the one matching focusItem.
            // Costumes match on id and customTextureId, and other items on runtime type and id.
            // First throws if focusItem is set but no display matches.
            WaitForFrames(10).Then(() => {
                if (scrollContents.Count == 0)
                    return;
                
                var selectOption = scrollContents[0];
                
                if (focusItem != null) {
                    selectOption = scrollContents.First(i => {
                        if (i.item is Costume thisCostume && focusItem is Costume otherCostume)
                            return thisCostume.id == otherCostume.id &&
                                   thisCostume.customTextureId == otherCostume.customTextureId;
                        
                        return i.item.GetType() == focusItem.GetType() && i.item.id == focusItem.id;
                    });
                }

                inventoryUIManager.InventoryItemClicked(selectOption);
                
                selectOption.GetComponent<ButtonMivoza>().Select();
            });
        });
    }

    void Update()
    {
        // Cancel is ignored while a dropdown is open, but the Inventory key is not.
        if (!Tutorial.showTutorial) {
            if ((GameInputManager.GetKeyDown(GameInputManager.Control.Cancel) && !DropdownMivoza.openDropdown) || GameInputManager.GetKeyDown(GameInputManager.Control.Inventory))
            {                
                if (GameInputManager.GetKeyDown(GameInputManager.Control.Cancel) && state == State.ItemUse) {
                    // In ItemUse, UseButtonPressed toggles the state back to Normal.
                    UseButtonPressed();
                }
                else if (GameInputManager.GetKeyDown(GameInputManager.Control.Cancel) && state == State.DuckEdit) {
                    state = State.Normal;
                    useButton.Select();
                }
                else {
                    inventoryUIManager.Close();
                }
            }                
        }

        // Runs on every frame, so inventory changes appear without reopening the tab.
        RefreshGridView(currentTab);
    }

    public void SnapTo(RectTransform target) {
        // With fewer than five displays, no scrolling is done.
        if (scrollContents.Count < 5) {
            return;
        }

        // Forces the layout to be rebuilt first, so the positions read below are current.
        Canvas.ForceUpdateCanvases();

        RectTransform content = scrollObject.GetComponent<RectTransform>();
        // This is the vertical distance from the content pivot down to the target, in scroll-rect
        // space. After subtracting 300 it is clamped to the scrollable range. For example, a
        // distance of 800 with content 1200 and a viewport of 600 gives 500, which lies within [0,
        // 600].
        float targetY = scrollRect.transform.InverseTransformPoint(content.position).y - scrollRect.transform.InverseTransformPoint(target.position).y;
        targetY -= 300;
        float viewSize = content.sizeDelta.y - scrollRect.viewport.rect.height;
        targetY = targetY.Clamp(0, viewSize);
        float startY = content.anchoredPosition.y;
        
        // Stops any earlier snap, so only one animation moves the content at a time.
        scrollAnimation?.Stop();
        scrollAnimation = Co.Animate(.2f, f => {
            // Writing Vector2.up times the value also sets the x anchor position to 0.
            content.anchoredPosition = Vector2.up * Mivoza.ExtensionMethods.Lerp(f, startY, targetY);
        }, Ease.InOut);
    }
    
    public void EnteredDuckEdit() {
        Debug.Log("ENTER CLICKED");
        // DuckEdit can be entered only from Normal.
        if (state == State.Normal)
            state = State.DuckEdit;
    }

    public void UseButtonPressed()
    {
        // Normal becomes ItemUse. Both ItemUse and DuckEdit become Normal.
        state = state == State.Normal ? State.ItemUse : State.Normal;
        inventoryUIManager.UseButtonClicked();
    }

    public void CreateTab(InventoryUITab newTab) {
        
        // Reselecting the open tab keeps its displays and does not rebuild them.
        if (currentTab == newTab)
            return;

        // OpenTab only adds displays, so the old ones are destroyed here first.
        scrollContents.ForEach(x => Destroy(x.gameObject));
        scrollContents = new List<ItemDisplay>();
        
        OpenTab(newTab);
        RefreshContentSize();

        if (scrollContents.Count > 0) {
            var firstItem = scrollContents[0].item;

            // When the first item is an EquippableItem or a Meal, the click and navigation links
            // wait five frames, and then focus moves to the tab button without a sound. Otherwise
            // they happen at once and focus is left as it is.
            if (firstItem is EquippableItem || firstItem is Meal) {
                WaitForFrames(5).Then(() => {
                    inventoryUIManager.InventoryItemClicked(scrollContents[0], false);
                    
                    scrollContents[0].GetComponent<ButtonMivoza>().SetSelectOnLeft(currentMenuTab);
                    currentMenuTab.SetSelectOnRight(scrollContents[0].GetComponent<ButtonMivoza>());
                    currentMenuTab.SelectWithoutSound();
                });
            }
            else {
                inventoryUIManager.InventoryItemClicked(scrollContents[0], false);
                
                scrollContents[0].GetComponent<ButtonMivoza>().SetSelectOnLeft(currentMenuTab);
                currentMenuTab.SetSelectOnRight(scrollContents[0].GetComponent<ButtonMivoza>());   
            }    
        }
        else {
            // An empty tab clears the large item display.
            inventoryUIManager.itemLargeDisplay.EmptyUI();
        }
	}

    private void RefreshContentSize() {
        // Float division runs before CeilToInt, so a partial last row is counted: 9 items at
        // width 4 gives 3 rows.
        int currentRows = Mathf.CeilToInt(scrollContents.Count / (float)inventoryItemWidth);
        // Row height is cell height plus spacing. For example, 3 rows with a cell of 100 and
        // spacing of 10 make 330. The content height is then set to 580, and the test height of
        // 470 is not above 500, so the slider is not interactable.
        GridLayoutGroup scrollContentLayout = scrollObject.GetComponent<GridLayoutGroup>();
        float contentHeight = scrollContentLayout.cellSize.y + scrollContentLayout.spacing.y;
        RectTransform scrollObjectTransform = scrollObject.GetComponent<RectTransform>();
        float height = contentHeight * currentRows + 140f; 
        scrollObjectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, contentHeight * currentRows + 250f);
        
        additionalScroll.slider.interactable = height > 500;

        // Co.DoForDuration keeps setting the slider value to 0 for a duration of 1.
        Co.DoForDuration(1, () => {
            additionalScroll.slider.value = 0;
        });

        // The real scrollbar shows only with more than 16 displays, and the disabled one shows
        // whenever the real one is hidden.
        scrollBarVertical.SetActive(scrollContents.Count > 16);
        disabledScrollbBar.SetActive(!scrollBarVertical.activeSelf);
    }

    public void OpenTab(InventoryUITab tabType) {
        currentTab = tabType;
        
        // Every tab is sent to the front of the sibling order, then the chosen tab goes last, so
        // it draws on top of the others.
        foreach (var done in tabs) {
            done.transform.SetAsFirstSibling();
        }

        var targetTab = GetTab(tabType);
        targetTab.transform.SetAsLastSibling();
        currentMenuTab = targetTab.transform.GetComponentInChildren<ButtonMivoza>();

        // The title reads "All items" for All, and the enum name for other tabs.
        tabTitle.text = tabType.ToString() + (tabType == InventoryUITab.All ? " items" : "");
        tabTitle.color = targetTab.colour;
        
        CreateGridView(targetTab.types);
    }

    public void RefreshGridView(InventoryUITab tabType) {
        RefreshGridView(GetTab(tabType).types);
    }

    /// <summary>
    /// Unlike CreateTab, this rebuilds even when the tab is already open. It defaults to All.
    /// </summary>
    public void HardRefreshGridView(InventoryUITab tabType = InventoryUITab.All) {
        scrollContents.ForEach(x => Destroy(x.gameObject));
        scrollContents = new List<ItemDisplay>();
        
        OpenTab(tabType);
        RefreshContentSize();
    }

    List<InventoryItem> CreateInventoryList(IEnumerable<Type> itemTypes) {
        // Keeps items whose exact runtime type is listed, or every item when itemTypes is null. It
        // drops TrophyItem and any item with a count of zero.
        var allItems = Inventory.GetItems().Where(x => (itemTypes == null || itemTypes.Contains(x.GetType())) &&
                                                   x.GetType() != typeof(TrophyItem) && Inventory.GetCount(x) != 0)
            .ToList();

        // The dye shop keeps only Hats and Costumes with an id of at most 23, so Shoes are dropped
        // even though the All tab lists them there.
        if (inventoryUIManager.isDyeShop) {
            allItems = allItems.Where(item => {
                if (item is Hat hat && hat.id <= 23)
                    return true;
                
                if (item is Costume costume && costume.id <= 23)
                    return true;

                return false;
            }).ToList();
        }

        return allItems;
    }

    /// <summary>
    /// Matches displays to items by reference. It updates those found, creates displays for new
    /// items, and destroys any display whose item no longer appears. AnimalItem entries are
    /// skipped, so their displays are never counted as found and are destroyed.
    /// </summary>
    private void RefreshGridView(IEnumerable<Type> itemTypes) {
        var allItems = CreateInventoryList(itemTypes);
        List<ItemDisplay> foundItems = new List<ItemDisplay>();
        List<ItemDisplay> createdItems = new List<ItemDisplay>();

        bool changed = false;

        foreach (InventoryItem item in allItems) {
            if (item is AnimalItem)
                continue;

            ItemDisplay foundItemDisplay = null;
            bool itemDisplayExists = false;
            foreach (ItemDisplay existingItemDisplay in scrollContents) {
                if (existingItemDisplay.item == item)
                {
                    itemDisplayExists = true;
                    foundItemDisplay = existingItemDisplay;
                    foundItems.Add(existingItemDisplay);
                    break;
                }
            }

            if (itemDisplayExists) {
                if (Inventory.GetCount(item) <= 0) {
                    scrollContents.Remove(foundItemDisplay);
                    Destroy(foundItemDisplay.gameObject);
                    
                    print("Destroying item: " + item.name);
                }
                else
                    foundItemDisplay.UpdateItem(item);
            }
            else {
                var createdItem = CreateItem(item);
                foundItems.Add(createdItem);
                createdItems.Add(createdItem);
                // A new display triggers a resize below, but only when an item is already
                // selected.
                changed = true;
            }
        }

        // New displays stay invisible until their icon has arrived, then fade in over 0.2.
        foreach (var createdItemDisplay in createdItems) {
            createdItemDisplay.GetComponent<CanvasGroup>().alpha = 0;
            
            var waitForSprite = WaitUntil(() => !createdItemDisplay.isWaitingForSprite).Animate(.2f, f => {
                createdItemDisplay.GetComponent<CanvasGroup>().alpha = f;
            });
            
            fadeIns.Add(waitForSprite);
        }
        
        createdItems.Clear();
        
        //check if the item count is now 0 so remove items
        foreach (var itemDisplay in scrollContents.Where(itemDisplay => foundItems.Any(f => f.item == itemDisplay.item) == false).ToList())
        {
            print("Destroying item: " + itemDisplay.item.name);
            scrollContents.Remove(itemDisplay);
            Destroy(itemDisplay.gameObject);
        }

        // With nothing left, the large display is cleared only when an item was selected.
        if (scrollContents.Count == 0) {
            if (inventoryUIManager.currentItemSelected) {
                inventoryUIManager.itemLargeDisplay.EmptyUI();
            }
            return;
        }

        //refresh the current item selected
        if (inventoryUIManager.currentItemSelected) {
            inventoryUIManager.currentItemSelected.Selected();
            // This re-sorts and relinks navigation on every frame in which an item is selected.
            SortChanged(sortingDropdown.selectedOption);

            if (changed)
                RefreshContentSize();
        }
        else if (!DuckPreviewCooking.chomping) {
            Debug.Log("Reset");
            inventoryUIManager.InventoryItemClicked(scrollContents[0]);
            scrollContents[0].GetComponent<ButtonMivoza>().SelectWithoutSound();
        }
    }

    private ItemDisplay CreateItem(InventoryItem item)
    {
        // Being parented under scrollObject lets its grid layout place the new display.
        GameObject scrollItem = Instantiate(inventoryItemPrefab, Vector3.zero, Quaternion.identity, scrollObject.transform);
        var itemDisplay = scrollItem.GetComponent<ItemDisplay>();

        itemDisplay.UpdateItem(item);

        itemDisplay.GetComponent<CanvasGroup>().alpha = 0;

        // The material path is tried first. Only when it returns false is an icon requested
        // through a callback, with the display marked as waiting. The callback checks that the
        // image still exists, since the display may be destroyed by then, and it uses sampleSprite
        // when no sprite comes back.
        if (!InventoryUIManager.TryCreateInventoryItemMaterial(item, material => itemDisplay.UpdateSprite(null, material))) {
            itemDisplay.isWaitingForSprite = true;

            item.GetIcon(sprite => {
                if (itemDisplay.image) {
                    itemDisplay.UpdateSprite(sprite ? sprite : sampleSprite);
                    itemDisplay.isWaitingForSprite = false;
                }
            });
        }

        Button button = scrollItem.GetComponent<Button>();
        // Replacing the event leaves this click handler as the only one on the button.
        button.onClick = new Button.ButtonClickedEvent();
        button.onClick.AddListener(() => inventoryUIManager.InventoryItemClicked(itemDisplay, true));

        // Callers rely on this append: CreateGridView ignores the return value and reads
        // scrollContents.
        scrollContents.Add(itemDisplay);

        return itemDisplay;
    }

    private void CreateGridView(IEnumerable<Type> itemTypes)
    {
        var allItems = CreateInventoryList(itemTypes);

        for (int z = 0; z < allItems.Count; z++)
        {
            InventoryItem item = allItems[z];
            CreateItem(item);
        }

        // Sorting happens before the fade-ins, so the stagger follows the display order.
        SortChanged(sortingDropdown.selectedOption);

        // Stops fades left from earlier builds, so they no longer drive alpha.
        foreach (var fadeInRoutine in fadeIns) {
            fadeInRoutine?.Stop();
        }
        
        for (int i = 0; i < scrollContents.Count; i++) {
            // The for variable is shared by every iteration, so each closure needs its own copy of
            // the index.
            int id = i;
            scrollContents[id].GetComponent<CanvasGroup>().alpha = 0;
            // Each fade starts 0.02 later than the one before it. For example, display 10 starts
            // after 0.2 and ends 0.2 later.
            var fadeIn = Wait(id * .02f).Animate(.2f, f => {
                scrollContents[id].GetComponent<CanvasGroup>().alpha = f;
            });
            fadeIns.Add(fadeIn);
        }
    }

    private List<Routine> fadeIns = new List<Routine>();

    public TextMeshProUGUI tabTitle;

    /// <summary>
    /// Option 0 sorts by quantity, highest first, 1 by type priority, and 2 by name. Any other
    /// value keeps the current order.
    /// </summary>
    public void SortChanged(int selectedValue)
    {
        if (!scrollContents.Any()) {
            return;
        }
            
        if (selectedValue == 0) {
            scrollContents = scrollContents.OrderByDescending(x => Inventory.GetCount(x.item)).ToList();
        }

        if (selectedValue == 1) {
            scrollContents = OrderByType(scrollContents);
        }

        if (selectedValue == 2) {
            scrollContents = scrollContents.OrderBy(x => x.item.name).ToList();
        }

        // Sibling order drives the grid layout, so it has to match the sorted list.
        for (int i = 0; i < scrollContents.Count; i++) {
            scrollContents[i].gameObject.transform.SetSiblingIndex(i);
        }

        var currentRow = 0;
        var currentColumn = 0;

        ButtonMivoza previuosSelectable = null;
        var firstRow = true;

        // Links assume four columns. The display above index i is at i minus 4: index 6 is row 1,
        // column 2, and links up to index 2. Column 0 links left to the menu tab, and column 3
        // links right to the use button. The dropdown's down link ends on the last display of the
        // first row.
        foreach (var itemDisplay in scrollContents) {
            var currentSelectable = itemDisplay.GetComponent<ButtonMivoza>();
            
            if (firstRow) {
                currentSelectable.SetSelectOnUp(sortingDropdown.buttonMivoza);
                sortingDropdown.buttonMivoza.SetSelectOnDown(currentSelectable);
            }

            if (currentRow > 0) {
                var otherSelectable = scrollContents[(currentRow - 1) * 4 + currentColumn].GetComponent<ButtonMivoza>();
                
                currentSelectable.SetSelectOnUp(otherSelectable);
                otherSelectable.SetSelectOnDown(currentSelectable);
            }

            if (currentColumn == 0) {
                currentSelectable.SetSelectOnLeft(currentMenuTab);                
            }
            else if (previuosSelectable != null) {
                if (currentColumn == 3) {
                    currentSelectable.SetSelectOnRight(useButton);
                    currentSelectable.SetSelectOnLeft(previuosSelectable);
                    previuosSelectable.SetSelectOnRight(currentSelectable);
                }
                else {
                    previuosSelectable.SetSelectOnRight(currentSelectable);
                    currentSelectable.SetSelectOnLeft(previuosSelectable);
                }
            }
            
            currentColumn++;
                
            if (currentColumn == 4) {
                currentColumn = 0;
                firstRow = false;
                currentRow++;
            }
            
            previuosSelectable = currentSelectable;
        }
        
        // A partly filled last row has its final display link right to the use button.
        if (currentColumn != 0)
            scrollContents[^1].GetComponent<ButtonMivoza>().SetSelectOnRight(useButton);
    }

    /// <summary>
    /// Hat ranks 0, then Costume, Shoe, Currency, Special, Ability, Material and Crop, up to Fish
    /// at 8. Other exact types, such as Seed and Meal, rank 9. LINQ OrderBy is stable, so displays
    /// with the same rank keep their previous order.
    /// </summary>
    private List<ItemDisplay> OrderByType(List<ItemDisplay> contents) {
        List<(ItemDisplay item, int priority)>
            itemDisplaysWithPriorities = new List<(ItemDisplay item, int priority)>();

        //assign first priorities
        foreach (ItemDisplay item in contents) {
            var priority = 9;

            Type itemType = item.item.GetType();

            if (itemType == typeof(Hat))
            {
                priority = 0;
            }
            else if (itemType == typeof(Costume))
            {
                priority = 1;
            }
            else if (itemType == typeof(Shoe))
            {
                priority = 2;
            }
            else if (itemType == typeof(CurrencyItem))
            {
                priority = 3;
            }
            else if (itemType == typeof(SpecialItem))
            {
                priority = 4;
            }
            else if (itemType == typeof(AbilityItem))
            {
                priority = 5;
            }
            else if (itemType == typeof(MaterialItem))
            {
                priority = 6;
            }
            else if (itemType == typeof(Crop))
            {
                priority = 7;
            }
            else if (itemType == typeof(Fish))
            {
                priority = 8;
            }

            itemDisplaysWithPriorities.Add((item, priority));
        }

        //order by priority
        var orderByPriority = itemDisplaysWithPriorities.OrderBy(x => x.priority);
        var orderedByPriorityList = orderByPriority.Select(x => x.item).ToList();

        return orderedByPriorityList;
    }

    /// <summary>
    /// Filled in Awake from the first ScrollRect among the children.
    /// </summary>
    ScrollRect scrollRect;

    #region DoScroll
    Routine scrollAnimation;

    Routine scrollMovement;
    /// <summary>
    /// If set before Start's delayed selection runs, the matching display is selected in place of
    /// the first.
    /// </summary>
    public InventoryItem focusItem;
    #endregion
}
