/*
 * Places a UI arrow over the flying duck, pointing at a target point on the tutorial curve. Each
 * frame, Update refreshes the target, even while the arrow is hidden. When shown, the arrow sits
 * at the duck's canvas position and turns toward the target. Its alpha fades in over 1 second
 * after Show and also scales with the duck's distance from the cannon location.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Mivoza;

public class FlyingBeginnerArrow : MonoBehaviour
{
    public static FlyingBeginnerArrow instance;

    public Vector3 targetPosition;
    internal Vector3 cannonLocation;


    public Transform arrow;
    public Transform duck;

    void Awake()
    {
        instance = this;
        
        arrow.GetComponentInChildren<Image>().SetAlpha(0);
    }

    public void SetCannonLocation(Vector3 location)
    {
        cannonLocation = location;
    }

    bool show;
    float opacity;
    public void Show()
    {
        show = true;

        // Fades opacity from 0 to 1 over 1 second; Hide sets it straight back to 0.
        Co.Animate(1, f => opacity = f, Co.Ease.Linear);
    }

    public void Hide()
    {
        show = false;
        arrow.GetComponentInChildren<Image>().SetAlpha(0);

        opacity = 0;
    }

    // Update is called once per frame
    void Update()
    {
        GetTargetPosition();
        if(!show)
            return;
        arrow.localPosition = (Vector2)GetComponent<Canvas>().WorldToCanvasPosition(duck.position);
       var vectorToCannon = cannonLocation - duck.position;
        var vectorToTarget = targetPosition - duck.position;

        arrow.SetLocalRotation(vectorToTarget.ToAngle() - 90);
        // Alpha grows with the distance from the cannon, mapping 10 units to 0 and 15 to 1.
        arrow.GetComponentInChildren<Image>().SetAlpha(opacity * vectorToCannon.magnitude.Remap(10, 15, 0, 1));
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(targetPosition, 1);
    }

    /// <summary>
    /// Walks the curve from its start in 1-unit steps until a point comes within 20 units of the
    /// duck, then switches to 0.1-unit steps. It keeps the last point still in range and stops at
    /// the first miss after that, giving the far end of the first nearby stretch. If no point is in
    /// range, the target keeps its previous value.
    /// </summary>
    void GetTargetPosition()
    {
        var curve = FlyingBeginnerCurve.instance.curve;
        int startLookingThreshold = 20;
        
        bool shouldLook = false;
        Vector3 looking = new();
        float lookingRate = 1;

        var duckPos = FlyingBeginner.FlyingBeginnerMovement.instance.duckAvatar.transform.position;

        for (float p = 0; p < curve.length; p += lookingRate)
        {
            var point = curve.EvaluateDistance(p);
            // Vector2.Distance compares x and y only, ignoring z.
            if(Vector2.Distance(point, duckPos) < startLookingThreshold)
            {
                shouldLook = true;
                looking = point;
                lookingRate = 0.1f;
            }
            else
            {
                if(shouldLook)
                    break;
            }
        }

        if(shouldLook)
        {
            targetPosition = looking;
        }
    }
}
