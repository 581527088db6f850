/*
 * Builds a scrollable list of duck preview rows for the race, equipped items, cooking, grades and
 * attributes screens. Each Init method picks its own prefab from previewPrefabs, stacks one row
 * per duck from the top, sizes content to fit the rows, fills sortingDropdown with sort options
 * and links gamepad navigation through ResetSelections. A single static instance is kept. Open
 * reuses it or creates and animates a new one, and Close plays an exit animation before destroying
 * it. The sort methods only renumber each preview's sortOrder and then relink navigation. The
 * initialised flag lets an Init method run once, until Clear or a Refresh method resets it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mivoza;
using Button = UnityEngine.UI.Button;

public class DuckChooser : MonoBehaviour
{
    /// <summary>
    /// Open animates only Slide and FadeSlide. Close reverses the fade for FadeSlide and shrinks
    /// the object to zero scale for Cut and Slide.
    /// </summary>
    public enum AnimationType
    {
        Cut,
        Slide,
        FadeSlide,
    }
    
    /// <summary>
    /// Holds the rows made by the current Init call. Clear and the Refresh methods destroy and
    /// empty them.
    /// </summary>
    [NonSerialized]
    List<DuckPreview> duckPreviews = new();

    /// <summary>
    /// List.Find returns null when no preview holds this duck.
    /// </summary>
    public DuckPreview GetDuckPreview(Duck duck)
    {
        return duckPreviews.Find(dp => dp.duck == duck);
    }

    public RectTransform content;
    public GameObject[] previewPrefabs;
    public DropdownMivoza sortingDropdown;

    /// <summary>
    /// Open passes this value as the opening duration. A fresh instance still has its 0.3 s default
    /// at that point.
    /// </summary>
    [NonSerialized]
    float fadeSlideDuration = 0.3f;

    [NonSerialized]
    Vector3 fadeSlideStartPosition;
    
    [NonSerialized]
    AnimationType animationType;

    /// <summary>
    /// Resting position given to Open. A FadeSlide Close starts from here.
    /// </summary>
    [NonSerialized]
    Vector3 localPosition;

    /// <summary>
    /// Set by the first Close call. It blocks later Close calls and makes SnapTo do nothing.
    /// </summary>
    [NonSerialized]
    bool closing;

    public void SetFadeSlideSettings(Vector3 startPosition, float duration)
    {
        fadeSlideDuration = duration;
        fadeSlideStartPosition = startPosition;
    }

    /// <summary>
    /// If an instance exists, it is returned unchanged and all arguments are ignored. A destroyed
    /// instance counts as absent, because a destroyed Unity Object converts to false.
    /// </summary>
    public static DuckChooser Open(Vector3 localPosition = default, AnimationType animationType = AnimationType.Cut, float height=940)
    {
        if (instance)
        {
            return instance;
        }
                
        instance = ResourcesCache.Instantiate("Duck Chooser").GetComponentInChildren<DuckChooser>();
        instance.transform.localPosition = localPosition;
        // Width is fixed at 474. Only the height varies, 940 by default.
        instance.GetComponent<RectTransform>().sizeDelta = new Vector2(474, height);
        instance.animationType = animationType;
        instance.localPosition = localPosition;

        if (animationType == AnimationType.Slide)
        {
            // Starts the panel 1080 units below its target. For example, a target y of 0 starts at
            // -1080. LerpUnclamped lets the OutElastic ease overshoot past the target and settle
            // back.
            instance.transform.SetLocalPosY(localPosition.y - 1080);
            Co.WaitOneFrame().Animate(
                0.5f,
                f =>
                {
                    instance.transform.SetLocalPosY(Mathf.LerpUnclamped(localPosition.y - 1080, localPosition.y, f));
                }
            ,Co.Ease.OutElastic);
        }

        if (animationType == AnimationType.FadeSlide)
        {
            // Alpha is zeroed now, so the panel stays invisible during the frame before the fade
            // starts.
            instance.GetComponent<CanvasGroup>().alpha = 0;
            Co.WaitOneFrame().Animate(
                instance.fadeSlideDuration,
                f =>
                {
                    // The lambda reads fadeSlideStartPosition each time it runs, not when Open is
                    // called.
                    instance.transform.localPosition = Vector3.Lerp(instance.fadeSlideStartPosition, localPosition, f);
                    instance.GetComponent<CanvasGroup>().alpha = f;
                },
                Co.Ease.InOut
            );
        }

        // Only Open sets popupMode. That makes Select close the chooser after a pick.
        instance.popupMode = true;
        return instance;
    }

    public void Close()
    {
        if (closing)
        {
            return;
        }

        closing = true;

        // The FadeSlide exit runs the opening in reverse, from the resting position back to the
        // start position while alpha goes from 1 to 0.
        if (animationType == AnimationType.FadeSlide)
        {
            Co.Animate(
                instance.fadeSlideDuration,
                f =>
                {
                    instance.transform.localPosition = Vector3.Lerp(localPosition, instance.fadeSlideStartPosition, f);
                    instance.GetComponent<CanvasGroup>().alpha = 1-f;
                },
                Co.Ease.InOut
            ).Then(
                () =>
                {
                    Destroy(gameObject);
                }
            );
        }

        else
        {
            // Every other animation type shrinks the scale from 1 to 0 over 0.3 s before the
            // object is destroyed.
            Co.Animate(
                0.3f,
                f => { instance.transform.SetScaleXYZ(1 - f); },
                Co.Ease.In
            ).Then(
                () => { Destroy(gameObject); }
            );
        }
        

        // onClose fires as soon as closing begins, before the exit animation ends and before the
        // object is destroyed.
        onClose?.Invoke();
    }

    [NonSerialized]
    public Action onClose;

    /// <summary>
    /// Set both by Awake and by Open.
    /// </summary>
    public static DuckChooser instance;

    [NonSerialized]
    ScrollRect scrollRect;

    [NonSerialized]
    bool initialised;

    [NonSerialized] 
    private Action<Duck> selectAction;
    
    /// <summary>
    /// Only InitRace stores this action.
    /// </summary>
    [NonSerialized]
    internal Action resetAction;

    /// <summary>
    /// Kept so that the Refresh methods can rebuild from the same array. InitRace does not store
    /// it.
    /// </summary>
    [NonSerialized]
    private Duck[] ducks;

    void Awake()
    {
        scrollRect = GetComponentInChildren<ScrollRect>();
        instance = this;
    }

    public DuckChooser InitRace(Duck[] ducks, Duck.Skill[] skills, Action<Duck> selectAction, bool pro= false, Action resetAction=null)
    {
        if (initialised)
        {
            return this;
        }

        initialised = true;
        this.resetAction = resetAction;
        
        this.selectAction = selectAction;
        var height = 0f;
        for (var i = 0; i < ducks.Length; i++)
        {
            var duck = ducks[i];
            // Race rows use prefab index 0 and are placed through localPosition. The other screens
            // use anchoredPosition.
            var preview = Instantiate(previewPrefabs[0], content, false).GetComponent<DuckPreviewRace>();
            preview.Init(duck, skills, i,pro);
            // Each step is the row's container height plus 20. For a 100-high container, h is 120,
            // so row 2 sits at (6, -246). Three rows give a content height of 360 + 15 = 375.
            var h = preview.container.sizeDelta.y + 20;
            preview.transform.localPosition = Vector3.down * h * i + new Vector3(6, -6);
            height += h;
            duckPreviews.Add(preview);
        }

        height += 15f;
        content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

        var sortOptions = new List<ValueTuple<string, Action>>();
        sortOptions.Add(new(
            "Recent",
            SortByRecent
        ));
        foreach (var skill in skills)
        {
            sortOptions.Add(new(
                skill.ToString(),
                () => SortBySkillPoints(skill)
            ));
            
        }
        // Energy is added after the given skills whether or not skills already contains it.
        sortOptions.Add(new(
            Duck.Skill.Energy.ToString(),
            () => SortBySkillPoints(Duck.Skill.Energy)
        ));
        
        sortingDropdown.Init(sortOptions.ToArray());
        sortingDropdown.ApplySelectedSort();
        // Sorting comes first because ResetSelections links the buttons in sortOrder.
        ResetSelections();
        return this;
    }



    /// <summary>
    /// Rebuilds from the stored ducks and selectAction. selectDuck defaults to true, so the first
    /// row is selected again.
    /// </summary>
    public void RefreshEquippedItems()
    {
        foreach(var p in duckPreviews)
        {
            Destroy(p.gameObject);
        }
        duckPreviews.Clear();
        initialised = false;
        InitEquippedItems(ducks, selectAction);
    }
    
    public DuckChooser InitEquippedItems(Duck[] ducks, Action<Duck> selectAction, bool selectDuck=true)
    {
        if (initialised)
        {
            return this;
        }

        this.ducks = ducks;
        initialised = true;
        this.selectAction = selectAction;
        var height = 0f;
        for (var i = 0; i < ducks.Length; i++)
        {
            var duck = ducks[i];
            var preview = Instantiate(previewPrefabs[1], content, false).GetComponent<DuckPreviewEquippedItems>();
            preview.Init(duck, i);
            var h = preview.container.sizeDelta.y + 20;
            // The extra -5 shifts the row's x from 6 to 1.
            preview.GetComponent<RectTransform>().anchoredPosition = Vector3.down * h * i + new Vector3(6, -6)+new Vector3(-5, 0);
            height += h;
            duckPreviews.Add(preview);
        }

        height += 15f;
        content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        
        var sortOptions = new List<ValueTuple<string, Action>>();
        sortOptions.Add(new (
            "Recent",
            SortByRecent
        ));
        sortOptions.Add(new(
            "Total Level",
            SortByTotalLevel
        ));
        
        // If the dropdown is inactive in the hierarchy, it is neither filled nor applied, and rows
        // keep their existing sortOrder.
        if (sortingDropdown.gameObject.activeInHierarchy)
        {
            sortingDropdown.Init(sortOptions.ToArray());
            sortingDropdown.ApplySelectedSort();
        }
        
        ResetSelections(selectDuck);
        return this;
    }

    /// <summary>
    /// Clear leaves ducks and selectAction in place, so a Refresh call afterwards can still rebuild
    /// the rows.
    /// </summary>
    public void Clear()
    {
        sortingDropdown.Clear();
        duckPreviews.ForEach(x => Destroy(x.gameObject));
        duckPreviews.Clear();
        initialised = false;
    }

    public DuckChooser InitCooking(Duck[] ducks, Action<Duck> selectAction, bool selectDuck=true)
    {
        if (initialised)
        {
            return this;
        }

        initialised = true;

        if (ducks.Length == 0)
        {
            // An empty list is replaced by one random duck. Storing it in ducks below makes
            // refreshes reuse that same duck.
            ducks = new[]{Duck.RandomDuck(20)};
        }

        this.ducks = ducks;
        this.selectAction = selectAction;
        var height = 0f;
        for (var i = 0; i < ducks.Length; i++)
        {
            var duck = ducks[i];
            var preview = Instantiate(previewPrefabs[2], content, false).GetComponent<DuckPreviewCooking>();
            preview.Init(duck, i);
            var h = preview.container.sizeDelta.y + 20;
            preview.GetComponent<RectTransform>().anchoredPosition = Vector3.down * h * i + new Vector3(6, -6)+new Vector3(-5, 0);
            height += h;
            duckPreviews.Add(preview);
        }

        height += 15f;
        content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        
        var sortOptions = new List<ValueTuple<string, Action>>();
        sortOptions.Add(
            new(
                "Recent",
                SortByRecent
            )
        );
        sortOptions.Add(
            new(
                "Energy",
                SortByEnergyLevel
            )
        );
        sortOptions.Add(
            new(
                "Hunger",
                SortByHunger
            )
        );
        
        if (sortingDropdown.gameObject.activeInHierarchy)
        {
            sortingDropdown.Init(sortOptions.ToArray());
            sortingDropdown.ApplySelectedSort();
        }
        
        ResetSelections(selectDuck);
        return this;
    }

    public void RefreshCooking()
    {
        foreach (var p in duckPreviews)
        {
            Destroy(p.gameObject);
        }
        
        duckPreviews.Clear();
        initialised = false;
        InitCooking(ducks, selectAction);
    }
    public void UpdateDuckPreviews(Meal meal)
    {
        // Gives the meal to every cooking preview under content, then re-sorts and scrolls back to
        // the top row.
        foreach (var preview in content.GetComponentsInChildren<DuckPreviewCooking>())
        {
            preview.SetMeal(meal);
        }
        
        // As in InitCooking, a dropdown its shop hid is not sorted through (its options can't reach it).
        if (sortingDropdown.gameObject.activeInHierarchy)
            sortingDropdown.ApplySelectedSort();
        // SnapToStart calls First(), which throws on an empty list, so at least one preview must
        // exist here.
        SnapToStart();
    }

    public void UpdateDuckPreviews(int duckId, InventoryItem item, Material material    )
    {
        print($"Poof duck id {duckId}");
        // Costume is the fallback type. Each later type check overwrites the result, so the last
        // matching check wins.
        var equipmentType = DuckPreviewEquippedItems.Equipable.Costume;
        if (item is Costume) equipmentType = DuckPreviewEquippedItems.Equipable.Costume;
        if (item is Hat) equipmentType = DuckPreviewEquippedItems.Equipable.Hat;
        if (item is Shoe) equipmentType = DuckPreviewEquippedItems.Equipable.Shoe;
        
        foreach (var preview in content.GetComponentsInChildren<DuckPreviewEquippedItems>())
        {
            // Only rows showing the duck with this id are refreshed.
            if (preview.duck.id == duckId)
            {
                preview.Refresh(equipmentType, material);
            }
        }
    }

    public DuckChooser InitGrades(Duck[] ducks, Action<Duck> selectAction)
    {
        if (initialised)
        {
            return this;
        }

        initialised = true;

        this.ducks = ducks;
        this.selectAction = selectAction;
        var height = 0f;
        for (var i = 0; i < ducks.Length; i++) 
        {
            var duck = ducks[i];
            // Grades rows use prefab index 4, while attributes rows use index 3.
            var preview = Instantiate(previewPrefabs[4], content, false).GetComponent<DuckPreviewGrades>();
            print("Initialising for " + duck.name);
            preview.Init(duck, i);
            preview.InitGrades(duck);
            var h = preview.container.sizeDelta.y + 20;
            float halfHeightPreview = h;
            Debug.Log("Half of the preview height is: " + halfHeightPreview);
            preview.GetComponent<RectTransform>().anchoredPosition = Vector3.down * h * i + new Vector3(6, -6) + new Vector3(-5, 0);
            height += h;
            duckPreviews.Add(preview);
        }

        height += 15f;
        content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        
        var sortOptions = new List<ValueTuple<string, Action>>();
        sortOptions.Add(
            new(
                "Recent",
                SortByRecent
            )
        );

            print(sortOptions);
            // Unlike the equipped items and cooking screens, this dropdown is filled even when it
            // is inactive.
            sortingDropdown.Init(sortOptions.ToArray());
            sortingDropdown.ApplySelectedSort();
            // Passing false means no row is selected automatically.
            ResetSelections(false);
        
        return this;
    }

    public DuckChooser InitAttributes(Duck[] ducks, Action<Duck> selectAction)
    {
        if (initialised)
        {
            return this;
        }

        initialised = true;

        this.ducks = ducks;
        this.selectAction = selectAction;
        var height = 0f;
        for (var i = 0; i < ducks.Length; i++)
        {
            var duck = ducks[i];
            var preview = Instantiate(previewPrefabs[3], content, false).GetComponent<DuckPreviewAttributes>();
            preview.Init(duck, i);
            var h = preview.container.sizeDelta.y + 20;
            preview.GetComponent<RectTransform>().anchoredPosition = Vector3.down * h * i + new Vector3(6, -6)+new Vector3(-5, 0);
            height += h;
            duckPreviews.Add(preview);
        }

        height += 15f;
        content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
        
        var sortOptions = new List<ValueTuple<string, Action>>();
        sortOptions.Add(
            new(
                "Recent",
                SortByRecent
            )
        );
        
        print(sortOptions);
        sortingDropdown.Init(sortOptions.ToArray());
        sortingDropdown.ApplySelectedSort();
        ResetSelections(false);
        
        
        return this;
    }

    /// <summary>
    /// Scrolls to the row with the lowest sortOrder, which the current sort placed first.
    /// </summary>
    public void SnapToStart()
    {
        SnapTo(duckPreviews.OrderBy(x => x.sortOrder).First().GetComponent<RectTransform>(), true);
    }

    public void RefreshAttributes()
    {
        foreach (var p in duckPreviews)
        {
            Destroy(p.gameObject);
        }
        
        duckPreviews.Clear();
        initialised = false;
        InitAttributes(ducks, selectAction);
    }
    
   
    public void UpdateAttributes()
    {
        foreach (var preview in content.GetComponentsInChildren<DuckPreviewAttributes>())
        {
            preview.UpdateAttributes();
        }
    }

    public Image bottomGradient;
    public ButtonMivoza closeButton;

    /// <summary>
    /// The pending delayed selection. Each new ResetSelections call with selectDuck set stops it,
    /// so only the latest one fires.
    /// </summary>
    [NonSerialized]
    Co.Routine waitRoutine;

    //Set Selectables based on buttons in order
    void ResetSelections(bool selectDuck=true)
    {
        // With no rows there is nothing to link or select.
        if (duckPreviews.Count == 0)
        {
            return;
        }

        // Buttons are taken in sortOrder, so navigation follows the active sort rather than
        // creation order.
        var orderedPreviewButtons = duckPreviews
            .OrderBy(d => d.sortOrder)
            .Select(p => p.GetComponent<ButtonMivoza>()).ToArray();

        var dropdownButton = sortingDropdown.button.GetComponentInChildren<Button>();
        
        // Navigation wraps through the dropdown. For rows A, B and C, up from A and down from C
        // both reach the dropdown. A single row has both links pointing at the dropdown.
        orderedPreviewButtons[0].SetSelectOnUp(dropdownButton);
            
        if (orderedPreviewButtons.Length > 1)
        {
            orderedPreviewButtons[0].SetSelectOnDown(orderedPreviewButtons[1]);
            for (var i = 1; i < orderedPreviewButtons.Length - 1; i++)
            {
                orderedPreviewButtons[i].SetSelectOnUp(orderedPreviewButtons[i - 1]);
                orderedPreviewButtons[i].SetSelectOnDown(orderedPreviewButtons[i + 1]);
            }
                
            // [^2] is the second-to-last button.
            orderedPreviewButtons.Last().SetSelectOnUp(orderedPreviewButtons[^2]);
        }

        orderedPreviewButtons.Last().SetSelectOnDown(dropdownButton);

        dropdownButton.SetSelectOnDown(orderedPreviewButtons[0]);
        dropdownButton.SetSelectOnUp(orderedPreviewButtons.Last());

        // The close button jumps into the list at either end, the same way the dropdown does.
        closeButton.SetSelectOnDown(orderedPreviewButtons[0]);
        closeButton.SetSelectOnUp(orderedPreviewButtons.Last());
        
        if (selectDuck)
        {
            waitRoutine?.Stop();
            waitRoutine = Co.Wait(0.25f).Then(() =>
            {
                // The row may have been destroyed by Clear or a Refresh during the 0.25 s wait. A
                // destroyed button converts to false, so it is skipped.
                if (orderedPreviewButtons[0]) orderedPreviewButtons[0].Select();
            });
        }
        
    }

    /// <summary>
    /// The most recently selected duck gets sortOrder 0. Like the other sorts, this only renumbers
    /// sortOrder from 0 to n-1.
    /// </summary>
    void SortByRecent()
    {
        var ordered = duckPreviews.OrderByDescending(dp => dp.duck.timeLastSelected);
        var index = 0;
        foreach (var d in ordered)
        {
            d.sortOrder = index;
            index++;
        }

        ResetSelections();
    }

    void SortByTotalLevel()
    {
        var ordered = duckPreviews.OrderByDescending(dp => dp.duck.stats.GetTotalLevel());
        var index = 0;
        foreach (var d in ordered)
        {
            d.sortOrder = index;
            index++;
        }

        ResetSelections();
    }
    
    void SortByEnergyLevel()
    {
        var ordered = duckPreviews.OrderByDescending(dp => dp.duck.stats.energy.xp);
        var index = 0;
        foreach (var d in ordered)
        {
            d.sortOrder = index;
            index++;
        }

        ResetSelections();
    }

    void SortByHunger()
    {
        // This is the only ascending sort, so the lowest hunger comes first.
        var ordered = duckPreviews.OrderBy(dp => dp.duck.attributes.hunger);
        var index = 0;
        foreach (var d in ordered)
        {
            d.sortOrder = index;
            index++;
        }

        ResetSelections();
    }

    /// <summary>
    /// Maps the cooking pot level to an xp level. Levels 0 and 1 both give 20, and each level after
    /// that adds 20, up to 100 at level 5. Any other level throws ArgumentOutOfRangeException. For
    /// example, level 3 returns duck.stats.GetXp(60).
    /// </summary>
    public static float MaxEnergyXp(Duck duck, FlockBuildingDataFinder dataFinder)
    {
        int cookingPotLevel = dataFinder.FindShopLevel(FlockBuildingDataFinder.Shop.CookingPot);
        var level = cookingPotLevel switch
        {
            0 => 20,
            1 => 20,
            2 => 40,
            3 => 60,
            4 => 80,
            5 => 100,
            _ => throw new ArgumentOutOfRangeException()
        };
        return duck.stats.GetXp(level);
    }

    public void SortBySkillPoints(Duck.Skill skill)
    {
        // Ranks by base skill points plus the equipment bonus, highest first.
        var ordered =
            duckPreviews.OrderByDescending(dp => dp.duck.stats.GetSkillPoints(skill) + dp.duck.GetEquipmentSkillPointsBonus(skill) );
        var index = 0;
        foreach (var d in ordered)
        {
            d.sortOrder = index;
            index++;
        }

        ResetSelections();
    }

    void Update()
    {
        // verticalNormalizedPosition is 0 at the bottom of the scroll range and 1 at the top. It
        // is mapped against the 0 to 0.1 range to set the bottom gradient's alpha.
        bottomGradient.SetAlpha(scrollRect.verticalNormalizedPosition.InverseLerp(0, 0.1f));
    }

    public void Select(Duck duck, DuckPreview duckPreview)
    {
        // A duck training in school can't be picked. Its row shakes instead, and selectAction is
        // not called.
        if (duck.isTrainingInSchool)
        {
            duckPreview.ShakeSchoolCover();
            return;
        }

        // This timestamp is what SortByRecent orders by.
        duck.timeLastSelected = Epoch.secondsSince2020;
        selectAction?.Invoke(duck);
        if (popupMode)
        {
            Close();
        }
    }

    public void SnapTo(RectTransform target, bool fast)
    {
        Debug.Log("Snap TO");
        // Lists of three rows or fewer are left unscrolled.
        if (duckPreviews.Count <= 3)
        {
            return;
        }

        if (closing)
        {
            return;
        }
        
        // Forces a layout pass so that the positions read below reflect the current layout.
        Canvas.ForceUpdateCanvases();
        // Gives the target's distance below the content's top, measured in the scroll rect's
        // space.
        float targetY = (scrollRect.transform.InverseTransformPoint(content.position).y - 
                          scrollRect.transform.InverseTransformPoint(target.position).y);

        // Removes the 6-unit row offset, so the row lands flush with the top.
        targetY -= 6;

        var diff = content.sizeDelta.y - scrollRect.viewport.rect.height;
        // Clamped to the furthest scroll. With content 1000 high and a viewport 600 high the limit
        // is 400, so a target 500 down ends at 400 rather than 494.
        targetY = targetY.Min(diff);
        var startY = content.anchoredPosition.y;

        if (fast)
        {
            // In fast mode the final position is applied directly for 0.1 s. Otherwise the
            // position eases from startY to targetY over the same time.
            Co.DoForDuration(0.1f,
                () =>
                {
                    content.anchoredPosition = Vector2.up * targetY;
                }
            );
        }
        else
        {
            Co.Animate(
                0.1f,
                f =>
                {
                    content.anchoredPosition = Vector2.up * Mathf.Lerp(startY, targetY, f);
                }
                , Co.Ease.InOut
            );
        }
    }

    [NonSerialized]
    private bool popupMode;
}
