/*
 * Lets the mouse wheel move a Scrollbar and lets other code set its value, keeping it in the 0 to
 * 1 range.
 */
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class AdditionalScroll : MonoBehaviour {

    public bool useInternalMouseScroll;
    public float scrollSpeed;

    public Scrollbar slider;
    
    void Awake() {
        slider = GetComponent<Scrollbar>();
    }

    void Update() {
        if(!useInternalMouseScroll) return;

        // A scrollSpeed of zero or less disables the scrollbar, which also makes UpdateExternally
        // ignore its calls.
        slider.interactable = scrollSpeed > 0;
        var scroll = Input.mouseScrollDelta.y * (scrollSpeed);
        var scrollValue = slider.value;
        if(Mathf.Abs(scroll) > 0.01f) {
            scrollValue += scroll;
            scrollValue = Mathf.Clamp(scrollValue, 0, 1);
            slider.value = scrollValue;
        }
    }

    public void UpdateExternally(float value) {
        if(slider.interactable) slider.value = value.Clamp(0, 1);
    }
    
}
