/*
 * Keeps a ScrollRect and an AdditionalScroll slider in step, in both directions. Scrolling the
 * rect pushes the inverted vertical value to the slider right away. Moving the slider stores a
 * target that LateUpdate applies only if the rect did not move that frame. Both flags are cleared
 * at the end of every LateUpdate.
 */
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;

public class ScrollRectUpdater : MonoBehaviour
{
    public AdditionalScroll scrollbar;
    
    ScrollRect scrollRect;
    bool manuallyMoved;
    bool externallyMoved;
    float targetPosition;

    private void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
        scrollbar = GetComponentInChildren<AdditionalScroll>(true);
        // A listener can only be added once the event object exists.
        if (scrollRect.onValueChanged.IsUnityNull())
            scrollRect.onValueChanged = new ScrollRect.ScrollRectEvent();

        scrollRect.onValueChanged.AddListener(ManuallyUpdateScrollBar);
        scrollRect.movementType = ScrollRect.MovementType.Clamped;
        scrollRect.inertia = false;
    }

    private void Start()
    {
        if (scrollbar.slider.onValueChanged.IsUnityNull())
            scrollbar.slider.onValueChanged = new Scrollbar.ScrollEvent();

        scrollbar.slider.onValueChanged.AddListener(ExternallyUpdatedScrollBar);
    }

    void LateUpdate()
    {
        // Skipping frames where the rect itself moved stops the slider's echo from overwriting the
        // scroll.
        if (!manuallyMoved && externallyMoved)
        {
            scrollRect.verticalNormalizedPosition = targetPosition;
        }
        manuallyMoved = false;
        externallyMoved = false;
    }

    public void ManuallyUpdateScrollBar(Vector2 value)
    {
        manuallyMoved = true;
        // Inverts the value, so a vertical position of 0.8 becomes 0.2 on the slider.
        scrollbar.UpdateExternally(1 - value.y);
    }

    public void ExternallyUpdatedScrollBar(float value)
    {
        // Inverted back, so the slider and the rect use opposite ends of the same 0 to 1 range.
        value = 1 - value;
        externallyMoved = true;
        targetPosition = value;
    }
}
