/*
 * Drives the trainer's visible avatar from a 2D rigidbody. Each frame the avatar copies the body's
 * position and faces the way it travels, and FixedUpdate flips that facing from horizontal
 * velocity. Start spawns a random trainer rig, and its hip plays a squash animation on each turn.
 */
using Unity.Mathematics;
using Unity.VisualScripting;
using UnityEngine;
using Mivoza;

public class BalancingCharacter : MonoBehaviour
{
    public Rigidbody2D rigidbody;
    [HideInInspector] public bool facingLeft;
    public float graphicDampening = 0.1f;
    public AnimationCurve directionChangeCurve;
    public Transform avatar;
    public GameObject placeHolder;
    public GameObject[] trainerRigs;
    private Vector3 graphicVelocity;
    private Transform hip;

    public bool isDummy = false;

    private void Update()
    {
        //Make the player always face the way they are going
        avatar.SetScaleX(facingLeft ? -Mathf.Abs(avatar.localScale.x) : Mathf.Abs(avatar.localScale.x));

        //Set the avatars position to the rigidbody2ds of the player
        Vector3 position = new Vector3(rigidbody.position.x, rigidbody.position.y, avatar.position.z);

        avatar.position = position;
    }

    private readonly Vector3 rigOffset = new Vector3(0, -0.562f, -0.1f);

    private void FixedUpdate()
    {
        // Speeds between -1 and 1 change nothing, so the last facing holds while the body is slow
        // or still.
        if (rigidbody.velocity.x < -1)
            Turn(true);
        if (rigidbody.velocity.x > 1)
            Turn(false);
    }

    private void Turn(bool left)
    {
        // Returning when the facing is unchanged means the hip animation plays once per turn, not
        // on every physics step.
        if (facingLeft == left)
            return;
        facingLeft = left;
        // hip is only set in Start, so turns before then skip the animation.
        if (hip.IsUnityNull())
            return;
        Co.Animate(0.2f, f => hip.SetScaleY(f.LerpUnclamped(1,1.1f)), directionChangeCurve);
    }

    void Start()
    {
        GameObject look = trainerRigs.Random();
        // The rig is parented to the avatar and turned 180 degrees around Y, then moved by
        // rigOffset.
        var rig = Instantiate(look, avatar.transform.position,
            quaternion.identity * Quaternion.Euler(0f, 180f, 0f), avatar.transform);
        rig.transform.position += rigOffset;
        hip = GetComponentInChildren<TrainerRig>().hip;
        placeHolder.SetActive(false);

        if (!isDummy)
            avatar.GetComponentInChildren<Avatar>().duckAnimation.animator.Play("Idle" + DuckAnimation.RandomIdleType());
    }

    private void LateUpdate()
    {
        transform.GetChild(0).Billboard(true);
    }
}
