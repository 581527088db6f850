/*
 * Rigidbody jump controller for a duck, exposed through a static instance. Jump applies an upward
 * impulse and allows one double jump once the first jump's callback enables it. A chained check
 * for ground contact and low vertical speed then ends the jump and hands the state back to
 * DuckMovementBasic. FixedUpdate wears jumpForce down to a floor and adds extra gravity, stronger
 * while falling. Update steers only in the air and MoveTo moves only on the ground; Fall and
 * Electrocute stop both for good.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.SceneManagement;
using Mivoza;
using static Mivoza.Co;

[Obsolete]
public class JumpBeginnerMovement : MonoBehaviour
{
    public Rigidbody rigidbody;
    public CapsuleCollider duckCollider;
    public GameObject duckObjectFront;
    public GameObject duckObjectBack;
    public GameObject frontGraphic;
    public GameObject backGraphic;

    private Vector3 originalShadowPosition;
    private Quaternion originalDuckRotationFront;
    private float rotationSpeedFront;
    private Quaternion originalDuckRotationBack;
    private float rotationSpeedBack;
    
    /// <summary>
    /// Set by Fall and Electrocute and never cleared here; it stops FixedUpdate, Update and MoveTo.
    /// </summary>
    private bool disabledMovement;

    public Animator animator;

    [HideInInspector]
    public float overTimeJumpHeightReduction;
    [HideInInspector]
    public float jumpForce;
    [HideInInspector]
    public float gravityScale;
    [HideInInspector]
    public float airSpeed = 3f;
    [HideInInspector]
    public float jumpMinimumForce = 3f;
    /// <summary>
    /// The inspector gravityScale captured in Start, used as the base for the falling multiplier.
    /// </summary>
    private float defaultGravityScale;

    [HideInInspector]
    public bool isJumping;
    /// <summary>
    /// Enabled only by the first jump's callback and cleared by a double jump or a landing, so at
    /// most one extra jump happens per airtime.
    /// </summary>
    private bool canDoubleJump;
    [HideInInspector]
    public bool allowedToDoubleJump;

    public GameObject electrifiedDuck;
    bool isFirstJump = true;

    public static JumpBeginnerMovement instance;
    void Awake()
    {
        instance = this;
    }

    

    void Start()
    {
        defaultGravityScale = gravityScale;
        
        originalDuckRotationFront = duckObjectFront.transform.rotation;
        originalDuckRotationBack = duckObjectBack.transform.rotation;

        DuckMovementBasic.instance.graphicDampening = .01f;

        canDoubleJump = false;
        isJumping = false;
        isFirstJump = false;
        electrifiedDuck.SetActive(false);
    }

    
    private bool dead;
    public void Fall()
    {
        // The guard makes the fall animation play once; dead also blocks Jump and the landing
        // animation.
        if (dead)
            return;

        dead = true;
        
        print("FALL!");
        animator.Play("FallForwards");
        DisableMovement();
    }

    private void DisableMovement()
    {
        gameObject.GetComponent<DuckMovementBasic>().disabledMovement = true;
        disabledMovement = true;
    }
    
    public void Electrocute()
    {
        DisableMovement();
        // A kinematic body stops moving under physics, so the duck freezes where it was hit.
        rigidbody.isKinematic = true;
        frontGraphic.SetActive(false);
        backGraphic.SetActive(false);
        electrifiedDuck.SetActive(true);
    }
    
    public void Jump()
    {
        if (isJumping)
        {
            // In the air, a jump needs both the runtime window and the allowedToDoubleJump
            // permission; otherwise it is ignored.
            if (!canDoubleJump || !allowedToDoubleJump)
            {
                return;
            }
        }
        
        if(dead)
            return;
        
        isFirstJump = !isJumping;
        isJumping = true;
        animator.Play(GetComponent<DuckMovementBasic>().facingBack ? "JumpBackNoTilt" : "JumpNoTilt");
        
        if (isFirstJump)
        {
            Co.Wait(.2f).Then(() =>
            {
                // The flag is checked again so the double-jump window only opens if this is still
                // a first jump.
                if (isFirstJump)
                {
                    canDoubleJump = true;
                }
            }).WaitUntil(() =>
            {
                // The ray starts 0.2 above the capsule's bottom and reaches 0.4, covering 0.2
                // above to 0.2 below the feet. With a height of 2, it runs from 0.8 to 1.2 below
                // the centre.
                return
                    Physics.Raycast(duckCollider.transform.TransformPoint(duckCollider.center)
                        + (Vector3.down * (duckCollider.height / 2) - Vector3.down*.2f),
                        Vector3.down * .4f,
                        out var hit,
                        .4f);
            }).WaitUntil(() =>
            {
                // Requiring low vertical speed stops the ground ray from ending the jump at
                // takeoff.
                return rigidbody.velocity.y < .1f;
            }).Then(() =>
            {
                canDoubleJump = false;
                isJumping = false;
                isFirstJump = false;
                if(!dead)
                    animator.CrossFadeInFixedTime("Land", .05f);
                DuckMovementBasic.instance.state = DuckMovementBasic.State.Running;
            });
        }
        else
        {
            canDoubleJump = false;
        }

        // Zeroing vertical speed first gives a double jump the same lift whatever the duck's
        // current fall speed.
        rigidbody.velocity = new Vector3(rigidbody.velocity.x, 0, rigidbody.velocity.z);
        rigidbody.AddForce(new Vector3(0, jumpForce, 0), ForceMode.Impulse);
    }
    
    void FixedUpdate()
    {
        if (disabledMovement)
        {
            return;
        }

        // Inside FixedUpdate, deltaTime is the fixed step: with force 10, reduction 1 and a step
        // of 0.02, it becomes 9.98, never going below jumpMinimumForce.
        float targetJumpForce = jumpForce - overTimeJumpHeightReduction * Time.deltaTime;
        jumpForce = Mathf.Max(targetJumpForce, jumpMinimumForce);
        
        // Adds (gravityScale - 1) × gravity × mass, so a scale of 1 adds nothing. Falling raises
        // the scale to 2.5 × the default, and that takes effect on the next step.
        rigidbody.AddForce(Physics.gravity * ((gravityScale - 1) * rigidbody.mass));
        if (rigidbody.velocity.y < -.1f)
        {
            gravityScale = defaultGravityScale * 2.5f;
        }
        else
        {
            gravityScale = defaultGravityScale;
        }
    }
    
    public void Update()
    {
        if (disabledMovement)
        {
            return;
        }
        
        float horizontal = GameInputManager.HorizontalMain();
        float vertical = GameInputManager.VerticalMain();
        
        // Air control replaces the x and z velocity but keeps the vertical speed; grounded
        // movement goes through MoveTo instead.
        var velocity = new Vector3(horizontal, 0, vertical) * airSpeed;
        velocity.y = rigidbody.velocity.y;

        if (isJumping)
        {
            rigidbody.velocity = velocity;
        }
    }
    
    public void MoveTo(Vector3 positionToMoveTo) {
        if (disabledMovement) {
            return;
        }
        if (!isJumping) {
            rigidbody.MovePosition(positionToMoveTo);
        }
    }
}
