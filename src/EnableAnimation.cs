/*
 * Sets the Animator bool Hit to true when a collider on layer 8 enters this trigger. Nothing here
 * sets it back.
 */
using UnityEngine;

public class EnableAnimation : MonoBehaviour
{
    void Update()
    {
        
    }

    private void OnTriggerEnter(Collider other)
    {
        if(other.gameObject.layer == 8) GetComponent<Animator>().SetBool("Hit", true);
    }
}
