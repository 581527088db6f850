/*
 * On start, flips each enabled axis of the local scale with a coin toss, multiplying it by -1 or
 * 1; by default only X is enabled.
 */
using UnityEngine;
using Mivoza;

public class RandomFlipper : MonoBehaviour
{
    public bool flipX = true, flipY, flipZ;

    void Start()
    {
        if(flipX)
            transform.SetScaleX(transform.localScale.x * (Mivoza.RandomExtended.RandomBool() ? -1 : 1));
        if(flipY)
            transform.SetScaleY(transform.localScale.y * (Mivoza.RandomExtended.RandomBool() ? -1 : 1));
        if(flipZ)
            transform.SetScaleZ(transform.localScale.z * (Mivoza.RandomExtended.RandomBool() ? -1 : 1));
    }
}
