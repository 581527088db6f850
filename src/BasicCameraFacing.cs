/*
 * Turns this object to face the camera every frame through Billboard(false).
 */
using UnityEngine;
using Mivoza;

public class BasicCameraFacing : MonoBehaviour
{
    private void Update()
    {
        transform.Billboard(false);
    }
}
