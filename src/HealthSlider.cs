/*
 * Shows one chosen need of a duck on a slider, coloured from a gradient, with an arrow when the
 * value rose since the last update.
 */
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class HealthSlider: MonoBehaviour {
    
    public Gradient gradient;
    public Image image;
    public Duck.AttributesEnum attribute;
    public Slider slider;
    public RectTransform arrowImage;
    float attributeValue;
    float previousValue;

    public void UpdateSlider(Duck duck) {
        var attributes = duck.attributes;
        // An attribute outside the four listed keeps the last value.
        attributeValue = attribute switch {
            Duck.AttributesEnum.Happiness => attributes.happiness,
            Duck.AttributesEnum.Hunger => attributes.hunger,
            Duck.AttributesEnum.Sleepiness => attributes.sleepiness,
            Duck.AttributesEnum.Toilet => attributes.toilet,
            _ => attributeValue
        };
        image.color = gradient.Evaluate(attributeValue);
        slider.value = attributeValue;
        // previousValue starts at 0, so any positive value shows the arrow on the first update.
        arrowImage.gameObject.SetActive(previousValue < attributeValue);
        previousValue = attributeValue;
    }
}
