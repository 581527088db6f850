/*
 * Destroys the GameObject of any collider that enters this trigger.
 */
using UnityEngine;

public class KillObjectZone : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        Destroy(other.gameObject);
    }
}
