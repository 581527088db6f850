/*
 * Re-raises this object's OnCollisionEnter through a UnityEvent so listeners can be wired in the
 * inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class CollisionSender : MonoBehaviour
{
    public UnityEvent<Collision> onCollisionEnter;
    
    private void Start() {}
    private void Update() {}
    private void OnCollisionEnter(Collision other)
    {
        onCollisionEnter?.Invoke(other);
    }
}
