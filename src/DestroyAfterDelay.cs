/*
 * Destroys its GameObject delay seconds after Start runs.
 */
using UnityEngine;

public class DestroyAfterDelay : MonoBehaviour
{
    public float delay;
    void Start()
    {
        Destroy(gameObject,delay);
    }

    void Update()
    {
        
    }
}
