/*
 * Singleton museum. On entry it moves the interior camera focus, records the entering duck, and
 * refreshes each trophy icon by its child index. On exit it resets the camera after half a second.
 */
using UnityEngine;
using Mivoza;
using Sirenix.Utilities;

public class Museum : EnterableFlockObject
{
    public Transform cameraPosition;
    public static Duck insideDuck;
    public GameObject trophyParent;

    public static Museum instance;

    protected override void Awake()
    {
        base.Awake();
        instance = this;
    }

    public override void EnterBuilding(DuckAI duckAI)
    {
        // The camera focus is set before the base entry logic runs.
        FlockCamera.instance.interiorFocusPosition = cameraPosition.position;
        base.EnterBuilding(duckAI);

        if (duckAI)
        {
            insideDuck = duckAI.GetDuck();
        }

        var i = 0;
        // Trophies get indices 0, 1, 2 and so on, in child order.
        trophyParent.GetComponentsInChildren<TrophyUI>().ForEach(trophy =>
        {
            trophy.UpdateIcon(i);
            i++;
        });
    }

    public override void ExitBuilding()
    {
        base.ExitBuilding();
        Co.Wait(0.5f).Then(() =>
        {
            FlockCamera.instance.ResetInteriorPosition();
        });
    }
}
