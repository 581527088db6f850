/*
 * Sets a random world rotation once when the object starts.
 */
using UnityEngine;

public class RandomRotation : MonoBehaviour
{
    void Start()
    {
        transform.rotation = Mivoza.QuaternionExtended.Random();
    }
}
