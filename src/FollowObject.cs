/*
 * Keeps this object at the offset from followObject it had at Awake, snapping to it every frame
 * without smoothing.
 */
using UnityEngine;

public class FollowObject:MonoBehaviour
{
    public Transform followObject;
    
    private Vector3 offset;

    void Awake()
    {
        offset = transform.position - followObject.position;
    }

    void Update()
    {
        transform.position = followObject.position + offset;
    }
}
