/*
 * Kills the duck as soon as any collider tagged Player enters this trigger.
 */
using UnityEngine;

public class RollerTriggerSender : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            RunningBeginnerTraining.DuckControl.instance.Die();
        }
    }
}
