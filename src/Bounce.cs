/*
 * Bounce pad: when ObjectHit is called it pulls the duck horizontally over the pad, then launches
 * it with a jump while the pad mesh squashes along bounceCurve. Start must run first, because it
 * caches the mesh child and its resting Y scale.
 */
using System;
using RunningBeginnerTraining;
using UnityEngine;
using Mivoza;
using Random = UnityEngine.Random;

public class Bounce : MonoBehaviour
{
    public float bounceForce;

    public float bounceDepth;
    public AnimationCurve bounceCurve;

    private float originalYScale;

    private GameObject mesh;

    private Co.Routine routine;

    public AudioClip bounceSound;
    public AudioClip splashSound;


    // Start is called before the first frame update
    private void Start()
    {
        mesh = gameObject.GetChild(0);
        originalYScale = mesh.transform.localScale.y;
    }

    public void ObjectHit()
    {
        if (DuckControl.instance.isJumping) return;
        // Hits are ignored while the duck is jumping or the previous pull is still running, so one
        // bounce can't restart itself mid-pull.
        if (routine != null && routine.running) return;
        SFX.PlayClip(bounceSound, transform.position).pitch = Random.Range(.8f, 1.2f);
        SFX.PlayClip(splashSound, transform.position).pitch = Random.Range(.8f, 1.2f);
        DuckControl.instance.canMove = false;
        Vector3 startPosition = DuckControl.instance.rigidbody.position;

        GetComponentInChildren<ParticleSystem>().Play();

        routine = Co.AnimateFixed(.2f, f =>
        {
            float oldY = DuckControl.instance.rigidbody.transform.position.y;
            DuckControl.instance.rigidbody.transform.position = f.Lerp(startPosition,
                mesh.GetChild(0).transform.position);
            // Only X and Z are pulled toward the target child; the duck's Y is restored on every
            // step, so it keeps its current height during the 0.2 s pull.
            DuckControl.instance.rigidbody.transform.position = DuckControl.instance.rigidbody.transform.position.WithY(oldY);
        }).Then(() =>
        {
            DuckControl.instance.canMove = true;
            DuckControl.instance.Jump(bounceForce);
        });
        Co.Animate(1f, f => { mesh.transform.SetScaleY(f.Lerp(originalYScale, originalYScale - bounceDepth)); },
            bounceCurve);
    }
}
