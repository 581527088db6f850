/*
 * Spins an object on every physics step by rotationDirection times speed degrees per second,
 * either through its Rigidbody's transform or through its own transform.
 */
using UnityEngine;

public class Rotate : MonoBehaviour
{
    private Rigidbody rigidbody;
    public float speed;
    public Vector3 rotationDirection;
    public bool useRigidBody = true;

    protected virtual void Awake()
    {
        rigidbody = GetComponent<Rigidbody>();
    }

    private void FixedUpdate()
    {
        if (useRigidBody)
        {
            // This branch needs a Rigidbody on the same object, cached in Awake.
            rigidbody.transform.eulerAngles += rotationDirection * (speed * Time.fixedDeltaTime);
        }
        else
        {
            transform.eulerAngles += rotationDirection * (speed * Time.fixedDeltaTime);
        }
    }

    public void SetSpeed(float newSpeed)
    {
        speed = newSpeed;
    }
}
