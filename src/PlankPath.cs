/*
 * Each frame sets the plank rotation to 0 or 90 degrees by the parity of x+z, so sum 2 stays at 0
 * and sum 3 turns to 90.
 */
using UnityEngine;

public class PlankPath : FlockPath
{
    protected void Update()
    {
        var sum = position.x + position.z;
            rotation = Quaternion.Euler(sum%2 == 0 ? new Vector3(0,0,0) : new Vector3(0,90,0));
            mainGraphic.transform.rotation = rotation;
    }
}
