/*
 * Moves the archery duck along the z axis only. PlayerInput stores the requested direction, and
 * Update turns it into rigidbody velocity and pins x to the game zone. Update also eases the
 * visible graphic after the body, turns it toward the camera, shifts the eyes with the direction
 * of travel and picks the run or idle animation.
 */
using UnityEngine;
using Mivoza;

public class DuckMovementArchery : MonoBehaviour {
    public static DuckMovementArchery instance;
    public bool moving;
    public float graphicDampening = 0.1f;

    public float runSpeed = 5;
    public bool disableGraphicProcessing;
    public Rigidbody rigidbody;
    public Transform graphic;
    public GameObject frontGraphic, backGraphic;
    public GameObject gameZone;

    bool facingLeft;
    bool userInput;

    Vector3 velocity;
    Vector3 graphicVelocity;
    Vector3 moveVector;

    Avatar avatar;

    internal bool forceRun;
    float xVelocity;

    public void Awake() {
        instance = this;
        avatar = GetComponentInChildren<Avatar>();
    }

    public void PlayerInput(Vector3 inMoveVector) {
        moveVector = inMoveVector;
    }

    void Update()
    {
        HandleVelocityCalculations();
        HandleAnimation();

        //front or back
            frontGraphic.SetActive(false);
            backGraphic.SetActive(true);

        graphic.position = Vector3.SmoothDamp(graphic.position, rigidbody.position, ref graphicVelocity, graphicDampening, 999f);
        //Processing the graphic part
        if (!disableGraphicProcessing) {
            graphic.GetChild(0).LookAt(CameraFinder.main.transform, Vector3.up);
        }

        // The negated z direction of travel, from -1 to 1, is used as the blend value between no
        // eye offset and (-0.15, -0.15).
        var eye = -rigidbody.velocity.normalized.z;
        GetComponentInChildren<Avatar>().eyeOffset = eye.Lerp(Vector2.zero, new Vector2(-0.15f, -0.15f));
    }

    void HandleVelocityCalculations()
    {
        // Rotates the input into world space and caps its length at 1 while keeping its direction.
        // Only the z part of the result becomes velocity.
        var vector4 = transform.TransformDirection(moveVector).normalized * (transform.TransformDirection(moveVector).magnitude.Min(1f));
        velocity = new Vector3(0, 0, vector4.z) * runSpeed;
        rigidbody.velocity = new Vector3(0, 0, velocity.z);
        // Resets x to the game zone's x every frame, so only z movement remains.
        rigidbody.position = CollisionHelper.WithX(rigidbody.position, gameZone.transform.position.x);
    }

    void HandleAnimation()
    {
        if (forceRun)
        {
            avatar.duckAnimation.Run(DuckAnimation.Direction.NorthEast, null);
            return;
        }


        // Speeds of 1 or less count as idle. With runSpeed 5, an input of 0.1 gives a speed of 0.5
        // and plays the idle animation.
        if (Mathf.Abs(velocity.z) > 1f)
        {
            avatar.duckAnimation.Run(DuckAnimation.Direction.NorthEast, null);
        }
        else
        {
            avatar.duckAnimation.Idle(DuckAnimation.Direction.NorthEast);
        }
    }
}
