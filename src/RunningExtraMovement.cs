/*
 * Adds jumping, air steering, riding on Attach surfaces, falling and ground sticking to the
 * beginner running duck. A collision-stay callback on the child rigidbody sets isGrounded and
 * stores an upward-facing contact. FixedUpdate then presses the duck onto that surface and clears
 * isGrounded, so the flag stays true only while contacts keep arriving. Update carries the duck
 * along with moving platforms, steers it during jumps and tilts the front and back models. Jump,
 * Fall and GetUp use timed waits to restore state afterwards.
 */
using UnityEngine;
using Unity.VisualScripting;
using Mivoza;
using static Mivoza.ExtensionMethods;

public class RunningExtraMovement : MonoBehaviour
{
    private Rigidbody rigidbody;
    public float airSpeed;
    public bool isGrounded;
    public bool dead;
    public bool isJumpingStage;
    private Transform groundObject;
    private Animator animator;
    private DuckControlRunningBeginner duckControl;
    public bool isJumping;
    public GameObject duckObjectFront, duckObjectBack;
    /// <summary>
    /// The tilt in CalculateAirTravel is applied relative to these rotations, which are captured in
    /// Start.
    /// </summary>
    private Quaternion originalDuckRotationFront, originalDuckRotationBack;
    private ContactPoint contactPoint;

    public static RunningExtraMovement instance;

    void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        rigidbody = gameObject.GetComponentInChildren<Rigidbody>();
        duckControl = GetComponent<DuckControlRunningBeginner>();
        animator = GetComponentInChildren<Animator>();

        originalDuckRotationFront = duckObjectFront.transform.rotation;
        originalDuckRotationBack = duckObjectBack.transform.rotation;

        rigidbody.OnCollisionStay(OnCollisionStayInContact);
    }

    // Update is called once per frame
    void Update()
    {
        CalculateExternalForces();
        CalculateAirTravel();
    }

    /// <summary>
    /// Angles are Euler degrees. For example, point (1,0,0) rotated about the origin by (0,90,0)
    /// gives (0,0,-1).
    /// </summary>
    public Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
    {
        Quaternion rot = Quaternion.Euler(angles);
        Vector3 dir = (point - pivot); // get point direction relative to pivot

        dir = rot * dir; // rotate it

        point = dir + pivot; // calculate rotated point
        return point; // return it
    }

    private void CalculateExternalForces()
    {
        if (isGrounded && contactPoint.otherCollider.transform.CompareTag("Attach"))
        {
            var attachTo = contactPoint.otherCollider.transform;
            var attachedRigidBody = attachTo.GetComponent<Rigidbody>();
            // When the collider has no rigidbody, the parent's rigidbody and the parent's position
            // are used as the pivot.
            if (attachedRigidBody.IsUnityNull())
            {
                attachedRigidBody = attachTo.transform.parent.GetComponent<Rigidbody>();
                attachTo = contactPoint.otherCollider.transform.parent;
            }

            // This predicts where the contact point will be after 0.09 s of rotation, converting
            // angular velocity from radians to degrees. It then divides the displacement by 0.09
            // to get a velocity. For example, 2 units from the pivot at 1 rad/s gives about 2
            // units/s.
            var time = 0.09f;

            var point = (Vector3)contactPoint.point;

            var newPosition = RotatePointAroundPivot(contactPoint.point, attachTo.position, attachedRigidBody.angularVelocity * (Mathf.Rad2Deg * time));
            var positionDifference = newPosition - point;

            var velocityNeeded = positionDifference / time;

            // This adds the platform's linear velocity plus the velocity from its rotation.
            DuckMovementRunningBeginner.instance.AddVelocity(attachedRigidBody.velocity + velocityNeeded);
        }
        else
        {
            duckControl.slopeDirection = new Vector2(1, 0);
        }
    }

    private void CalculateAirTravel()
    {
        // Right wins over Left when both are held, and Forward wins over Back.
        var moveDirection = GameInputManager.GetKey(GameInputManager.Control.Right) ?
            1 :
            GameInputManager.GetKey(GameInputManager.Control.Left) ?
                -1 :
                0;


        var back = GameInputManager.GetKey(GameInputManager.Control.Forward)
       ? 1
       : GameInputManager.GetKey(GameInputManager.Control.Back)
           ? -1
           : 0;

        var airSpeedVelocity = new Vector3(moveDirection, 0, back) * airSpeed;

        // The current vertical velocity is kept so the jump arc continues.
        airSpeedVelocity.y = rigidbody.velocity.y;

        if (isJumping)
        {
            rigidbody.velocity = airSpeedVelocity;
        }

        // The tilt turns at most 200 degrees per second.
        var lerpSpeed = 200 * Time.deltaTime;


        var targetZ = 0.0f;

        if (isJumping)
        {
            var acceleration = Mathf.Abs(airSpeedVelocity.x);

            if (acceleration > 1)
            {
                // quaternion.Euler takes radians, so this is a yaw of about 23 degrees against the
                // sideways input. It happens only when airSpeed is above 1.
                targetZ = Mathf.Sign(airSpeedVelocity.x) * -0.4f;
            }
        }

        duckObjectFront.transform.rotation = Quaternion.RotateTowards(
        duckObjectFront.transform.rotation,
        originalDuckRotationFront * (Quaternion)Unity.Mathematics.quaternion.Euler(0, targetZ, 0),
        lerpSpeed);

        duckObjectBack.transform.rotation = Quaternion.RotateTowards(
        duckObjectBack.transform.rotation,
        originalDuckRotationBack * (Quaternion)Unity.Mathematics.quaternion.Euler(0, targetZ, 0),
        lerpSpeed);
    }

    public void Fall()
    {
        // A second Fall while already down is ignored.
        if (dead)
        {
            return;
        }

        dead = true;
        animator.CrossFadeInFixedTime("FallForwards" , 0.2f);

        SetMovementInCapability(true);

        Co.Wait(0.8f).Then(GetUp);
    }

    public void GetUp()
    {

        animator.CrossFadeInFixedTime("Stand", 0.5f);
        // Movement comes back at once, but controls, animation and the dead flag stay in place for
        // another 0.5 s while Stand blends in.
        gameObject.GetComponent<DuckMovementRunningBeginner>().disabledMovement = false;
        Co.Wait(0.5f).Then(() =>
        {
            dead = false;
            SetMovementInCapability(false);
            DuckMovementRunningBeginner.instance.moving = false;


        });
    }

    private void SetMovementInCapability(bool value)
    {
        gameObject.GetComponent<DuckMovementRunningBeginner>().disabledMovement = value;
        gameObject.GetComponent<DuckMovementRunningBeginner>().disableAnimation = value;
        gameObject.GetComponent<DuckControlRunningBeginner>().disableControls = value;
    }

    // Handle forces
    void FixedUpdate()
    {
        // When grounded outside the jump stage, this pushes along the negative normal and cancels
        // gravity so the duck holds onto slopes. Otherwise it adds a small downward push, where
        // Time.deltaTime inside FixedUpdate equals fixedDeltaTime.
        if (isGrounded && !isJumpingStage)
        {
            Debug.DrawLine(contactPoint.point, contactPoint.point + contactPoint.normal * 10, Color.green);

            DuckMovementRunningBeginner.instance.rigidbody.AddForce(-contactPoint.normal * (Time.fixedDeltaTime * 50), ForceMode.VelocityChange);
            rigidbody.AddForce(-Physics.gravity, ForceMode.Acceleration);
        }
        else if (!isJumpingStage)
        {
            DuckMovementRunningBeginner.instance.rigidbody.AddForce(Vector3.down * (Time.deltaTime * 10), ForceMode.VelocityChange);
        }
        // The collision callbacks that run after this step set the flag again if contact
        // continues.
        isGrounded = false;
    }

    public void Jump(Vector3 force)
    {
        if (isJumping)
        {
            return;
        }
        // Velocity is cleared first so every jump gets the same impulse whatever the duck's
        // previous motion.
        DuckMovementRunningBeginner.instance.rigidbody.velocity = new Vector3(0, 0, 0);
        DuckMovementRunningBeginner.instance.rigidbody.AddForce(force, ForceMode.Impulse);

        DuckMovementRunningBeginner.instance.state = DuckMovementRunningBeginner.State.Jumping;

        isJumping = true;

        animator.Play(GetComponent<DuckMovementRunningBeginner>().facingBack ? "JumpBackNoTilt" : "JumpNoTilt");


        // The jump waits at least 0.3 s before checking for ground, so the takeoff contact does
        // not end it immediately.
        Co.Wait(0.3f)
        .WaitUntil(() => isGrounded)
        .Then(() =>
        {
            isJumping = false;
            // The landing animation is skipped if the duck fell during the jump.
            if (!dead)
            {
                animator.CrossFadeInFixedTime("Land", 0.05f);
            }


            DuckMovementRunningBeginner.instance.moving = false;

            DuckMovementRunningBeginner.instance.state = DuckMovementRunningBeginner.State.Running;


        }
        );
    }

    private void OnCollisionStayInContact(Collision other)
    {
        // A normal with y of at least 0.5, meaning slopes up to 60 degrees, counts as ground. Only
        // normals of at least 0.7, about 45 degrees, are stored, and the last one in the list
        // wins.
        for (int i = 0; i < other.contactCount; i++)
        {
            var normal = other.GetContact(i).normal;
            isGrounded |= normal.y >= 0.5f;

            if (normal.y >= 0.7f)
            {
                contactPoint = other.GetContact(i);
            }
        }
    }
}
