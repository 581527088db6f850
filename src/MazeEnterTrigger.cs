/*
 * Sets the main duck avatar's zBias to 0.8 on every physics step while the player stays in this
 * trigger, and sets it to 0.2 when the player leaves.
 */
using UnityEngine;

public class MazeEnterTrigger : MonoBehaviour
{
    private void OnTriggerStay(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            Overworld.OverworldMainDuck.instance.avatar.zBias = 0.8f;
        }
    }
    
    private void OnTriggerExit(Collider other)
    {
        if (other.gameObject.CompareTag("Player"))
        {
            Overworld.OverworldMainDuck.instance.avatar.zBias = 0.2f;
        }
    }
}
