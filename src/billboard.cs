/*
 * Calls the Billboard extension on this object's transform every LateUpdate.
 */
using UnityEngine;
using Mivoza;

public class billboard : MonoBehaviour
{
    void Start()
    {
        
    }

    void LateUpdate()
    {
        transform.Billboard();
    }
}
