/*
 * Meal-choice duck card showing energy progress and hunger bars. A flashing overlay previews what
 * the current meal would add. Update recomputes every label, target and bar each frame. OnSelect
 * animates the overlay from the current values toward those targets, and while unselected the
 * overlay matches the current bars. Chomp plays a bite sequence, runs a midpoint callback, then
 * reselects the card.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;
using static Mivoza.Co;

public class DuckPreviewCooking : DuckPreview
{
    public Image energyBar;
    public Image energyEffectPreview;
    public Image hungerBar;
    public Image hungerEffectPreview;
    
    public TextMeshProUGUI energyLevel;
    public TextMeshProUGUI energyText;
    public TextMeshProUGUI hungerText;
    public TextMeshProUGUI levelGain;

    public Meal meal;

    public GameObject chompContainer;
    public Transform chompTop;
    public Transform chompBottom;
    public Transform yum;
    public Transform heart;

    /// <summary>
    /// Static, so the flag is shared by every cooking card. While one card is chomping, Chomp on
    /// any card returns at once.
    /// </summary>
    public static bool chomping;
    
    internal FlockBuildingDataFinder dataFinder;
    private bool selected;
    private Routine barAnimation;

    private float targetPreviewEnergyScale;
    private float targetPreviewHungerScale;
    private float previewEnergyScale;
    private float previewHungerScale;
    private float showValue;
    private float showValueVelocity;

    private void Start()
    {
        dataFinder = GetComponent<FlockBuildingDataFinder>();
    }

    public void Chomp(Action midpointAction, Action onFinished = null)
    {
        if(chomping) return;
        
        // Button sounds are muted for the whole animation and restored in its final step.
        GetComponent<ButtonMivoza>().clickSoundEffect = false;
        GetComponent<ButtonMivoza>().selectSoundEffect = false;
        
        chomping = true;
        chompContainer.Activate();
        // Timeline: jaws close from ±200 to ±50 in 0.2s, yum and then heart pop in over 0.3s each,
        // and midpointAction runs. After a 0.3s hold both shrink in 0.2s and the jaws reopen in
        // 0.2s, about 1.5s in all.
        chompTop.SetLocalPosY(200);
        chompBottom.SetLocalPosY(-200);
        yum.SetScaleXYZ(0);
        heart.SetScaleXYZ(0);
        
        Co.Animate(0.2f, f =>
        {
            chompTop.SetLocalPosY(f.Lerp(200, 50));
            chompBottom.SetLocalPosY(f.Lerp(-200, -50));
        }, Co.Ease.In).Animate(0.3f, f =>
        {
            yum.SetScaleXYZ(f);
        }, Co.Ease.OutElastic).Animate(0.3f, f =>
        {
            heart.SetScaleXYZ(f);
        }, Co.Ease.OutElastic).Then(() =>
        {
            midpointAction();
        }).Wait(0.3f).Animate(0.2f, f =>
        {
            yum.SetScaleXYZ(1 - f);
            heart.SetScaleXYZ(1 - f);
        }, Co.Ease.Linear).Animate(0.2f, f =>
        {
            chompTop.SetLocalPosY(f.Lerp(50, 200));
            chompBottom.SetLocalPosY(f.Lerp(-50, -200));
        }, Co.Ease.In).Then(new Action(() =>
        {
            chompContainer.Deactivate();
            chomping = false;
            // Reselecting at the end restarts the overlay growth toward the meal's targets.
            OnSelect();
            GetComponent<ButtonMivoza>().clickSoundEffect = true;
            GetComponent<ButtonMivoza>().selectSoundEffect = true;
            onFinished?.Invoke();
        }));

    }

    private void OnDeselect()
    {
        // With selected false, Update fades the text out and snaps the overlay back to the current
        // bars.
        selected = false;
    }

    private void OnSelect()
    {
        selected = true;
        
        // The running animation is stopped first so two animations never write the preview scales
        // at once.
        barAnimation?.Stop();
        barAnimation = Co.Animate(0.2f, f =>
            {
                // Targets are read on every tick, so if Update changes them mid-animation the
                // overlay ends on the newest value.
                previewEnergyScale = f.Lerp(GetCurrentEnergyBarScale(), targetPreviewEnergyScale);
                previewHungerScale = f.Lerp(duck.attributes.hunger, targetPreviewHungerScale);
            }, Co.Ease.Linear
        );
    }

    /// <summary>
    /// abs(sin(5t)) repeats about every 0.63s, pulsing between purple and white.
    /// </summary>
    static Color flashColour => Mathf.Abs(Mathf.Sin(Time.time * 5)).Lerp(new Color(0.62f,0.28f,0.77f), Color.white);

    void SetBarScale(Image bar, float scale)
    {
        // The scale is clamped to 0..1 and drawn as a width of up to 150. For example, 0.4 gives
        // 60.
        scale = scale.Clamp(0, 1);

        bar.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, scale * 150);
    }

    public void SetMeal(Meal meal)
    {
        this.meal = meal;
    }

    float GetCurrentEnergyBarScale()
    {
        // Progress through the current energy level: XP minus GetXp of the current level, divided
        // by the level's XP gap, clamped to 0..1.
        var gap = duck.stats.GetXPGapAtLevel(Duck.Skill.Energy);

        return ((duck.stats.GetXp(Duck.Skill.Energy) - duck.stats.GetXp(duck.stats.GetLevel(Duck.Skill.Energy))) /
                gap).Clamp(0, 1);
    }

    public void Update()
    {
        base.Update();
        
        // showValue eases toward 1 when selected and 0 otherwise. It drives text alpha and slides
        // the bar groups from y 0 down to -13.
        showValue = Mathf.SmoothDamp(showValue, selected ? 1 : 0, ref showValueVelocity, 0.1f);

        energyText.SetAlpha(showValue);
        hungerText.SetAlpha(showValue);
        
        energyBar.transform.parent.SetLocalPosY(showValue.Lerp(0, -13f));
        hungerBar.transform.parent.SetLocalPosY(showValue.Lerp(0, -13f));

        energyEffectPreview.color = flashColour;
        hungerEffectPreview.color = flashColour;
        
        energyLevel.text = "Lv " + duck.stats.energy.level;
        // With no meal, both gains are 0 and the preview equals the current bars.
        float energyGain = meal?.xpGained ?? 0;
        var maxEnergyGain = DuckChooser.MaxEnergyXp(duck, dataFinder);
        // The gain is capped at DuckChooser.MaxEnergyXp and never goes negative. Example: XP 90,
        // max 100, meal 30 gives 10, and XP 120 gives 0.
        if (duck.stats.GetXp(Duck.Skill.Energy) + energyGain > maxEnergyGain)
        {
            energyGain = (maxEnergyGain - duck.stats.GetXp(Duck.Skill.Energy)).Max(0);
        }
        print(meal);
        float hungerGain = meal?.hungerRestored ?? 0;
        
        var gap = duck.stats.GetXPGapAtLevel(Duck.Skill.Energy);

        // Progress into the current level plus the gain. It can exceed the gap, and the target
        // clamps it to 1 below.
        var levelProgressPreview = ((duck.stats.GetXp(Duck.Skill.Energy) - duck.stats.GetXp(duck.stats.GetLevel(Duck.Skill.Energy))) + energyGain);
        var currentLevel = duck.stats.energy.level;
        var postGainLevel = duck.stats.GetLevel(duck.stats.energy.xp + energyGain);
        if (postGainLevel > currentLevel)
        {
            // Examples: one level up shows "+1 level", three show "+3 levels", and no level up
            // shows the raw XP gain.
            energyText.text = $"+{postGainLevel - currentLevel} level{(postGainLevel > currentLevel + 1 ? "s" : "")}";
        }
        else
        {
            energyText.text = $"+{energyGain} xp";
        }

        levelGain.text = $"+{postGainLevel - currentLevel}";
        // The level badge is only visible when at least one level is gained.
        levelGain.SetAlpha(postGainLevel - currentLevel > 0 ? showValue : 0);
        

        var hunger = duck.attributes.hunger;
        
        // Only the restorable part counts. Hunger 0.8 with a gain of 0.5 gives 0.2, shown as "-20
        // hunger".
        var gainHealthDiff = (hunger + hungerGain).Clamp(0, 1) - hunger;
        
        var i = ((gainHealthDiff) * 100).RoundToInt();
        hungerText.text = $"-{i} hunger";
        
        SetBarScale(energyBar, GetCurrentEnergyBarScale());
        SetBarScale(hungerBar, duck.attributes.hunger);

        targetPreviewEnergyScale = (levelProgressPreview / gap).Clamp(0, 1);
        targetPreviewHungerScale = (duck.attributes.hunger + hungerGain).Clamp(0, 1);

        // Unselected cards keep the overlay equal to the real bars, so no preview shows.
        if (!selected)
        {
            previewEnergyScale = GetCurrentEnergyBarScale();
            previewHungerScale = duck.attributes.hunger;
        }
        
        SetBarScale(energyEffectPreview, previewEnergyScale);
        SetBarScale(hungerEffectPreview, previewHungerScale);
    }

    public void Click()
    {
        GetComponentInParent<DuckChooser>().Select(duck, this);
    }
}
