/*
 * Breaks a door apart when the player flies into it. Start registers a collision callback on the
 * door object that ignores anything not tagged Player and lets the FlyingPro game decide, from the
 * first contact point, whether the crash succeeds. On success it triggers rumble, sound and
 * particles, destroys the door and releases the physics pieces with an impulse pushing them
 * outward.
 */
using System.Collections.Generic;
using UnityEngine;
using Mivoza;

public class FlyingProSmashableDoor : MonoBehaviour
{
    public GameObject door;
    public AudioClip crashThrough;
    public List<ParticleSystem> crashParticles;
    public List<Rigidbody> pieces;

    private void Start()
    {
        door.OnCollisionEnter(other =>
        {
            if (!other.gameObject.CompareTag("Player")) return;
            
            if (TrainingGame.GetInstance<FlyingPro>().AttemptDoorCrash(other.contacts[0].point))
            {
                RumbleManager.Fast();
                SFX.PlayClip(crashThrough);
                crashParticles.ForEach(particles => particles.Play());
                Destroy(door);
                pieces.ForEach(piece =>
                {
                    piece.isKinematic = false;
                    // The impulse points away from this object's position and grows with distance:
                    // a piece 2 units out gets an impulse of 10.
                    piece.AddForce((piece.position - transform.position) * 5, ForceMode.Impulse);
                });
            }
        });
    }
}
