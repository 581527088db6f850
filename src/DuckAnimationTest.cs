/*
 * Drives a duck's animator and its front and back model objects from fields that can be edited in
 * the inspector, so each movement state can be tried out in play mode. Update keeps copies of
 * state and facingBack from the last change. Only when one of them differs does it swap which
 * model is shown and cross-fade to the clip for that state and facing. Jump applies an upward
 * impulse, defers the jump clip, and returns to Stand after half a second. It then hands a short
 * downward ground raycast to DoUntil, along with an action that sets both this component's state
 * and DuckMovement's state to Running.
 */
using System;
using UnityEngine;
using UnityEngine.PlayerLoop;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

// ReSharper disable once CheckNamespace

public class DuckAnimationTest : MonoBehaviour
{
    public DuckMovement.State state;
    public bool facingBack;


    /// <summary>
    /// Copies from the last handled change. Update acts only when state or facingBack no longer
    /// matches them.
    /// </summary>
    [NonSerialized]
    DuckMovement.State oldState;

    [NonSerialized]
    bool oldFacingBack;

    public Rigidbody rigidbody;
    public GameObject front, back;
    public Animator animator;
    public float force = 1;
    public AnimationCurve jumpCurve;

    void Start()
    {
        animator.CrossFadeInFixedTime("Stand", 0.1f);
        // oldFacingBack is not copied here. If facingBack starts true, the first Update still sees
        // a change, shows the back model and picks a back clip.
        oldState = state;
    }

    void Update()
    {
        if (state != oldState || facingBack != oldFacingBack)
        {
            front.SetActive(!facingBack);
            back.SetActive(facingBack);
            oldState = state;
            oldFacingBack = facingBack;

            // Only Running, Flying, Swimming and Balancing have a clip here. Any other state
            // changes only which model is visible.
            if (state == DuckMovement.State.Running)
            {
                animator.CrossFadeInFixedTime(facingBack ? "RunBack" : "Run", 0.1f);
            }

            if (state == DuckMovement.State.Flying)
            {
                animator.CrossFadeInFixedTime(facingBack ? "FlyProBack" : "FlyPro", 0.2f);
            }

            if (state == DuckMovement.State.Swimming)
            {
                animator.CrossFadeInFixedTime(facingBack ? "SwimBeginnerBack" : "SwimBeginner", 0.2f);
            }

            if (state == DuckMovement.State.Balancing)
            {
                animator.CrossFadeInFixedTime(facingBack ? "BalanceBack" : "Balance", 0.1f);
            }
        }
    }

    public void Jump()
    {
        // Repeated calls during a jump return here, so each jump adds only one impulse.
        if (state == DuckMovement.State.Jumping)
        {
            return;
        }
        var position = transform.position;
            

        state = DuckMovement.State.Jumping;
        Mivoza.Co.Wait(0).Then(() =>
        {
            animator.Play(facingBack ? "JumpBack" : "Jump");
        });
        
        print("JUMP!");
        rigidbody.AddForce(new Vector3(0, force, 0), ForceMode.Impulse);
        
        Mivoza.Co.Wait(0.5f).Then(() =>
        {
            animator.CrossFadeInFixedTime("Stand", 0.2f);
            
        });
        
        // The raycast starts at the duck's pivot and reaches 0.1 units down. The pivot has to be
        // that close to the ground for the hit to count.
        Mivoza.Co.Wait(.5f).DoUntil(
            () => Physics.Raycast(transform.position, Vector3.down, out _, 0.1f),
            () =>
            {
                state = DuckMovement.State.Running;
                GetComponent<DuckMovement>().state = DuckMovement.State.Running;
            }
        );
    }
    
    public void TestJump()
    {
        Jump();
    }
}
