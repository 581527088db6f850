/*
 * Keeps a warning marker on the canvas above a world target, fading in over 0.1 s. The marker is
 * clamped 100 units inside the canvas edges, its triangle points at the target, and it destroys
 * itself when the target becomes inactive.
 */
using UnityEngine;
using Mivoza;
using static Mivoza.Co;
using UnityEngine.UI;

public class CraneWarning : MonoBehaviour
{
    public Transform triangle;
    public Transform target;
    float margin = 100;
    void Awake() {
        GetComponent<CanvasGroup>().alpha = 0;
        Animate(0.1f, f => {
			GetComponent<CanvasGroup>().alpha = f;
		}, Ease.Linear);
    }
    public void Update() {
        var canvas = GetComponentInParent<Canvas>();
        transform.localPosition = canvas.WorldToCanvasPosition(target.position + Vector3.up * 1.5f);
        var canvasSize = canvas.GetComponent<RectTransform>().sizeDelta;
        // Local position is centre-based, so the bounds are ±half the canvas size minus the
        // margin.
        var posX = transform.localPosition.x.Clamp(-canvasSize.x/2+margin, canvasSize.x/2-margin);
        var posY = transform.localPosition.y.Clamp(-canvasSize.y/2+margin, canvasSize.y/2-margin);
        transform.localPosition = new Vector3(posX, posY);
        // The direction runs from the clamped marker to the target itself, so an off-screen target
        // makes the triangle point outward.
        var dir = (Vector3)canvas.WorldToCanvasPosition(target.position) - transform.localPosition;
        triangle.SetRotation(dir.ToAngle());
        if(!target.gameObject.activeInHierarchy)
        {
            Destroy(gameObject);
        }
    }
}
