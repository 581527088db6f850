/*
 * Stand-alone rigidbody buoyancy that uses the same depth-proportional upward force and the same
 * drag switching as BouncyObject, with a fixed water height and no bobbing, spin or shrinking.
 */
using Mivoza;
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class BuoyancyTest : MonoBehaviour
{
    public float underwaterDrag = 3f;
    public float underwaterAngularDrag = 1f;
    public float airDrag = 0f;
    public float airAngularDrag = 0.05f;
    public float floatingPower = 15f;
    public float waterHeight = 0f;

    new Rigidbody rigidbody;
    bool underwater;

    void Awake()
    {
        rigidbody = GetComponent<Rigidbody>();
    }

    void Start()
    {
    }

    void FixedUpdate()
    {
        // Reads the transform rather than the rigidbody position; a depth below zero means
        // submerged.
        var depth = transform.position.y - waterHeight;
        if (depth < 0)
        {
            var force = Vector3.up * (floatingPower * depth.Abs());
            rigidbody.AddForceAtPosition(force, transform.position, ForceMode.Force);

            // Drag is switched only on the frame the body crosses the water line.
            if (!underwater)
            {
                underwater = true;
                SwitchState(underwater);
            }
        }
        else if (underwater)
        {
            underwater = false;
            SwitchState(underwater);
        }
    }

    void SwitchState(bool isUnderwater)
    {
        rigidbody.drag = isUnderwater ? underwaterDrag : airDrag;
        rigidbody.angularDrag = isUnderwater ? underwaterAngularDrag : airAngularDrag;
    }
}
