/*
 * A suction zone whose center launches things upward, applying waterObjectLaunchPower to
 * BouncyObjects and duckLaunchPower to the player on every physics step they stay in the center.
 */
using SwimmingBeginnerTraining;
using UnityEngine;

public class WaterSpout : SuctionObject
{
    [Header("WaterSpout")]
    public float waterObjectLaunchPower;
    public float duckLaunchPower;

    protected override void HitCenter(Collider other)
    {
        // BouncyObject is checked first, so a player carrying one gets the object launch.
        if (other.TryGetComponent(out BouncyObject waterObject))
        {
            waterObject.AddYVelocity(waterObjectLaunchPower);
        }
        else if(other.gameObject.CompareTag("Player"))
        {
            DuckControl.instance.AddYVelocity(duckLaunchPower);
        }
    }
}
