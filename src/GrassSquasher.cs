/*
 * Hides a grass mesh while any collider on the "FlockObject" layer overlaps its trigger. In
 * Unity's physics loop, trigger callbacks run after FixedUpdate, so a contact flagged in one step
 * is read at the next FixedUpdate, which then clears the flag for the next step.
 */
using UnityEngine;

public class GrassSquasher : MonoBehaviour
{
    bool hit;
    /// <summary>
    /// The last overlapping object reported in the current physics step; null once nothing
    /// overlaps.
    /// </summary>
    public GameObject hiddenBy;

    MeshRenderer renderer;

    void OnTriggerStay(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("FlockObject"))
        {
            renderer.enabled = false;
            hit = true;
            hiddenBy = other.gameObject;
        }
    }

    void FixedUpdate()
    {
        if (!hit)
        {
            hiddenBy = null;
            renderer.enabled = true;
            
        }
        hit = false;

    }

    void Awake()
    {
        renderer = GetComponent<MeshRenderer>();
    }
}
