/*
 * A target that, on its first hit only, plays a random hit animation, a rumble and a randomly
 * pitched sound, and reports itself to its zone.
 */
using UnityEngine;

public class ArcheryTarget : MonoBehaviour
{
    
    internal ArcheryZone archeryZone;

    Animator animator;

    public AudioClip targetHit;

    bool hit;

    void Awake()
    {
        animator = GetComponentInChildren<Animator>();
    }

    public void Hit()
    {
        if (hit)
            return;

        hit = true;

        // Random.Range with int bounds excludes the upper bound, giving 0, 1 or 2.
        animator.SetInteger("RandomSelect", Random.Range(0, 3));
        animator.SetBool("TriggerHit", true);

        RumbleManager.Buzz();

        archeryZone.TargetHit(this);

        AudioSource source = Mivoza.SFX.PlayClip(targetHit, false);
        source.pitch = Random.Range(0.95f, 1.05f);
        source.volume = 0.2f;
    }
}
