/*
 * Marks a race duck that is off screen. Its canvas position is clamped to 100 units inside the
 * canvas edges. The triangle rotates toward the duck's real position, and a label shows the
 * player's distance to it. The indicator is scaled to zero unless the duck lies well past the
 * clamped point. Init must run before Update, which reads raceDuck every frame.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mivoza;

public class OffScreenIndicator : MonoBehaviour
{
    public RawImage rawImage;
    public TextMeshProUGUI distanceText;
    public Transform triangle;
    RaceDuck raceDuck;

    public void Init(RaceDuck raceDuck)
    {
        gameObject.Activate();
        this.raceDuck = raceDuck;
        // The headshot is requested with caching off, and the texture is assigned when the
        // callback runs.
        AvatarImage.GetDuckHeadShot(raceDuck.avatar.appearance, texture => { rawImage.texture = texture; }, cache: false);
    }

    void Start()
    {
        
    }

    void Update()
    {
        var canvas = GetComponentInParent<Canvas>();
        var indicatorPosition = (Vector3)canvas.WorldToCanvasPosition(raceDuck.rigidbody.position);

        // Half the canvas size, so the clamp runs from -half+100 to half-100 around a centred
        // origin. For example, a 1920-wide canvas clamps X to ±860.
        var canvasSizeDelta = canvas.GetComponent<RectTransform>().sizeDelta / 2f;
        var grabPadding = 100;
        var clampedX = indicatorPosition.x.Clamp(-canvasSizeDelta.x + grabPadding, canvasSizeDelta.x - grabPadding);
        var clampedY = indicatorPosition.y.Clamp(-canvasSizeDelta.y + grabPadding, canvasSizeDelta.y - grabPadding);
        var clampedPosition = new Vector3(clampedX, clampedY);
        transform.localPosition = clampedPosition;

        // The angle points from the clamped spot toward the duck, offset by 90 degrees.
        triangle.SetRotation((indicatorPosition - clampedPosition).ToAngle() - 90);

        // Distance in world units is halved and rounded, for example 75 becomes "38m".
        distanceText.text = (Vector3.Distance(Race.instance.playerDuck.rigidbody.position, raceDuck.rigidbody.position)/2).ToString("0m");

        // isOnScreen is true only when clamping moved the point more than 100 units (10000
        // squared), so the marker shows just when the duck is past the padded edge.
        var isOnScreen = (indicatorPosition - clampedPosition).sqrMagnitude > 10000f;
        transform.SetScaleXYZ(isOnScreen ? 1 : 0);
    }
}
