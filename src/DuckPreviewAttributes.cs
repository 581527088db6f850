/*
 * Duck card showing four need sliders and a good or bad icon based on distress. Init sets up the
 * base card and then fills the sliders. Click hands this duck and card to the parent DuckChooser.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Lofelt.NiceVibrations;

public class DuckPreviewAttributes : DuckPreview
{
    public HealthSlider happinessSlider;
    public HealthSlider hungerSlider;
    public HealthSlider sleepinessSlider;
    public HealthSlider toiletSlider;

    public Image goodIcon;
    public Image badIcon;

    public void Init(Duck duck, int sortOrder)
    {
        base.Init(duck, sortOrder);

        UpdateAttributes();
    }

    public void UpdateAttributes()
    {
        // Exactly one of the two icons is shown at a time. It follows the duck's inDistress flag.
        goodIcon.enabled = !duck.attributes.inDistress;
        badIcon.enabled = duck.attributes.inDistress;

        // Each slider reads its value from the duck itself. Call this again whenever the
        // attributes change.
        happinessSlider.UpdateSlider(duck);
        sleepinessSlider.UpdateSlider(duck);
        hungerSlider.UpdateSlider(duck);
        toiletSlider.UpdateSlider(duck);
    }

    public void Click()
    {
        print("Clicked " + duck.name);
        GetComponentInParent<DuckChooser>().Select(duck, this);
    }
}
