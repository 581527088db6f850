/*
 * Shows a short-lived saving indicator. LoadForSeconds instantiates the prefab from Resources and
 * sets its lifetime. Each frame, Update spins the outer ring, bobs the active icon and
 * periodically cross-fades between the duck and save icons. When timeOpen reaches activeTime the
 * object destroys itself.
 */
using UnityEngine;
using Mivoza;
using UnityEngine.UI;

public class SavingSpinner : MonoBehaviour
{
    public Transform duckIcon;
    public Transform saveIcon;
    public Transform outsideSpin;
    public float bobSpeed;
    public float rotationSpeed;

    /// <summary>
    /// Both properties read duckIconActive, so flipping it swaps which icon counts as active.
    /// </summary>
    Transform activeIcon => duckIconActive ? duckIcon : saveIcon;
    Transform inactiveIcon => duckIconActive ? saveIcon : duckIcon;

    private bool duckIconActive;
    bool animate;
    float timeSinceChange = 0;
    float timeOpen;
    public float activeTime = 2;

    public void Start() 
    {
        activeIcon.GetComponent<Image>().color = Color.white.WithAlpha(1);
        inactiveIcon.GetComponent<Image>().color = Color.white.WithAlpha(0);
        timeOpen = 0;
     }

    public void Update()
    {
        outsideSpin.Rotate(Vector3.back, Time.deltaTime * rotationSpeed);
        activeIcon.parent.SetScaleXY(1 + Mathf.Sin(Time.time * bobSpeed) * .1f);
        timeSinceChange += Time.deltaTime;
        // Starts a 0.3 s fade-out of the active icon, flips the flag, then fades in the other
        // icon. The counter is reset again at the flip, so swaps begin about 1.3 s apart.
        if(timeSinceChange >= 1) {
            timeSinceChange = 0;
            Mivoza.Co.Animate(0.3f, f =>
                activeIcon.GetComponent<Image>().color = Color.white.WithAlpha(1 - f), Mivoza.Co.Ease.Out).Then(() =>
                {
                    duckIconActive = !duckIconActive;
                    timeSinceChange = 0;
                }).Animate(0.3f, f =>
                    activeIcon.GetComponent<Image>().color = Color.white.WithAlpha( f), Mivoza.Co.Ease.In);

        }

        timeOpen += Time.deltaTime;
        if (timeOpen >= activeTime)
        {
            // With the default activeTime of 2, the spinner lasts two seconds.
            Destroy(gameObject);
        }
    }

    public static void LoadForSeconds(float seconds)
    {
        SavingSpinner spinner = Instantiate(Resources.Load("SavingSpinner") as GameObject).GetComponent<SavingSpinner>();
        // Set right after Instantiate. Start resets timeOpen but leaves activeTime alone.
        spinner.activeTime = seconds;
    }

}
