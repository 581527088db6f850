/*
 * Tips the object by half a degree shortly after it spawns so physics starts it falling, unless
 * stop is set.
 */
using UnityEngine;
using Mivoza;

public class LollipopPush : MonoBehaviour
{
    private Rigidbody2D rigidbody;

    public bool forceLeft;
    public bool forceRight;
    public bool stop;

    private void Awake() => rigidbody = GetComponent<Rigidbody2D>();

    void Start()
    {
        if(stop) return;
        // Waits 0.1 s before tipping. forceLeft wins over forceRight, and with neither set the
        // side is random.
        Co.Wait(0.1f).Then(() =>
        {
            if (transform.localEulerAngles.z is < 1f or > -1f)
            {
                //Use a small rotation to start the pietotem falling.
                float degrees;
                if (forceLeft) degrees = 0.5f;
                else if (forceRight) degrees = -0.5f;
                else degrees = RandomExtended.RandomBool() ? -0.5f : 0.5f;
                transform.localEulerAngles += new Vector3(0, 0, degrees);
            }
        });
    }
}
