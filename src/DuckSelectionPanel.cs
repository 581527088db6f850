/*
 * Lists the flock's ducks as instantiated item prefabs. Populate rebuilds the list sorted by total
 * level, links the items into a circular previous/next chain, and sets the inside-navigation
 * targets. The other public methods forward meal and inventory changes to the matching items.
 * TogglePickButtons animates the panel, highlight and scroll widths between collapsed and expanded
 * sizes. Debug mode swaps in generated ducks and lets the inspector's expanded flag drive the
 * toggle.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Linq;
using System.Collections.Generic;
using Sirenix.Utilities;
using Mivoza;

public class DuckSelectionPanel : MonoBehaviour
{
    public GameObject duckListItemPrefab;
    public GameObject highlight;
    public RectTransform scrollRect;
    public RectTransform duckListParent;

    public bool useMainDuck;
    
    [Header("Debug Mode")]
    public bool debugMode;
    public DuckSelectionPanelContext debugContext;
    public bool expanded;

    /// <summary>
    /// Last expanded value that was applied; Update compares against it so the toggle runs once per
    /// change.
    /// </summary>
    private bool expandedDebug;
    private const int collapsedWidth = 448;
    private const int expandedWidth = 605;
    private const int collapsedScrollRectWidth = 340;
    private const int expandedScrollRectWidth = 500;
    /// <summary>
    /// Refers to the profile's flock list from Awake unless debug data replaces it.
    /// </summary>
    private List<Duck> ducks;
    private List<DuckSelectionPanelDuck> duckSelectionPanelDucks;
    private InsideNavigation insideNavigation;
    /// <summary>
    /// When false, Populate defers its rebuild by one frame so that Awake has set up the lists
    /// first.
    /// </summary>
    private bool baseDataCreated;

    public enum DuckSelectionPanelContext
    {
        Inventory,
        PreTrainingGame,
        PreRace,
        Cooking
    }

    void Awake()
    {
        ducks = SaveData.profile.flockDucks;
        duckSelectionPanelDucks = new List<DuckSelectionPanelDuck>();
        // The panel starts at its collapsed width.
        GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, collapsedWidth);
        insideNavigation = GetComponent<InsideNavigation>();
        insideNavigation.defaultNavigationTarget = GetComponent<Selectable>();
        baseDataCreated = true;
    }

    void Start() {

        highlight.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, collapsedWidth);

        if (debugMode) {
            ducks = GetDebugDucks();
            // In debug mode a pick only logs the name, and item clicks are ignored.
            Populate(debugContext, (duck, panelDuckAvatar) => { Debug.Log($"Picked {duck.name}!"); }, (_, _, _) => { });
        }
    }

    void Update() {

        // Names are compared rather than references, so any selected object with the panel's
        // Selectable name shows the highlight.
        highlight.SetActive(
            EventSystem.current != null &&
            EventSystem.current.currentSelectedGameObject != null &&
            insideNavigation.defaultNavigationTarget != null &&
            EventSystem.current.currentSelectedGameObject.name == insideNavigation.defaultNavigationTarget.name);

        if (!debugMode) {
            return;
        }
        if (expanded != expandedDebug) {
            TogglePickButtons(expanded);
            expandedDebug = expanded;
        }
    }

    public void Populate(DuckSelectionPanelContext context, Action<Duck, GameObject> onPickAction, Action<Duck, GameObject, DuckSelectionPanelDuck.InventoryDisplayItem> onItemClick)
    {
        // Destroy is deferred to the end of the frame; duckSelectionPanelDucks is cleared
        // when the list is rebuilt below.
        foreach (Transform child in duckListParent) {
            Destroy(child.gameObject);
        }

        // Captured by the lambda below; each item receives its position in the sorted order.
        int index = 0;

        Action method = () => {
            duckSelectionPanelDucks.Clear();
            // Highest level first, e.g. levels 12, 30 and 7 give 30, 12, 7; OrderByDescending is
            // stable, so ties keep profile order.
            ducks.OrderByDescending(x => x.stats.GetTotalLevel())
                 .ForEach(duck => {
                    GameObject duckPanel = Instantiate(duckListItemPrefab, duckListParent);
                    if (context == DuckSelectionPanelContext.Cooking) {
                        duckPanel.GetComponent<DuckSelectionPanelDuck>().PopulateForCooking(duck, index, context, onPickAction, onItemClick, useMainDuck);
                    } else {
                        duckPanel.GetComponent<DuckSelectionPanelDuck>().Populate(duck, index, context, onPickAction, onItemClick, useMainDuck);
                    }
                    duckSelectionPanelDucks.Add(duckPanel.GetComponent<DuckSelectionPanelDuck>());
                    index++;
                });
            // The links wrap around: with three items, item 0's previous is item 2 and item 2's
            // next is item 0; a single item links to itself.
            for (int i = 0; i < duckSelectionPanelDucks.Count; i++) {
                duckSelectionPanelDucks[i].previousDuck = i == 0
                    ? duckSelectionPanelDucks[duckSelectionPanelDucks.Count - 1]
                    : duckSelectionPanelDucks[i - 1];
                duckSelectionPanelDucks[i].nextDuck = i == duckSelectionPanelDucks.Count - 1
                    ? duckSelectionPanelDucks[0]
                    : duckSelectionPanelDucks[i + 1];
                duckSelectionPanelDucks[i].InitialiseNavigation(context);
            }
            insideNavigation.defaultNavigationTarget = GetComponent<Selectable>();
            // Set from the first entry when the list is not empty.
            if (duckSelectionPanelDucks.Count > 0) {
                insideNavigation.innerNavigationTarget = duckSelectionPanelDucks[0].GetNavigationTarget(false);
            }
        };

        if (!baseDataCreated) {
            Co.WaitOneFrame().Then(() => {
                method.Invoke();
            });
        } else {
            method.Invoke();
        }

        // For one second the AdditionalScroll child's scrollbar value is set to 0.
        Co.DoForDuration(1f, () => {
            GetComponentInChildren<AdditionalScroll>().GetComponent<Scrollbar>().value = 0;
        });
    }

    /// <summary>
    /// Unlike Populate, this keeps profile order, clears synchronously and builds no navigation
    /// links or targets.
    /// </summary>
    public void PopulateForTrainingGame(Duck.Skill skill, Action<Duck, GameObject> onPickAction, Action<Duck, GameObject, DuckSelectionPanelDuck.InventoryDisplayItem> onItemClick) {
        foreach (Transform child in duckListParent) {
            Destroy(child.gameObject);
        }

        duckSelectionPanelDucks.Clear();

        int index = 0;

        ducks.ForEach(duck => {
            GameObject duckPanel = Instantiate(duckListItemPrefab, duckListParent);
            duckPanel.GetComponent<DuckSelectionPanelDuck>().PopulateForTrainingGame(duck, index, skill, onPickAction, onItemClick);
            duckSelectionPanelDucks.Add(duckPanel.GetComponent<DuckSelectionPanelDuck>());
            index++;
        });
    }

    public Selectable GetNavigationTarget() { return insideNavigation.defaultNavigationTarget; }
    public Selectable GetInnerNavigationTarget() { return insideNavigation.innerNavigationTarget; }

    public void TogglePickButtons(bool visible) {
        // Expanding goes from 448 to 605 wide with the scroll area going from 340 to 500;
        // collapsing goes the other way.
        int oldParentSize = visible ? collapsedWidth : expandedWidth;
        int newParentSize = visible ? expandedWidth : collapsedWidth;
        int oldScrollRectSize = visible ? collapsedScrollRectWidth : expandedScrollRectWidth;
        int newScrollRectSize = visible ? expandedScrollRectWidth : collapsedScrollRectWidth;
        Co.Ease easing = visible ? Co.Ease.EaseOut : Co.Ease.EaseIn;

        // Collapsing waits 0.2 s before shrinking, while the pick buttons below are toggled at
        // once in both directions.
        float delay = visible ? 0 : 0.2f;

        Co.Wait(delay).Animate(0.2f, f => {
            RectTransform parentRect = GetComponent<RectTransform>();
            parentRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, f.Lerp(oldParentSize, newParentSize));

            // The highlight is given the same width as the panel.
            highlight.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, f.Lerp(oldParentSize, newParentSize));

            scrollRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, f.Lerp(oldScrollRectSize, newScrollRectSize));
        }, easing);

        duckSelectionPanelDucks.ForEach(duck => {
            duck.TogglePickButton(visible);
        });
    }

    public void UpdateMealEffectPreviews(Meal meal) {
        duckSelectionPanelDucks.ForEach(duck => {
            duck.UpdateMealEffectPreview(meal);
        });
    }

    public void ResetMealEffectPreviews() {
        duckSelectionPanelDucks.ForEach(duck => {
            duck.ResetMealEffectPreview();
        });
    }

    public void ApplyMealEffectToDuck(Duck duck, float newEnergy, float newHunger) {
        // First throws InvalidOperationException when no item has this duck's id.
        DuckSelectionPanelDuck panel = duckSelectionPanelDucks.First(panelDuck => panelDuck.duck.id == duck.id);
        panel.ApplyMealEffect(newEnergy, newHunger);
    }

    public void UpdateInventoryItems(Duck duck, Material material, InventoryItem item)
    {
        duckSelectionPanelDucks.ForEach(x => { 
            // Matches by == on the duck, while the overload below matches by id.
            if (x.duck == duck)
                x.UpdateInventorySection(material, item);
        });
    }

    public void UpdateInventoryItems(int duckId, Material material, InventoryItem item)
    {
        duckSelectionPanelDucks.ForEach(duckPanel => {
            if (duckPanel.duck.id == duckId) {
                // The appearance slot for the item's type gets a new instance, and the avatar is
                // refreshed before the item's inventory section is updated.
                if (item is Hat) {
                    duckPanel.duck.appearance.hat = new Hat();
                } else if (item is Costume) {
                    duckPanel.duck.appearance.costume = new Costume();
                } else if (item is Shoe) {
                    duckPanel.duck.appearance.shoe = new Shoe();
                }
                
                duckPanel.duckAvatarWithCamera.GetComponentInChildren<Avatar>().SetAppearance(duckPanel.duck.appearance);
                duckPanel.UpdateInventorySection(material, item);
            }
        });
    }

    public void UseDebugDuckData() {
        // Takes effect on the next Populate call.
        ducks = GetDebugDucks();
    }

    private List<Duck> GetDebugDucks() {
        // Eight ducks with random stats and appearances; some names repeat, so names cannot tell
        // them apart.
        return new List<Duck> {
            new Duck { name = "Jerry", stats = Duck.Stats.RandomStats(30, 20), appearance = Duck.Appearance.RandomAppearance() },
            new Duck { name = "Terry", stats = Duck.Stats.RandomStats(30, 20), appearance = Duck.Appearance.RandomAppearance() },
            new Duck { name = "Tom", stats = Duck.Stats.RandomStats(30, 20), appearance = Duck.Appearance.RandomAppearance() },
            new Duck { name = "Patricia", stats = Duck.Stats.RandomStats(30, 20), appearance = Duck.Appearance.RandomAppearance() },
            new Duck { name = "Zeus", stats = Duck.Stats.RandomStats(30, 20), appearance = Duck.Appearance.RandomAppearance() },
            new Duck { name = "Jerry", stats = Duck.Stats.RandomStats(30, 20), appearance = Duck.Appearance.RandomAppearance() },
            new Duck { name = "Jerry", stats = Duck.Stats.RandomStats(30, 20), appearance = Duck.Appearance.RandomAppearance() },
            new Duck { name = "Liana", stats = Duck.Stats.RandomStats(30, 20), appearance = Duck.Appearance.RandomAppearance() }
        };
    }
}
