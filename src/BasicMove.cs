/*
 * Moves the object back and forth between two positions once StartMoving supplies them. Update
 * begins a leg only while animationClock is set, and each leg's Then callback reverses direction
 * and sets the flag again, so legs alternate.
 */
using UnityEngine;
using Mivoza;
using ExtensionMethods = Mivoza.ExtensionMethods;

public class BasicMove : MonoBehaviour
{
    private Vector3 minPosition;
    private Vector3 maxPosition;
    private Vector3 targetPosition;
    private bool start;
    private bool moveToMax;
    private float speed;
    private float smoothTime;
    private Vector3 velocity;
    private bool animationClock;
    public AnimationCurve animationCurve;
    private void Update()
    {
        if(!start) return;
        if (animationClock)
        {
            // Cleared before the call so later frames skip starting another leg until the Then
            // callback re-arms it.
            animationClock = false;
            // When moveToMax is true the lerp runs from minPosition to maxPosition, otherwise the
            // reverse.
            Co.AnimateFixed(speed, (f) => transform.position = moveToMax ? ExtensionMethods.Lerp(f, minPosition, maxPosition) : ExtensionMethods.Lerp(f, maxPosition, minPosition),animationCurve).Then(()=>{moveToMax = !moveToMax;animationClock = true;});
        }
    }

    public void StartMoving(Vector3 inMinPosition, Vector3 inMaxPosition, float inSpeed)
    {
        minPosition = inMinPosition;
        maxPosition = inMaxPosition;
        speed = inSpeed;
        start = true;
        targetPosition = maxPosition;
        moveToMax = true;
        // Together with start and moveToMax, this makes the next Update begin a leg toward
        // maxPosition.
        animationClock = true;
    }
}
