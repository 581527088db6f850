/*
 * Exposes the most recently awakened FlockCameraMovement through the static instance field.
 */
using UnityEngine;

public class FlockCameraMovement : MonoBehaviour
{
    public static FlockCameraMovement instance;

    private void Awake()
    {
        instance = this;
    }
}
