/*
 * Slides a shelf between its show and hide positions over half a second. It counts the items
 * parented to it through Add and Remove, so an empty shelf is not shown unless the show is forced.
 */
using UnityEngine;
using Mivoza;

public class Shelf : MonoBehaviour
{
    public AnimationCurve showCurve;
    public AnimationCurve hideCurve;
    public Vector3 showPosition;
    public Vector3 hidePosition;
    private int itemCount;

    public void Disable() => gameObject.SetActive(false);

    public void Enable() => gameObject.SetActive(true);

    public void Show(bool overrideShow = false)
    {
        if(overrideShow)
        {
            // A forced show snaps into place with no animation, even when the shelf is empty.
            transform.position = showPosition;
            return;
        }

        if (itemCount <= 0)
            return;

        // The start position is captured once, so each slide lerps from a fixed point.
        Vector3 currentPosition = gameObject.transform.position;
        void OnUpdate(float f)
        {
            transform.position = ExtensionMethods.Lerp(f, currentPosition, showPosition);
        }
        Co.Animate(0.5f,
            OnUpdate,
            showCurve);
    }

    public void Hide()
    {
        Vector3 currentPosition = gameObject.transform.position;
        void OnUpdate(float f)
        {
            transform.position = ExtensionMethods.Lerp(f, currentPosition, hidePosition);
        }
        Co.Animate(0.5f,
            OnUpdate,
            hideCurve);
    }

    public void Add(GameObject item)
    {
        itemCount++;
        // Items must be taken off through Remove for the count to stay right.
        item.transform.parent = gameObject.transform;
    }

    public void Remove(GameObject item, GameObject newParent)
    {
        itemCount--;
        item.transform.parent = newParent.transform;
    }
}
